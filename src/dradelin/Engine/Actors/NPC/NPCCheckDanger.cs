/*
 * At Start, finds the object tagged GameController and keeps its JailManager in m_jailMgr. When
 * either is missing, it logs a message and leaves the field null.
 */
using UnityEngine;
using dradelin.Game;

namespace dradelin.Engine.Actors.NPC
{
	[AddComponentMenu("xlDev/Actors/NPC/NPCCheckDanger")]
	public class NPCCheckDanger : MonoBehaviour
	{
		protected JailManager m_jailMgr;
		protected PC.PCController pc_ctrl;

		protected virtual void Start()
		{
			GameObject game_go = GameObject.FindGameObjectWithTag ("GameController");
			if( game_go && game_go.GetComponent<JailManager>() )
			{
				m_jailMgr = game_go.GetComponent<JailManager>();
			}
			else
			{
				Debug.Log ("NO JAIL MANAGER");
			}
		}
	}
}
