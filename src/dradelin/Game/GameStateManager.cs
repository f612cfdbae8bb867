/*
 * Runs the game's state machine: it listens for transition requests on GameEvents.GameStateChange
 * and accepts only moves allowed from the current state. On acceptance it raises the post event of
 * the old state, stores the new state, raises the pre event of the new state, and then raises its
 * main event. A rejected request returns false and changes nothing. In-game states follow a fixed
 * chain (lobby end, load, initialize, start, end, terminate, unload), while the main menu, lobby
 * start and exiting can be entered from several states.
 */
using UnityEngine;
using System;

namespace dradelin.Game
{
	[AddComponentMenu("xlDev/Managers/GameStateManager")]
	public class GameStateManager : dradelin.Core.Singleton<GameStateManager>
	{	
		/// <summary>
		/// Ordering note: the in-game states form a strict chain, and each one can only be entered
		/// from the state listed just before it.
		/// </summary>
		public enum EGameState
		{
			eSplashScreen,
			eMainMenu,
            eLobbyStart,
            eLobbyEnd,
            eGameLoad,
			eGameInitialize,
			eGameStart,
			eGameEnd,
			eGameTerminate,
			eGameUnload,
            eExiting
		}

        /// <summary>
        /// Only GameStateChange writes this after Awake, so the state changes only through
        /// GameEvents.TriggerChangeGameState.
        /// </summary>
        public EGameState state { get; private set; }

		/// <summary>
		/// The base Awake runs before the subscription, and the state starts at eSplashScreen, so
		/// the first valid request is eMainMenu or eExiting.
		/// </summary>
		protected override void Awake()
		{
            //construct ourselves
			base.Awake();	

            //listen to game state change events
			GameEvents.GameStateChange += GameStateChange;
						
			//set the correct state
			state = EGameState.eSplashScreen;
			
			//rename ourselves
			Transform t = transform;
			while (t != null)
			{
				if (transform.parent == null)
				{
					t.name = "Managers";
				}
				t = t.parent;
			}
		}
		
		/// <summary>
		/// Unsubscribing matters because the static event would otherwise keep calling this
		/// destroyed component.
		/// </summary>
		protected override void OnDestroy()
		{
            //stop listening to game state change events
			GameEvents.GameStateChange -= GameStateChange;

			base.OnDestroy();
		}
		
        /// <summary>
        /// Returns false only for eSplashScreen, the one value not listed in the switch.
        /// </summary>
        private bool PreGameStateChange(EGameState newState)
        {
            switch (newState)
            {
                case EGameState.eMainMenu:
                case EGameState.eLobbyStart:
                case EGameState.eLobbyEnd:
                case EGameState.eExiting:
                    break;

                case EGameState.eGameLoad:
                case EGameState.eGameInitialize:
                case EGameState.eGameStart:
                case EGameState.eGameEnd:
                case EGameState.eGameTerminate:
                case EGameState.eGameUnload:
                    GameEvents.TriggerPreGameStateEvent(newState);
                    break;

                default:
                    return false;
            }

            return true;
        }
		
		/// <summary>
		/// Called with the state being left, before state is overwritten.
		/// </summary>
		private bool PostGameStateChange(EGameState oldState)
		{
            switch (oldState)
            {
                case EGameState.eMainMenu:
                case EGameState.eLobbyStart:
                case EGameState.eLobbyEnd:
                case EGameState.eExiting:
                    break;

                case EGameState.eGameLoad:
                case EGameState.eGameInitialize:
                case EGameState.eGameStart:
                case EGameState.eGameEnd:
                case EGameState.eGameTerminate:
                case EGameState.eGameUnload:
                    GameEvents.TriggerPostGameStateEvent(oldState);
                    break;

                default:
                    return false;
            }

            return true;
		}
		
		/// <summary>
		/// Example: from eGameLoad, a request for eGameInitialize raises GamePostLoad, sets the
		/// state, then raises GamePreInit and GameInitializing. A request for eGameStart from
		/// eGameLoad returns false and raises nothing.
		/// </summary>
		private bool GameStateChange(EGameState newState)
		{	
			//safety, change only if needed
			switch (newState)
			{
                // Re-entering eLobbyStart from eLobbyStart is accepted and raises LobbyStarted
                // again. Coming from eGameStart returns to the lobby without passing through the
                // end or unload states.
                case EGameState.eLobbyStart:
                    switch (state)
                    {
                        case EGameState.eMainMenu:
                        case EGameState.eLobbyStart:
                        case EGameState.eGameStart:
                            break;

                        default:
                            return false;
                    }
                    break;
                case EGameState.eLobbyEnd:
                    if (state != EGameState.eLobbyStart)
                        return false;
                    break;
                case EGameState.eGameLoad:
                    if (state != EGameState.eLobbyEnd)
                        return false;
                    break;

				case EGameState.eGameInitialize:
					if (state != EGameState.eGameLoad)
						return false;
					break;
				
				case EGameState.eGameStart:
				    if (state != EGameState.eGameInitialize)
                        return false;
                    break;
				
				case EGameState.eGameEnd:
					if (state != EGameState.eGameStart)
						return false;

                    Debug.Log("state transition, from " + state + " to " + newState);

					break;
				
				case EGameState.eGameTerminate:
					if (state != EGameState.eGameEnd)
						return false;
					break;
				
				case EGameState.eGameUnload:
					if (state != EGameState.eGameTerminate)
						return false;
					break;

				// The main menu is reachable from the splash screen, from the lobby or after
				// unloading, but not straight from a running game.
				case EGameState.eMainMenu:
					switch (state)
					{
						case EGameState.eSplashScreen:
                        case EGameState.eLobbyStart:
                        case EGameState.eGameUnload:
							break;
						default:
							return false;
					}break;
				
				// Exiting is refused from eLobbyStart, eLobbyEnd and eExiting itself.
				case EGameState.eExiting:
					switch (state)
					{
						case EGameState.eSplashScreen:
						case EGameState.eMainMenu:
						case EGameState.eGameLoad:
                        case EGameState.eGameInitialize:
						case EGameState.eGameStart:
						case EGameState.eGameEnd:
						case EGameState.eGameTerminate:
						case EGameState.eGameUnload:
							break;
						default:
							return false;
					}break;
	
				default:
					// eSplashScreen has no case, so requesting it throws instead of returning
					// false.
					throw new NotImplementedException(Enum.GetName(typeof(EGameState), newState));
			}

            // The post event must fire while state still holds the old value.
            PostGameStateChange(state);
            
            state = newState;
            
            PreGameStateChange(state);

            GameEvents.TriggerGameStateEvent();
			
			return true;
		}
	}
}
