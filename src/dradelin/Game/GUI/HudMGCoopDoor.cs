using UnityEngine;
using UnityEngine.UI;

using dradelin.Engine.Actors.PC;

namespace dradelin.Game.GUI
{
	/// <summary>
	/// HUD of the co-op door minigame. Each player turns a wheel of hex codes; the two wheels show
	/// the same code only at the answer's index, and both players must stop there. stealthValue and
	/// hackerValue are the wheels' current indices, set by MinigameCoopDoor.
	/// </summary>
	[AddComponentMenu("xlDev/GUI/HudMGCoopDoor")]
	public class HudMGCoopDoor : MonoBehaviour
	{
		public PCController pcCtrl { get; set; }

		[HideInInspector]
		public int stealthValue = -1;
		[HideInInspector]
		public int hackerValue = -1;

		public Text stealthCodeText = null;
		public Text hackerCodeText = null;
		public Animator panelAnim = null;
		public Animator stealthAnim = null;
		public Animator hackerAnim = null;
		public GameObject waitingMessage = null;

		private string[] m_stealthCodes = new string[0];
		private string[] m_hackerCodes = new string[0];

		protected void Update()
		{
			if (stealthCodeText)
				stealthCodeText.text = CodeAt(m_stealthCodes, stealthValue);
			if (hackerCodeText)
				hackerCodeText.text = CodeAt(m_hackerCodes, hackerValue);
		}

		/// <summary>
		/// Draws the codes of both wheels from the seed, so both players' HUDs draw the same ones:
		/// 2 * panels - 1 different codes, the one at sameIndex shared by both wheels.
		/// </summary>
		public void InitRandHex(int seed, int panels, int sameIndex)
		{
			if (panels < 1)
				panels = 1;

			System.Random rand = new System.Random(seed);
			System.Collections.Generic.HashSet<string> used = new System.Collections.Generic.HashSet<string>();
			m_stealthCodes = new string[panels];
			m_hackerCodes = new string[panels];
			for (int i = 0; i < panels; i++)
			{
				m_stealthCodes[i] = NewCode(rand, used);
				m_hackerCodes[i] = (i == sameIndex) ? m_stealthCodes[i] : NewCode(rand, used);
			}
		}

		/// <summary>
		/// Sets the starting index of the stealth wheel (isStealth) or of the hacker wheel.
		/// </summary>
		public void MoveDefault(int value, bool isStealth)
		{
			if (isStealth)
				stealthValue = value;
			else
				hackerValue = value;
		}

		/// <summary>
		/// Raises the stealth wheel (isStealth) or the hacker wheel into the panel.
		/// </summary>
		public void MoveUp(bool isStealth)
		{
			if (panelAnim)
				panelAnim.SetBool("Open", true);
			Animator anim = isStealth ? stealthAnim : hackerAnim;
			if (anim)
				anim.SetBool("Open", true);
		}

		public void AnimDown(bool isStealth)
		{
			Animator anim = isStealth ? stealthAnim : hackerAnim;
			if (anim)
				anim.SetTrigger("Down");
		}

		public void AnimUp(bool isStealth)
		{
			Animator anim = isStealth ? stealthAnim : hackerAnim;
			if (anim)
				anim.SetTrigger("Up");
		}

		/// <summary>
		/// Role 0 pings on the stealth wheel, any other on the hacker wheel.
		/// </summary>
		public void AnimPing(int role)
		{
			Animator anim = role == 0 ? stealthAnim : hackerAnim;
			if (anim)
				anim.SetTrigger("Ping");
		}

		public void AnimSuccess()
		{
			if (panelAnim)
				panelAnim.SetTrigger("Success");
		}

		public void PanelSuccess()
		{
			if (panelAnim)
				panelAnim.SetTrigger("PanelSuccess");
		}

		public void ClosePanel()
		{
			if (panelAnim)
				panelAnim.SetBool("Open", false);
			if (stealthAnim)
				stealthAnim.SetBool("Open", false);
			if (hackerAnim)
				hackerAnim.SetBool("Open", false);
		}

		/// <summary>
		/// Both players are in: the waiting message goes.
		/// </summary>
		public void ForceStopWaiting()
		{
			if (waitingMessage)
				waitingMessage.SetActive(false);
		}

		/// <summary>
		/// Clears the wheels for the next round.
		/// </summary>
		public void InitText()
		{
			m_stealthCodes = new string[0];
			m_hackerCodes = new string[0];
			stealthValue = -1;
			hackerValue = -1;
			if (stealthCodeText)
				stealthCodeText.text = string.Empty;
			if (hackerCodeText)
				hackerCodeText.text = string.Empty;
		}

		private static string CodeAt(string[] codes, int index)
		{
			return (index >= 0 && index < codes.Length) ? codes[index] : string.Empty;
		}

		private static string NewCode(System.Random rand, System.Collections.Generic.HashSet<string> used)
		{
			string code;
			do
			{
				code = rand.Next(0x1000, 0x10000).ToString("X4");
			}
			while (!used.Add(code));
			return code;
		}
	}
}
