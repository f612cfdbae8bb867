/*
 * Shows live player counts from a Socket.IO server in three UI texts. The behaviour turns itself
 * off in Awake, so the socket work starts only when something else enables it. Each enable finds
 * or adds a SocketIOComponent, disables it and calls Connect. Connect builds the URL from
 * serverAddress, registers the event handlers, then enables and connects the socket. Each "Info"
 * event writes the counts to the texts, and disabling runs Close, which removes the same handlers
 * and turns the socket off.
 */
using SocketIO;
using UnityEngine;
using UnityEngine.UI;

public class Devpage : MonoBehaviour
{
	/// <summary>
	/// Filled by JsonUtility, which matches JSON keys to field names; any key missing from the
	/// payload leaves its field at 0.
	/// </summary>
	[System.Serializable]
	public class InfoMessage
	{
		public int connectedPlayers;
		public int matchingPlayers;
		public int playingPlayers;

		/// <summary>
		/// Overwrites this instance's fields in place from the object's string form instead of
		/// creating a new instance.
		/// </summary>
		public void Parse(object obj)
		{
			JsonUtility.FromJsonOverwrite(obj.ToString(), this);
		}
	}

	public enum ServerAddress
	{
		LOCAL,
		DEV,
		PREPROD,
		PROD
	}

	protected SocketIOComponent socket;

	public bool talreLia;

	public bool ps4;

	public bool xbox;

	public bool nintendoSwitch;

	/// <summary>
	/// Read only in Connect, and only while the socket is disabled, so a change takes effect on the
	/// next enable.
	/// </summary>
	public ServerAddress serverAddress = ServerAddress.DEV;

	/// <summary>
	/// Set by OnSocketClose; nothing in this class sets it back to false.
	/// </summary>
	[HideInInspector]
	public bool hasClosed;

	[Header("MODE")]
	public bool pC = true;

	public bool steam = true;

	[Header("MAIN INFORMATIONS")]
	public Text playerConnect;

	public Text playerMatchmaking;

	public Text playerIngame;

	[Header("TUTORIAL")]
	public Text tutoStealth;

	public Text tutoHacker;

	public Text tutoSkip;

	[Header("BEST PLAYERS")]
	public Text bestPlayerWin;

	public Text bestPlayerLose;

	public Text bestPlayerTotal;

	public Text bestPlayerName;

	[Header("WIN / LOSE")]
	public Text allPlayerWin;

	public Text allPlayerLose;

	public Text allPlayerTotal;

	[Header("LOSE CAUSE")]
	public Text loseCauseStealth;

	public Text loseCauseHacker;

	public Text loseCauseBoth;

	[Header("WEEKS")]
	public Text weekNbr;

	public Text gameMonday;

	public Text gameTuesday;

	public Text gameWednesday;

	public Text gameThursday;

	public Text gameThirday;

	public Text gameSaturday;

	public Text gameSunday;

	[Header("MARKS")]
	public Text NbrFail;

	public Text NbrF;

	public Text NbrE;

	public Text NbrD;

	public Text NbrC;

	public Text NbrB;

	public Text NbrA;

	public Text NbrS;

	[Header("GAME PLAYED")]
	public Text lessGamePlayed;

	public Text avgGamePlayed;

	public Text moreGamePlayed;

	[Header("DECONNEXION MENU")]
	public Text normalQuitMenu;

	public Text crashMenu;

	[Header("DECONNEXION INGAME")]
	public Text brutalInGame;

	public Text retryInGame;

	public Text quitInGame;

	public Text crashInGame;

	[Header("COOP GAME")]
	public Text codeNumber;

	public Text lineAlarm;

	[Header("SOLO GAME")]
	public Text pcCaptured;

	public Text doorOpen;

	public Text cameraDisactivate;

	public Text jailHelp;

	public Text idsHelp;

	public Text antivirusDisactivate;

	[Header("OTHER VALUES")]
	public Text foot;

	public Text guardSpoil;

	public Text antivirusSpoil;

	public Text nodeCapture;

	public Text slamDoor;

	public Text perfectMission;

	[Header("JAIL TIME")]
	public Text jailMin;

	public Text jailAvg;

	public Text jailMax;

	public Text jailTotal;

	[Header("IDS TIME")]
	public Text idsMin;

	public Text idsAvg;

	public Text idsMax;

	public Text idsTotal;

	/// <summary>
	/// Used as the base URI when no case in Connect replaces it.
	/// </summary>
	private System.Uri m_BaseUri = new System.Uri("ws://127.0.0.1:8194");

