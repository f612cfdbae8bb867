// Stand-in for the Unity engine (UnityEngine core): Animator, Animation and AnimatorStateInfo. The animator keeps
// the parameters, layer weights and IK goals set on it; no controller or clips exist, so nothing animates.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AvatarIKGoal
    {
        LeftFoot = 0,
        RightFoot = 1,
        LeftHand = 2,
        RightHand = 3
    }

    public struct AnimatorStateInfo
    {
        // No clip plays here, so a state lasts no time.
        public float length { get { return 0f; } }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
        readonly Dictionary<int, float> m_DampVelocities = new Dictionary<int, float>();
        readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
        readonly Dictionary<AvatarIKGoal, Vector3> m_IKPositions = new Dictionary<AvatarIKGoal, Vector3>();
        readonly Dictionary<AvatarIKGoal, float> m_IKWeights = new Dictionary<AvatarIKGoal, float>();

        public float speed { get; set; } = 1f;

        // CRC-32 of the name, the same number for the same name on every run.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }

        T Get<T>(int id)
        {
            object v;
            return m_Params.TryGetValue(id, out v) && v is T ? (T)v : default(T);
        }

        public void SetBool(string name, bool value) { m_Params[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { m_Params[id] = value; }
        public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
        public bool GetBool(int id) { return Get<bool>(id); }

        // Moves the parameter toward value with a critically damped spring that takes about dampTime to settle.
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            float current = Get<float>(id);
            float velocity;
            m_DampVelocities.TryGetValue(id, out velocity);
            if (dampTime <= 0f)
            {
                current = value;
                velocity = 0f;
            }
            else
            {
                float omega = 2f / dampTime;
                float x = omega * deltaTime;
                float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
                float change = current - value;
                float temp = (velocity + omega * change) * deltaTime;
                velocity = (velocity - omega * temp) * exp;
                current = value + (change + temp) * exp;
            }
            m_DampVelocities[id] = velocity;
            m_Params[id] = current;
        }
        public float GetFloat(int id) { return Get<float>(id); }

        public void SetInteger(string name, int value) { m_Params[StringToHash(name)] = value; }

        // A trigger stays set until reset; no state machine runs here to consume it.
        public void SetTrigger(string name) { m_Params[StringToHash(name)] = true; }
        public void ResetTrigger(string name) { m_Params[StringToHash(name)] = false; }

        public void SetLayerWeight(int layerIndex, float weight) { m_LayerWeights[layerIndex] = weight; }

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { m_IKPositions[goal] = goalPosition; }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { m_IKWeights[goal] = value; }

        // No controller holds states here, so there is no state to go to.
        public void Play(string stateName, int layer, float normalizedTime) { }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }

        // Back to the default state: parameters and IK goals are dropped.
        public void Rebind()
        {
            m_Params.Clear();
            m_DampVelocities.Clear();
            m_IKPositions.Clear();
            m_IKWeights.Clear();
        }
    }

    // Legacy animation component; no clips exist here, so Play finds none to start.
    public sealed class Animation : Behaviour
    {
        public bool Play() { return false; }
    }
}
