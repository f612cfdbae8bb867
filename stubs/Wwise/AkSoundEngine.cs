// Stand-in for the Wwise Unity integration (AkSoundEngine): no sound engine here; posting an event or setting a state is logged.
using UnityEngine;

public enum AKRESULT
{
	AK_Success = 1
}

[System.Flags]
public enum AkCallbackType
{
	AK_EndOfEvent = 0x0001
}

public class AkSoundEngine
{
	static uint lastPlayingId;

	// Returns the playing id of the new event instance.
	public static uint PostEvent(uint in_eventID, GameObject in_gameObjectID)
	{
		uint playingId = ++lastPlayingId;
		Debug.Log("[Wwise] PostEvent " + in_eventID + " on " + (in_gameObjectID != null ? in_gameObjectID.name : "(global)") + " -> playing id " + playingId);
		return playingId;
	}

	public static AKRESULT SetState(uint in_stateGroup, uint in_state)
	{
		Debug.Log("[Wwise] SetState group " + in_stateGroup + " = " + in_state);
		return AKRESULT.AK_Success;
	}
}
