/// <summary>The player's properties that the server keeps for the game (GetPropertyCommand, SetPropertyRequest):
/// the avatar's appearance, the control settings and the list of duel tracks.</summary>
public enum Property
{
	APPEARANCE,
	CONTROLS,
	TRACKLIST
}
