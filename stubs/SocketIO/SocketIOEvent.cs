// Stand-in for the Unity socket.io plug-in (SocketIOEvent): one received event, its name and its first argument.
namespace SocketIO
{
	public class SocketIOEvent
	{
		public string name { get; set; }

		/// <summary>The event's first argument, or null when it came without one.</summary>
		public JSONObject data { get; set; }

		public SocketIOEvent(string name, JSONObject data)
		{
			this.name = name;
			this.data = data;
		}
	}
}
