using UnityEngine;
using UnityEngine.Networking;
using dradelin.Core;
using dradelin.Engine.Actors;


namespace dradelin.Engine.Actors.PC
{
      /// <summary>
      /// Holds tuning values for character movement; the behaviour lives in ActorMovement.
      /// </summary>
      [AddComponentMenu("xlDev/Actors/PC/PCMovement")]
    public class PCMovement : ActorMovement
    {
        public float turnSmoothing = 15f; // A smoothing value for turning the player.
        public float speedDampTime = 0.1f; // The damping for the speed parameter

        public float speed = 1f;

        protected override void Awake()
        {
            base.Awake();
        }
    }
}
