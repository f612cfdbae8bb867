/*
 * Drives the friend list menu. OnFriends rebuilds the on-screen entries from the PlayerAccount
 * friends, invitations and pending invitations, sorting them into sections. Button handlers send
 * invite, accept, decline and party requests through the match maker, while network notifications
 * either refetch the friend data or move the party waiting panel between its states. PartyInvite,
 * Update, OnPartyCancel and OnPartyAccept share the lastPartyInvite countdown and
 * currentInvitation, and between them decide when the waiting panel is shown, marked as expired
 * and closed. Start must run before any notification arrives, because it builds the first list and
 * subscribes every handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace dradelin.Game.GUI
{
	using Core;
	using Game;
	using Engine.Networking;
	using Game.Networking;
	using Engine.Networking.Match;
	
	//
	// MenuFriendList
	//
	[AddComponentMenu("xlDev/UI/HUD/MenuFriendList")]
	public class MenuFriendList : MonoBehaviour
	{
		/// <summary>
		/// Refilled by OnFriends with the Button of each friend entry only, in list order;
		/// invitation and pending entries are never added to it.
		/// </summary>
		public MenuButtonListNavigation	friendButtonList		= null;
		
		public Animator					friendListAnim			= null;
		
		public GameObject				gameListGO				= null;										
		public GameObject				hacktagSection			= null;										
		public GameObject				onlineSection			= null;										
		public GameObject				offlineSection			= null;										
		public GameObject				invitationSection		= null;										
		public GameObject				pendingSection			= null;
		
		public GameObject				gameListElement			= null;										
		public GameObject				contener				= null;										
		public GameObject				buttonInvite			= null;										
		public GameObject				invitationsObject		= null;
		
		public UnityEngine.UI.Text		online					;
		public UnityEngine.UI.Text		offline					;
		public UnityEngine.UI.Text		invitations				;
		
		public UnityEngine.UI.InputField	emailOrUsername		= null;			
		
		public UnityEngine.UI.Text		partyOtherName			;				
		public GameObject				partyOtherLevelContainer= null;			
		public UnityEngine.UI.Text		partyOtherLevel			;				
		
		public GameObject				onlineFriendsLabel		= null;			
		public GameObject				pendingFriendsRequestLabel = null;		
		
		public UnityEngine.UI.Text		addFriendErrorField		;				
		public UnityEngine.UI.Text		username				= null;
		
		/// <summary>
		/// Seconds left on the party invite countdown; Update counts it down only while it is above
		/// zero, so setting it to zero stops the countdown.
		/// </summary>
		private float					lastPartyInvite			= 0.0f;			
		
		/// <summary>
		/// Every entry created by AddFriendElement; OnFriends destroys them all before building a
		/// new set, so no entry from an older snapshot survives a rebuild.
		/// </summary>
		private List<UIFriendsList>		elements				= new List<UIFriendsList>();
		/// <summary>
		/// Email of the friend most recently invited to a party; the OnPartyCancel notification is
		/// ignored unless its value matches this.
		/// </summary>
		private string					currentPartyInvite		= string.Empty;
		
		/// <summary>
		/// True while an add-friend request is outstanding; AddFriend checks it to block a second
		/// request, and OnAddFriend or CloseFriendList clears it.
		/// </summary>
		private bool					addingFriend			= false;

		public Animator					waitingAnimator			= null;
		public UnityEngine.UI.Text		chronoWaiting			= null;
		
		/// <summary>
		/// Entry currently shown as waiting for a party answer; every path that ends or replaces
		/// the invitation calls Waiting(false) on it first.
		/// </summary>
		public UIFriendsList	currentInvitation				= null;
		//_________________________________________________________________________________________________________________________________________
		//
		void OnFriends()
		{
			foreach (UIFriendsList element in this.elements)
			{
				// Detaching before Destroy matters because Destroy only takes effect at the end of
				// the frame; without it the old entry would stay under its section beside the new
				// ones until then.
				element.gameObject.transform.SetParent(null);
				GameObject.Destroy(element.gameObject);
			}
			this.elements.Clear();
			
			if (this.friendButtonList != null)
			{
				this.friendButtonList.buttonList.Clear();
			}
	
			if (this.username != null)
			{
				this.username.text = dradelin.Core.Singleton<PlayerData>.instance.playerName;
			}
			
			this.invitations.text = string.Empty + dradelin.Core.Singleton<PlayerAccount>.instance.invitations.Count;
			
			// All three friend sections start hidden; AddFriendElement reactivates the section it
			// fills, so the online or offline section shows only when at least one friend belongs
			// there.
			this.hacktagSection.SetActive(false);
			this.onlineSection.SetActive(false);
			this.offlineSection.SetActive(false);
			// The pending and invitation sections are shown from their counts up front;
			// AddFriendElement would also activate them when it adds an entry.
			this.pendingSection.SetActive(dradelin.Core.Singleton<PlayerAccount>.instance.pendingInvitations.Count > 0);
			if (this.pendingFriendsRequestLabel != null)
			{
				this.pendingFriendsRequestLabel.SetActive(dradelin.Core.Singleton<PlayerAccount>.instance.invitations.Count > 0);
			}
			this.invitationSection.SetActive(dradelin.Core.Singleton<PlayerAccount>.instance.invitations.Count > 0);
			this.onlineFriendsLabel.SetActive(dradelin.Core.Singleton<PlayerAccount>.instance.friends.Count > 0);
			
			{
				int friendOnlines	= 0;
				int friendOfflines	= 0;
				foreach (Friend friend in dradelin.Core.Singleton<PlayerAccount>.instance.friends)
				{
					GameObject	element = this.AddFriendElement(friend, FriendElementState.friends);
					
					if (friend.online == true)
					{
						friendOnlines++;
					}
					else
					{
						friendOfflines++;
					}
					
					// Only entries that carry a Button join the navigation list, so invitation and
					// pending entries are left out of it.
					if (this.friendButtonList != null && element.GetComponent<UnityEngine.UI.Button>() != null)
					{
						this.friendButtonList.buttonList.Add(element.GetComponent<UnityEngine.UI.Button>());
					}
				}
				
				// Shows online friends over total friends, for example 3 online out of 5 gives
				// "3/5".
				this.online.text = string.Empty + friendOnlines + "/" + dradelin.Core.Singleton<PlayerAccount>.instance.friends.Count;
			}
			
			foreach (Friend friend in dradelin.Core.Singleton<PlayerAccount>.instance.invitations)
			{
				this.AddFriendElement(friend, FriendElementState.invitations);
			}
			
			foreach (Friend friend in dradelin.Core.Singleton<PlayerAccount>.instance.pendingInvitations)
			{
				this.AddFriendElement(friend, FriendElementState.pendingInvitations);
			}
		}
		//_________________________________________________________________________________________________________________________________________
		//
		GameObject SectionByState(Friend friend, FriendElementState state)
		{
			GameObject section = null;
			switch (state)
			{
				case FriendElementState.friends:
					// Friends are split by their online flag; a friend whose flag later changes
					// lands in the other section on the next rebuild.
					section = friend.online == true ? this.onlineSection : this.offlineSection;
					break;
				case FriendElementState.invitations:
					section = this.invitationSection;
					break;
				case FriendElementState.pendingInvitations:
					section = this.pendingSection;
					break;
					
			}
			
			return section;
		}
		//_________________________________________________________________________________________________________________________________________
		//
		GameObject AddFriendElement(Friend friend, FriendElementState state)
		{
			GameObject section = this.SectionByState(friend, state);
			// When no section matches, nothing is created and null is returned, so callers must
			// handle a null result.
			if (section != null)
			{
				section.SetActive(true);
				
				GameObject		obj		= UnityEngine.Object.Instantiate<GameObject>(this.gameListElement);
				
				// SetParent keeps the world position by default, so depth and scale are reset
				// afterwards to cancel any offset or scaling inherited from the section.
				obj.transform.SetParent(section.transform);
				obj.transform.localPosition	= new Vector3(obj.transform.localPosition.x, obj.transform.localPosition.y, 0.0f);
				obj.transform.localScale	= Vector3.one;
				
				UIFriendsList element	= obj.GetComponent<UIFriendsList>();
				// Gives the entry a reference to this menu, whose public AcceptRequest,
				// DeclineRequest, PartyInvite and PartyCancel each take an entry as their
				// argument.
				element.menu			= this;
				element.SetFriend(friend, state);
				this.elements.Add(element);
				
				return obj;
			}
			
			return null;
		}
		//_________________________________________________________________________________________________________________________________________
		//
		void OnFriendsReload(string name, string value)
		{
			// Any change to account invitations or friend presence only refetches the data; the
			// list on screen changes only when OnFriends runs, which Start subscribes to
			// PlayerAccount.onFriends.
			PlayerAccount.instance.GetFriends();
		}
		//_________________________________________________________________________________________________________________________________________
		//
		void	OnPartyCancel(String name, String value)
		{
			// Setting the timer to 0.5 hands the rest to Update: on the next frame the value drops
			// below 0.5 and the panel shows its expired state, then about half a second later it
			// drops below zero and the panel closes.
			if (value == currentPartyInvite)
			{
				this.lastPartyInvite = 0.5f;
				if (this.currentInvitation != null)
				{
					this.currentInvitation.Waiting(false);
				}

				this.currentInvitation = null;
			}
		}
		//_________________________________________________________________________________________________________________________________________
		//
		void	OnPartyQuit(String name, String value)
		{
			// Only a quit by the current party partner clears the shared party state in
			// PlayerData; quits from anyone else are ignored.
			if (value == PlayerData.instance.partyOtherPlayer)
			{
				this.waitingAnimator.SetBool("Open", false);
				
				PlayerData.instance.party				= false;
				PlayerData.instance.partyReady			= false;
				PlayerData.instance.partyOtherPlayer	= string.Empty;
			}
		}
		//_________________________________________________________________________________________________________________________________________
		//
		void	OnPartyStart(String name, String value)
		{
			// Same reset as OnPartyQuit, and it also releases the entry that was waiting on an
			// invitation.
			if (value == PlayerData.instance.partyOtherPlayer)
			{
				this.waitingAnimator.SetBool("Open", false);
				
				PlayerData.instance.party				= false;
				PlayerData.instance.partyReady			= false;
				PlayerData.instance.partyOtherPlayer	= string.Empty;
				
				if (this.currentInvitation != null)
				{
					this.currentInvitation.Waiting(false);
				}

				this.currentInvitation = null;
			}
		}
		//_________________________________________________________________________________________________________________________________________
		//
		void	OnPartyReady(String name, String value)
		{
			Debug.Log("OnPartyReady[" + value + "]");
			// The label is updated only when the notified value equals the local player's email,
			// and the name shown is looked up for that same value.
			if (value == PlayerData.instance.email)
			{
				if (this.partyOtherName != null)
				{
					this.partyOtherName.text = "Waiting " + PlayerAccount.GetFriendName(value);
				}
			}
		}
		//_________________________________________________________________________________________________________________________________________
		//
		void	OnPartyAccept(String name, String value)
		{
			Debug.Log("OnPartyAccept[" + value + "]");
			if (this.currentInvitation != null)
			{
				this.currentInvitation.Waiting(false);
			}
			
			this.currentInvitation = null;
			
			// Setting the timer to zero stops Update from expiring or closing the panel, which
			// then stays open in state 2 for the party.
			this.lastPartyInvite = 0.0f;
			this.waitingAnimator.SetBool("Open", true);
			this.waitingAnimator.SetInteger("New Int", 2);
			
			
			if (this.partyOtherName  != null)
			{
				this.partyOtherName.text		= PlayerAccount.GetFriendName(value);
			}
			if (this.partyOtherLevelContainer != null)
			{
				this.partyOtherLevelContainer.SetActive(false);
			}
		}
		//_________________________________________________________________________________________________________________________________________
		//
		void Start()
		{
			// The list is built once from the data already loaded, and the handlers are then
			// subscribed so that later account and party events keep it current.
			this.OnFriends();
			
			// Register delegate
			PlayerAccount.instance.onFriends		+= this.OnFriends;
			NetManager.instance.NotificationAccountInvitation	+= this.OnFriendsReload;
			NetManager.instance.NotificationAccountAccept		+= this.OnFriendsReload;
			NetManager.instance.NotificationAccountDecline		+= this.OnFriendsReload;
			NetManager.instance.NotificationFriendOffline		+= this.OnFriendsReload;
			NetManager.instance.NotificationFriendOnline		+= this.OnFriendsReload;
			NetManager.instance.NotificationPartyCancel			+= this.OnPartyCancel;
			NetManager.instance.NotificationPartyAccept			+= this.OnPartyAccept;
			NetManager.instance.NotificationPartyQuit			+= this.OnPartyQuit;
			NetManager.instance.NotificationPartyReady			+= this.OnPartyReady;
			NetManager.instance.NotificationPartyStart			+= this.OnPartyStart;
		}
		//_________________________________________________________________________________________________________________________________________
		//
		public void SwitchOpen()
		{
			if (this.gameListGO == null)
			{
				return;
			}

			// The active state of gameListGO, not the animator, decides whether this toggle opens
			// or closes the list.
			if (this.gameListGO.activeInHierarchy == true)
			{
				this.CloseFriendList();
			}
			else
			{
				this.OpenFriendList();
			}
		}
		//_________________________________________________________________________________________________________________________________________
		//
		public void OpenFriendList()
		{
			this.buttonInvite.SetActive(true);
			this.emailOrUsername.text = string.Empty;
			if (this.friendListAnim != null)
			{
				this.friendListAnim.SetBool("Open", true);
			}
		}
		//_________________________________________________________________________________________________________________________________________
		//
		public void CloseFriendList()
		{
			// Clearing the flag here lets AddFriend send a new request even if the previous
			// response has not yet arrived.
			this.addingFriend = false;
			if (this.friendListAnim != null)
			{
				this.friendListAnim.SetBool("Open", false);
			}
		}
		//_________________________________________________________________________________________________________________________________________
		//
		void OnAddFriend(BasicNetResponse response)
		{
			this.buttonInvite.SetActive(true);
			this.addingFriend = false;
			Debug.Log("OnAddFriend[" + response + "]");
			// A failure shows the mapped error text and keeps the typed value for correction; a
			// success clears the field and refetches the friend data.
			if (response.success == false)
			{
				if (this.addFriendErrorField != null)
				{
					this.addFriendErrorField.text = Errors.GetError(response.errorCode);
				}
				friendListAnim.SetTrigger("ErrorEmail");
			}
			else
			{
				this.emailOrUsername.text = string.Empty;
				friendListAnim.SetTrigger("ValidEmail");
				dradelin.Core.Singleton<PlayerAccount>.instance.GetFriends();
			}
		}
		//_________________________________________________________________________________________________________________________________________
		//
		public void AddFriend()
		{
			// Only one add-friend request can be outstanding at a time, and the invite button
			// stays hidden until OnAddFriend restores it.
			if (this.addingFriend == false)
			{
				this.addingFriend = true;
				this.buttonInvite.SetActive(false);
				dradelin.Game.Networking.NetManager.instance.netMatchMaker.Invite(this.emailOrUsername.text, OnAddFriend);
			}
		}
		//_________________________________________________________________________________________________________________________________________
		//
		void OnAccept(BasicNetResponse response)
		{
			// The friend data is refetched whether or not the accept succeeded.
			dradelin.Core.Singleton<PlayerAccount>.instance.GetFriends();
		}
		//_________________________________________________________________________________________________________________________________________
		//
		void OnDecline(BasicNetResponse response)
		{
			dradelin.Core.Singleton<PlayerAccount>.instance.GetFriends();
		}
		//_________________________________________________________________________________________________________________________________________
		//
		public void AcceptRequest(UIFriendsList element)
		{
			// The friend is identified to the match maker by email, both here and in
			// DeclineRequest.
			dradelin.Game.Networking.NetManager.instance.netMatchMaker.AcceptInvitation(element.friend.email, OnAccept);
		}
		//_________________________________________________________________________________________________________________________________________
		//
		public void DeclineRequest(UIFriendsList element)
		{
			dradelin.Game.Networking.NetManager.instance.netMatchMaker.DeclineInvitation(element.friend.email, OnDecline);
		}
		//_________________________________________________________________________________________________________________________________________
		//
		void OnPartyInvite(BasicNetResponse response)
		{
			Debug.Log("[MenuFriendList] OnPartyInvite(" + response + ")");
		}
		//_________________________________________________________________________________________________________________________________________
		//
		void OnPartyCancel(BasicNetResponse response)
		{
			// This overload is the callback for the PartyCancel request and only logs; the
			// two-string overload handles the cancel notification.
			Debug.Log("[MenuFriendList] OnPartyCancel(" + response + ")");
		}
		//_________________________________________________________________________________________________________________________________________
		//
		public void PartyInvite(UIFriendsList element)
		{
			// Only one party invitation can be waiting at a time, so the previous entry leaves its
			// waiting state before the new one takes over.
			if (this.currentInvitation != null)
			{
				this.currentInvitation.Waiting(false);
			}
			this.currentInvitation		= element;
			this.currentPartyInvite		= element.friend.email;
			this.waitingAnimator.SetBool("Open", true);
			if (this.partyOtherName != null)
			{
				this.partyOtherName.text				= "Invite " + element.friend.name;
			}
			if (this.partyOtherLevelContainer != null)
			{
				this.partyOtherLevelContainer.SetActive(false);
			}
			// Starts a 10 second countdown, so the timer text reads "10" at first.
			this.lastPartyInvite						= 10.0f;
			this.waitingAnimator.SetInteger("New Int", 0);
			
			if (this.chronoWaiting != null)
			{
				this.chronoWaiting.text				    = string.Empty + (int)this.lastPartyInvite;
			}
			dradelin.Game.Networking.NetManager.instance.netMatchMaker.PartyInvite(element.friend.email, OnPartyInvite);
		}
		//_________________________________________________________________________________________________________________________________________
		//
		public void PartyCancel(UIFriendsList element)
		{
			// The panel closes at once, and the entry is released before the cancel request is
			// sent.
			this.waitingAnimator.SetBool("Open", false);
			if (this.currentInvitation != null)
			{
				this.currentInvitation.Waiting(false);
			}
			this.currentInvitation = null;
			dradelin.Game.Networking.NetManager.instance.netMatchMaker.PartyCancel(element.friend.email, OnPartyCancel);
		}
		//_________________________________________________________________________________________________________________________________________
		//
		void Update()
		{
			// Example: after PartyInvite sets 10.0, about 9.5 seconds later the value falls below
			// 0.5 and the panel turns to state 1, and once it is below zero the panel closes and
			// counting stops.
			if (this.lastPartyInvite > 0.0f)
			{
				this.lastPartyInvite -= Time.deltaTime;
				// This branch runs again on every frame while the value is between zero and 0.5;
				// repeating it is harmless because the entry has already been released.
				if (this.lastPartyInvite < 0.5f)
				{
					this.waitingAnimator.SetInteger("New Int", 1);
					if (this.currentInvitation != null)
					{
						this.currentInvitation.Waiting(false);
					}
					this.currentInvitation = null;
				}
				if (this.chronoWaiting != null)
				{
					// The cast truncates toward zero, so 9.7 shows "9" and the final stretch,
					// including values just below zero, shows "0".
					this.chronoWaiting.text = string.Empty + (int)this.lastPartyInvite;
				}
				// Closing happens only here, once the value has gone negative; because the value
				// is no longer above zero, the outer check skips later frames.
				if (this.lastPartyInvite < 0.0f)
				{
					this.waitingAnimator.SetBool("Open", false);
				}
			}
		}
		//_________________________________________________________________________________________________________________________________________
		//
	}
}
