/*
 * Component with empty Start and Update, holding no state or behavior.
 */
using UnityEngine;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/HUD/LobbyGenericMissionPool")]
    public class LobbyGenericMissionPool : MonoBehaviour
    {
        public void Start()
		{

		}
	
	
		void Update()
		{

		}
    }

}
