
public class StateGameOptions : State
{
}
