// Stand-in for the Unity engine (UnityEngine.Networking, UNet HLAPI): the hidden object whose Update runs the network on the frame thread — sockets read, messages handled, dirty state sent — and whose destruction (engine reset) shuts the network down.
namespace UnityEngine.Networking
{
	internal sealed class NetworkPump : MonoBehaviour
	{
		static NetworkPump s_Instance;

		internal static void Ensure()
		{
			if (s_Instance != null) return;
			GameObject go = new GameObject("UNetPump");
			go.hideFlags = HideFlags.HideAndDontSave;
			DontDestroyOnLoad(go);
			s_Instance = go.AddComponent<NetworkPump>();
		}

		void Update()
		{
			NetworkServer.Update();
			NetworkClient.UpdateClients();
			NetworkManager.UpdateScene();
		}

		void OnDestroy()
		{
			if (s_Instance != this) return;
			s_Instance = null;
			NetworkManager.ShutdownAll();
		}
	}
}