	[HideInInspector]
	public System.Uri baseUri
	{
		get
		{
			return m_BaseUri;
		}
		set
		{
			m_BaseUri = value;
		}
	}

	/// <summary>
	/// Setup runs only while the socket is disabled, so handlers are added once per enable cycle; a
	/// connection attempt follows whenever the socket is not connected.
	/// </summary>
	protected void Connect()
	{
		if (socket == null)
		{
			return;
		}
		if (!socket.enabled)
		{
			switch (serverAddress)
			{
			case ServerAddress.LOCAL:
				baseUri = new System.Uri("ws://127.0.0.1:8194");
				break;
			case ServerAddress.DEV:
				baseUri = new System.Uri("ws://dev-server.example:8194");
				break;
			case ServerAddress.PREPROD:
				baseUri = new System.Uri("ws://dev-server.example:8194");
				break;
			case ServerAddress.PROD:
				baseUri = new System.Uri("ws://prod-server.example:8194");
				break;
			}
			// The relative path starts with a slash, so it replaces any path on the base and keeps
			// its scheme, host and port.
			System.Uri uri = new System.Uri(baseUri, "/hacktag/?EIO=4&transport=websocket&version=0.8.0");
			socket.url = uri.ToString();
			socket.On("open", OnSocketOpen);
			socket.On("close", OnSocketClose);
			socket.On("error", OnSocketError);
			socket.On("boop", OnSocketBoop);
			socket.On("Info", OnInfo);
			socket.enabled = true;
		}
		if (!socket.IsConnected)
		{
			socket.Connect();
		}
	}

	/// <summary>
	/// Removes exactly the handlers Connect added, so the next Connect does not register them
	/// twice; disabling the socket makes that next Connect rebuild the URL.
	/// </summary>
	protected void Close()
	{
		if (socket == null)
		{
			return;
		}
		if (socket.IsConnected)
		{
			socket.Close();
		}
		socket.Off("Info", OnInfo);
		socket.Off("boop", OnSocketBoop);
		socket.Off("error", OnSocketError);
		socket.Off("close", OnSocketClose);
		socket.Off("open", OnSocketOpen);
		if (socket.enabled)
		{
			socket.enabled = false;
		}
	}

	private void OnInfo(SocketIOEvent e)
	{
		Debug.Log("[SocketIO] On Info");
		InfoMessage infoMessage = new InfoMessage();
		// With null data every count stays 0; for example, data {"connectedPlayers":5} shows 5, 0
		// and 0.
		if (e.data != null)
		{
			infoMessage = JsonUtility.FromJson<InfoMessage>(e.data.ToString());
		}
		playerConnect.text = infoMessage.connectedPlayers.ToString();
		playerMatchmaking.text = infoMessage.matchingPlayers.ToString();
		playerIngame.text = infoMessage.playingPlayers.ToString();
	}

	private void OnSocketOpen(SocketIOEvent e)
	{
		Debug.Log("[SocketIO] Open received: " + e.name + " " + e.data);
	}

	private void OnSocketClose(SocketIOEvent e)
	{
		Debug.Log("[SocketIO] Close received: " + e.name + " " + e.data);
		// Closes the socket on the server's close event and flags it in hasClosed.
		socket.Close();
		hasClosed = true;
	}

	private void OnSocketError(SocketIOEvent e)
	{
		Debug.Log("[SocketIO] Error received: " + e.name + " " + e.data);
	}

	private void OnSocketBoop(SocketIOEvent e)
	{
		if (e.data == null)
		{
			return;
		}
		// Logs the string value of the payload's "this" field.
		Debug.Log("[NetMatch] BEEP: " + e.data.GetField("this").str);
	}

	/// <summary>
	/// Starting disabled means OnEnable, and so the connection, waits for an outside enable.
	/// </summary>
	protected void Awake()
	{
		base.enabled = false;
	}

	protected void OnEnable()
	{
		socket = GetComponent<SocketIOComponent>();
		if (socket == null)
		{
			socket = base.gameObject.AddComponent<SocketIOComponent>();
		}
		if (socket == null)
		{
			// With no socket component the behaviour turns itself off, so OnDisable then runs
			// Close, which returns early on a null socket.
			base.enabled = false;
		}
		else
		{
			// Disabled first so Connect sets the URL and handlers on every enable.
			socket.enabled = false;
			Connect();
		}
	}

	protected void OnDisable()
	{
		Close();
		// Dropping the reference makes the next OnEnable look the component up again.
		socket = null;
	}
}
