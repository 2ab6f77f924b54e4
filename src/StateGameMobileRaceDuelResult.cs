/// <summary>
/// Mobile duel result screen that adds nothing beyond StateGameRaceDuelResult.
/// </summary>
public class StateGameMobileRaceDuelResult : StateGameRaceDuelResult
{
    public StateGameMobileRaceDuelResult()
    {
    }
}
