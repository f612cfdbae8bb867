// Stand-in for the Unity socket.io plug-in (SocketIOComponent): speaks socket.io through the SocketIOClient
// package; received events and acknowledgements are queued and handed to the handlers in Update, on the
// frame loop's thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using SocketIOClient;
using SocketIOClient.Common;
using UnityEngine;

namespace SocketIO
{
	public class SocketIOComponent : MonoBehaviour
	{
		/// <summary>ws://host:port/path/?EIO=4&amp;transport=websocket&amp;...: the path is the socket.io path,
		/// EIO and transport choose the protocol, the other parameters go with the handshake.</summary>
		public string url;

		private readonly Dictionary<string, List<Action<SocketIOEvent>>> handlers = new Dictionary<string, List<Action<SocketIOEvent>>>();
		private readonly ConcurrentQueue<Action> received = new ConcurrentQueue<Action>();
		private readonly object sendLock = new object();
		private Task sending = Task.CompletedTask;   // the connection, then each emit and the close, in order
		private SocketIOClient.SocketIO client;

		/// <summary>True from Connect until Close, or until the link fails or drops.</summary>
		public bool IsConnected
		{
			get { return Volatile.Read(ref client) != null; }
		}

		public void Connect()
		{
			if (IsConnected)
				return;

			Uri uri = new Uri(url);
			NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
			SocketIOOptions options = new SocketIOOptions();
			options.Path = uri.AbsolutePath.TrimEnd('/');
			options.EIO = query["EIO"] == "3" ? EngineIO.V3 : EngineIO.V4;
			options.Transport = query["transport"] == "polling" ? TransportProtocol.Polling : TransportProtocol.WebSocket;
			options.Reconnection = false;
			query.Remove("EIO");
			query.Remove("transport");
			options.Query = query;
			UriBuilder server = new UriBuilder(uri);
			server.Scheme = uri.Scheme == "wss" || uri.Scheme == "https" ? "https" : "http";
			server.Path = string.Empty;
			server.Query = string.Empty;

			SocketIOClient.SocketIO c = new SocketIOClient.SocketIO(server.Uri, options);
			c.OnConnected += (sender, e) => Dispatch(c, "open", null);
			c.OnError += (sender, error) => Dispatch(c, "error", Text(error));
			c.OnDisconnected += (sender, reason) => Lost(c, reason);
			c.OnAny((name, context) =>
			{
				JSONObject message = new JSONObject(context.RawText);
				Dispatch(c, name, message.list.Count > 1 ? message.list[1] : null);
				return Task.CompletedTask;
			});
			Volatile.Write(ref client, c);
			lock (sendLock)
			{
				sending = sending.ContinueWith(t => ConnectAsync(c)).Unwrap();
			}
		}

		public void Close()
		{
			SocketIOClient.SocketIO c = Interlocked.Exchange(ref client, null);
			Action dropped;
			while (received.TryDequeue(out dropped))
			{
			}
			if (c == null)
				return;
			lock (sendLock)
			{
				sending = sending.ContinueWith(t => CloseAsync(c)).Unwrap();
			}
		}

		public void On(string ev, Action<SocketIOEvent> callback)
		{
			List<Action<SocketIOEvent>> list;
			if (!handlers.TryGetValue(ev, out list))
			{
				list = new List<Action<SocketIOEvent>>();
				handlers.Add(ev, list);
			}
			list.Add(callback);
		}

		public void Off(string ev, Action<SocketIOEvent> callback)
		{
			List<Action<SocketIOEvent>> list;
			if (handlers.TryGetValue(ev, out list))
				list.Remove(callback);
		}

		public void Emit(string ev)
		{
			Send(ev, null, null);
		}

		public void Emit(string ev, JSONObject data)
		{
			Send(ev, data, null);
		}

		/// <summary>The server's acknowledgement arrives as the array of its arguments.</summary>
		public void Emit(string ev, JSONObject data, Action<JSONObject> action)
		{
			Send(ev, data, action);
		}

		// Starts disabled: the game sets url and handlers while the component is disabled, then enables it.
		private void Awake()
		{
			enabled = false;
		}

		private void Update()
		{
			Action next;
			while (received.TryDequeue(out next))
				next();
		}

		private void OnDestroy()
		{
			Close();
		}

		// Emits wait for the connection and go out in the order they were made.
		private void Send(string ev, JSONObject data, Action<JSONObject> ack)
		{
			SocketIOClient.SocketIO c = Volatile.Read(ref client);
			if (c == null)
				return;
			object[] args = data == null ? new object[0] : new object[] { JsonSerializer.Deserialize<JsonElement>(data.ToString()) };
			lock (sendLock)
			{
				sending = sending.ContinueWith(t => EmitAsync(c, ev, args, ack)).Unwrap();
			}
		}

		private async Task EmitAsync(SocketIOClient.SocketIO c, string ev, object[] args, Action<JSONObject> ack)
		{
			if (!c.Connected)
				return;
			try
			{
				if (ack == null)
				{
					await c.EmitAsync(ev, args);
				}
				else
				{
					await c.EmitAsync(ev, args, reply =>
					{
						JSONObject json = new JSONObject(reply.RawText);
						received.Enqueue(() => ack(json));
						return Task.CompletedTask;
					});
				}
			}
			catch (Exception e)
			{
				Dispatch(c, "error", Text(e.Message));
			}
		}

		private async Task ConnectAsync(SocketIOClient.SocketIO c)
		{
			try
			{
				await c.ConnectAsync();
			}
			catch (Exception e)
			{
				Dispatch(c, "error", Text(e.Message));
				Lost(c, e.Message);
			}
		}

		private static async Task CloseAsync(SocketIOClient.SocketIO c)
		{
			try
			{
				if (c.Connected)
					await c.DisconnectAsync();
			}
			finally
			{
				c.Dispose();
			}
		}

		// A link that failed or dropped by itself is told as "close"; one ended by Close is not.
		private void Lost(SocketIOClient.SocketIO c, string reason)
		{
			if (Interlocked.CompareExchange(ref client, null, c) != c)
				return;
			received.Enqueue(() => Deliver("close", Text(reason)));
			lock (sendLock)
			{
				sending = sending.ContinueWith(t => c.Dispose());
			}
		}

		private void Dispatch(SocketIOClient.SocketIO c, string ev, JSONObject data)
		{
			if (Volatile.Read(ref client) == c)
				received.Enqueue(() => Deliver(ev, data));
		}

		private void Deliver(string ev, JSONObject data)
		{
			List<Action<SocketIOEvent>> list;
			if (!handlers.TryGetValue(ev, out list))
				return;
			SocketIOEvent e = new SocketIOEvent(ev, data);
			foreach (Action<SocketIOEvent> handler in list.ToArray())
				handler(e);
		}

		private static JSONObject Text(string text)
		{
			return new JSONObject(JsonSerializer.Serialize(text ?? string.Empty));
		}
	}
}
