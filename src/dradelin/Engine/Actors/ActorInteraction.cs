using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.Networking.Types;
using XInputDotNetPure;
using dradelin.Core;
using dradelin.Game;
using dradelin.Game.Level;
using dradelin.Engine.Networking;
using dradelin.Engine.Level;
using dradelin.Engine.Objects;

namespace dradelin.Engine.Actors
{
	/// <summary>
	/// The base class for a NPC.
	/// </summary>
	[AddComponentMenu("xlDev/Actors/Actor Interaction")]
	public class ActorInteraction : NetBehaviour {
		[BitMask(typeof(GameTypes.GameSpaceEnum))]
		public GameTypes.GameSpaceEnum dimension;


        #region private properties


        /// <summary>
        /// the next room-grid.
        /// </summary>
        protected RoomGrid nextRoomGrid;

        /// <summary>
        /// the room that we are preparing to exit.
        /// </summary>
        protected RoomGrid currentRoomGrid;

        /// <summary>
        /// The previous room-grid we exited.
        /// </summary>
        protected RoomGrid previousRoomGrid;

        /// <summary>
        /// the next room-zone.
        /// </summary>
        protected RoomGameZone nextRoomZone;

        /// <summary>
        /// the room that we are preparing to exit.
        /// </summary>
        protected RoomGameZone currentRoomZone;

        /// <summary>
        /// The previous room-zone we exited.
        /// </summary>
        protected RoomGameZone previousRoomZone;

        #endregion

        #region public properties

		public RoomGrid CurrentRoomGrid {
			get {
				// Falls back to the last room exited, so the value stays non-null between leaving
				// one room and entering the next.
				return  currentRoomGrid != null ? currentRoomGrid : previousRoomGrid;
			}
		}

		public RoomGrid PreviousRoomGrid {
			get {
				return  previousRoomGrid;
			}
		}

		public RoomGameZone CurrentRoomZone {
			get {
				return  currentRoomZone != null ? currentRoomZone : previousRoomZone;
			}
		}

		public RoomGameZone PreviousRoomZone {
			get {
				return  previousRoomZone;
			}
		}

        /// <summary>
        /// Where are we currently? level, facility or outdoors?
        /// </summary>
        public GameZone CurrentGameZone {
            get
            {
                // The zone is looked up in order: current room zone, previous room zone, then a
                // GameZone above the current or previous grid. The result is null only if all four
                // fail.
                GameZone returnZone = null;

                if (currentRoomZone != null && currentRoomZone.zone != null)
                {
                    returnZone = currentRoomZone.zone;
                }

                if (returnZone == null && previousRoomZone != null && previousRoomZone.zone != null)
                {
                    returnZone = previousRoomZone.zone;
                }

                if (returnZone == null && currentRoomGrid != null)
                {
                    returnZone = currentRoomGrid.GetComponentInParent<GameZone>();
                }

                if (returnZone == null && previousRoomGrid != null)
                {
                    returnZone = previousRoomGrid.GetComponentInParent<GameZone>();
                }

                return returnZone;
            }
        }

        #endregion public properties

        #region public methods

		/// <summary>
		/// Enter a room and update the containing gameObject to know this room.
		/// </summary>
		/// <param name="room">Room.</param>
		public void EnterRoomGrid (RoomGrid room) {
			if (room == null) {
				return;
			}

			// While still inside the current room, a newly entered room is only queued as next. It
			// becomes current when the current one is exited.
			if ((currentRoomGrid == null) || (currentRoomGrid == previousRoomGrid)) {
				currentRoomGrid = room;
			}
			nextRoomGrid = room;
		}

		/// <summary>
		/// Exit a room and update the containing gameObject to forget this room.
		/// </summary>
		/// <param name="room">Room.</param>
		public void ExitRoomGrid(RoomGrid room) {
			if (room == null) {
				return;
			}

			// Leaving the current room promotes the queued next room. If none is queued, current
			// stays equal to previous, so the next room entered replaces it.
			if(currentRoomGrid == room) {
				previousRoomGrid = currentRoomGrid;

				if (nextRoomGrid != null) {
					currentRoomGrid = nextRoomGrid;
				}
				
				nextRoomGrid = null;
			} else if(nextRoomGrid == room) {
				nextRoomGrid = null;
			}
		}

		/// <summary>
		/// Enter a room and update the containing gameObject to know this room.
		/// </summary>
		/// <param name="room">Room.</param>
		public void EnterRoomZone (RoomGameZone room) {
			if (room == null) {
				return;
			}

			// Same handover rules as EnterRoomGrid, applied to zones.
			if ((currentRoomZone == null) || (currentRoomZone == previousRoomZone)) {
				currentRoomZone = room;
			}
			nextRoomZone = room;
		}

		/// <summary>
		/// Exit a room and update the containing gameObject to forget this room.
		/// </summary>
		/// <param name="room">Room.</param>
		public void ExitRoomZone(RoomGameZone room) {
			if (room == null) {
				return;
			}

			if(currentRoomZone == room) {
				previousRoomZone = currentRoomZone;

				if (nextRoomZone != null) {
					currentRoomZone = nextRoomZone;
				}
				
				nextRoomZone = null;
			} else if(nextRoomZone == room) {
				nextRoomZone = null;
			}
		}

        #endregion

		#region networking

		public override bool OnSerialize (NetworkWriter writer, bool forceAll)
		{
			bool wroteSyncVar = false;
			bool baseWritten = base.OnSerialize (writer, forceAll);
			return wroteSyncVar || baseWritten;
		}

		public override void OnDeserialize (NetworkReader reader, bool initialState)
		{
			base.OnDeserialize (reader, initialState);
		}

		// ----------------------------------------------
		void UNetVersion ()
		{
		}

		#endregion networking


	}
}
