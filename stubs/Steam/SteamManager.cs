// Stand-in for Steamworks.NET (SteamManager): no Steam client or sign-in service here, so Steam is never initialised.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	// The sign-in service is not rebuilt: SteamAPI never initialises, so the game takes its path without Steam.
	public static bool Initialized
	{
		get { return false; }
	}
}
