/*
 * Enum of friend list element states: friends, invitations and pending invitations.
 */
namespace dradelin.Game.GUI
{
	public enum FriendElementState
	{
		friends,
		invitations,
		pendingInvitations
	};
}
