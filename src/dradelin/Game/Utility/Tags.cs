/*
 * Holds the tag and object-name strings as compile-time constants so every caller shares one
 * spelling; for instance, SpawnPoint finds the floor zone through floor with
 * FindGameObjectWithTag. Each value has to match a tag or name defined in the Unity project for
 * such lookups to find anything.
 */
using UnityEngine;



namespace dradelin.Game.Utility
{
    [AddComponentMenu("evlaVex/Utility/Tags")]
    public class Tags : MonoBehaviour
    {
        /// <summary>
        /// The @ prefix lets the C# keyword default serve as the constant's name.
        /// </summary>
        public const string @default = "default";
        public const string mainCamera = "MainCamera";
        public const string player = "Player";
        public const string gameController = "GameController";
        public const string alarm = "Alarm";
        public const string alarmNetGrid = "AlarmNetGrid";
        public const string enemy = "Enemy";
        public const string mainLight = "MainLight";
        public const string fader = "Fader";
        public const string wayPoint = "WayPoint";
        public const string siren = "Siren";
        public const string teammate = "Teammate";
        public const string network = "NetworkManager";
        public const string guiCamera = "GUICamera";
        public const string networkable = "Networkable";
        public const string dynamicContent = "DynamicContent";
        public const string floor = "Floor";
        public const string minigame = "Minigame";
        public const string externalFiles = "ExternalFilesManager";
    }
}
