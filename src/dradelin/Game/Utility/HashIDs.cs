/*
 * Caches Animator hash IDs in Awake so other code can pass ints to Animator calls instead of
 * hashing strings each time. Every field is 0 until Awake has run.
 */
using UnityEngine;

namespace dradelin.Game.Utility
{
    [AddComponentMenu("evlaVex/Utility/HashIDs")]
    public class HashIDs : MonoBehaviour
    {
        public int useState;
        public int locomotionState;
        public int aimingState;
        public int sheatheState;
        public int dyingState;


        public int deadBool;
        public int speedFloat;
        public int usingBool;
        public int sneakingBool;
        public int handsUpBool;
        public int textedBool;
        public int alertedBool;
        public int playerInSightBool;
        public int aimWeightFloat;
        public int angularSpeedFloat;
        public int openBool;
        public int lockBool;

        void Awake()
        {
            // State fields hash full paths, the layer name plus the state name. They match
            // AnimatorStateInfo.fullPathHash, not short names.
            useState = Animator.StringToHash("TopBody_Action.Use");
            locomotionState = Animator.StringToHash("Base_Layer.Locomotion1D");
            aimingState = Animator.StringToHash("Base_Layer.Aim");
            sheatheState = Animator.StringToHash("Base_Layer.Sheathe");
            dyingState = Animator.StringToHash("Base_Layer.Dying");

            // Parameter fields hash only the parameter name. Note that usingBool holds the hash of
            // HackDevice, and each name must match the Animator parameter exactly.
            deadBool = Animator.StringToHash("Dead");
            speedFloat = Animator.StringToHash("Speed");
            usingBool = Animator.StringToHash("HackDevice");
            sneakingBool = Animator.StringToHash("Sneaking");
            handsUpBool = Animator.StringToHash("HandsUp");
            alertedBool = Animator.StringToHash("Alerted");
            textedBool = Animator.StringToHash("Texted");
            playerInSightBool = Animator.StringToHash("PlayerInSight");
            aimWeightFloat = Animator.StringToHash("AimWeight");
            angularSpeedFloat = Animator.StringToHash("AngularSpeed");
            openBool = Animator.StringToHash("Open");
            lockBool = Animator.StringToHash("Lock");
        }
    }
}
