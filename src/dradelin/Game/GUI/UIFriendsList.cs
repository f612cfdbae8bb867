using UnityEngine;
using UnityEngine.UI;
using dradelin.Engine.Networking.Match;

namespace dradelin.Game.GUI
{
	public class UIFriendsList : MonoBehaviour {
		public Text 		nameField;
		public Animator	animator;
		public MenuFriendList	menu;

		private Friend 				_friend		= null;
		private FriendElementState	_state;

		public Friend	friend		{ get { return _friend; } }

		public void SetFriend(Friend friend, FriendElementState state)
		{
			_friend = friend;
			_state = state;

			nameField.text = friend.name;

			//check animator availability
			if (isActiveAndEnabled)
			{
				RefreshAnimator ();
			}
		}

		private void RefreshAnimator()
		{
			// Only confirmed friends show offline; request and pending entries never appear
			// offline.
			if (_state == FriendElementState.friends) 
			{
				animator.SetBool ("Offline", !friend.online);
			}
			else
			{
				animator.SetBool ("Offline", false);
			}

			animator.SetBool ("Request",	_state == FriendElementState.invitations);
			animator.SetBool ("Pending",	_state == FriendElementState.pendingInvitations);
		}

		//check animator in element on element pool enable (first time activation)
		void OnEnable()
		{
			if (animator && _friend != null)
			{
				RefreshAnimator ();
			}
		}

		//highlight element
		public void OnPointerEnter()
		{
			// Highlighting is limited to incoming requests and online friends, so offline friends
			// stay unhighlighted.
			if (_state == FriendElementState.invitations || _friend.online) 
				animator.SetBool ("Highlighted", true);
		}

		//unhighlight element
		public void OnPointerExit()
		{
			animator.SetBool ("Highlighted", false);
		}

		//elements click (useless for now)
		public void OnPointerClick()
		{

		}

		//Accept incoming request
		public void OnAccept()
		{
			menu.AcceptRequest (this);
		}

		//Cancel party lobby invitation
		public void OnCancel()
		{
			menu.PartyCancel (this);
		}

		//Invite player to party lobby
		public void OnInvite()
		{
			// The waiting state is shown before the invite is sent, so the element reflects it
			// even if the menu responds at once.
			Waiting (true);

			menu.PartyInvite (this);
		}

		//Decline invite player party lobby or invitation
		public void OnDecline()
		{
			menu.DeclineRequest (this);
		}

		//waiting state
		public void Waiting(bool waiting)
		{
			animator.SetBool ("Waiting", waiting);
		}
	}
}
