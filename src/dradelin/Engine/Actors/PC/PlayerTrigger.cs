/*
 * Enum of player trigger events: in jail, escaped, flee, escorted or caught.
 */
namespace dradelin.Engine.Actors.PC
{
	public enum PlayerTrigger
	{
		PlayerInJail,
		PlayerEscaped,
		PlayerFlee,
		PlayerEscorted,
		PlayerCaught
	}
}
