// Stands in for the Unity engine: Animator. It stores its parameters; no animation runs, so any state the game asks
// about counts as reached and finished at once.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The state hash read from a state info. No state machine runs, so it equals every state hash it is compared
    /// with (the state asked about is reached); read as a plain int it is the last state played, or 0.
    /// </summary>
    public readonly struct AnimatorStateHash
    {
        readonly int played;
        internal AnimatorStateHash(int played) { this.played = played; }
        public static implicit operator int(AnimatorStateHash h) { return h.played; }
        public static bool operator ==(AnimatorStateHash h, int other) { return true; }
        public static bool operator !=(AnimatorStateHash h, int other) { return false; }
        public static bool operator ==(int other, AnimatorStateHash h) { return true; }
        public static bool operator !=(int other, AnimatorStateHash h) { return false; }
        public override bool Equals(object o) { return o is int || o is AnimatorStateHash; }
        public override int GetHashCode() { return played; }
    }

    public struct AnimatorStateInfo
    {
        internal int played;
        public AnimatorStateHash shortNameHash { get { return new AnimatorStateHash(played); } }
        public float normalizedTime { get { return 1f; } }
        public bool IsName(string name) { return true; }
    }

    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        [NonSerialized] readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        [NonSerialized] readonly Dictionary<int, int> playedStates = new Dictionary<int, int>();
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;

        /// <summary>A stable hash of a name (CRC-32, like Unity).</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        T Get<T>(int id) { return parameters.TryGetValue(id, out object v) && v is T t ? t : default(T); }

        public void SetBool(string name, bool value) { parameters[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { parameters[id] = value; }
        public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
        public bool GetBool(int id) { return Get<bool>(id); }
        public void SetInteger(string name, int value) { parameters[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { parameters[id] = value; }
        public int GetInteger(string name) { return Get<int>(StringToHash(name)); }
        public int GetInteger(int id) { return Get<int>(id); }
        public void SetFloat(string name, float value) { parameters[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { parameters[id] = value; }
        public float GetFloat(string name) { return Get<float>(StringToHash(name)); }
        public float GetFloat(int id) { return Get<float>(id); }
        /// <summary>A trigger stays set until reset (no state machine consumes it).</summary>
        public void SetTrigger(string name) { parameters[StringToHash(name)] = true; }
        public void SetTrigger(int id) { parameters[id] = true; }
        public void ResetTrigger(string name) { parameters[StringToHash(name)] = false; }
        public void ResetTrigger(int id) { parameters[id] = false; }

        public void SetLayerWeight(int layer, float weight) { layerWeights[layer] = weight; }
        public float GetLayerWeight(int layer) { return layerWeights.TryGetValue(layer, out float w) ? w : layer == 0 ? 1f : 0f; }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { playedStates[Math.Max(layer, 0)] = stateNameHash; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { played = playedStates.TryGetValue(layerIndex, out int s) ? s : 0 };
        }
    }
}
