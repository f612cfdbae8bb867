/*
 * Singleton component that turns debug state changes from DebugEvents into concrete actions.
 * Switching on fakes a successful match creation for a one-player match on the NetManager's own
 * address and port. Switching off sets the player cap back to two. Handlers are subscribed in
 * Awake and removed in OnDestroy, so the static events keep no reference to a destroyed instance.
 */
using UnityEngine;

namespace dradelin.Engine
{
  using Match = Networking.Match;
  using Core;
  using Game.Networking;

  [AddComponentMenu("evlaVex/Debug/DebugManager")]
  public class DebugManager : Singleton<DebugManager>
  {
    public enum EDebugState
    {
      eNone,
      eDebug
    }

    public EDebugState state{ get; private set; }

    protected override void Awake() {
      base.Awake();
      DebugEvents.DebugStateChange += HandleDebugStateChange;
      DebugEvents.DebugOn += HandleDebugOn;
      DebugEvents.DebugOff += HandleDebugOff;
      state = EDebugState.eNone;
    }

    protected override void OnDestroy() {
      DebugEvents.DebugOff -= HandleDebugOff;
      DebugEvents.DebugOn -= HandleDebugOn;
      DebugEvents.DebugStateChange -= HandleDebugStateChange;
      base.OnDestroy ();
    }

    /// <summary>
    /// The on or off event fires before state is assigned, so handlers that read state during that
    /// event still see the previous value.
    /// </summary>
    void HandleDebugStateChange (EDebugState newState)
    {
      switch(newState)
      {
        case EDebugState.eDebug:
          DebugEvents.TriggerDebugOn();
          break;
        case EDebugState.eNone:
          DebugEvents.TriggerDebugOff();
          break;
      }
      state = newState;
    }

    protected void HandleDebugOn()
    {
      // The response carries zero network and node IDs, an empty token and no relay, so
      // OnMatchCreate gets a success result that names only the local address and port.
      Match.CreateNetMatchResponse res = new Match.CreateNetMatchResponse();
      res.SetSuccess();
      res.address = NetManager.instance.networkAddress;
      res.port = NetManager.instance.networkPort;
      res.networkId = (ulong)(UnityEngine.Networking.Types.NetworkID)0;
      res.accessTokenString = string.Empty;
      res.nodeId = (ushort)(UnityEngine.Networking.Types.NodeID)0;
      res.usingRelay = false;
      // The cap is lowered before OnMatchCreate runs, so match setup already sees a single-player
      // limit.
      NetManager.maxNetPlayers = 1;
      NetManager.instance.OnMatchCreate(res);
    }

    protected void HandleDebugOff()
    {
      NetManager.maxNetPlayers = 2;
    }
  }

}
