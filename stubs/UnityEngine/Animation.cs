// Stand-in for Unity's Animator and legacy Animation: no clips run; the Animator keeps its parameters and a current
// state that Play sets (the missing controller's transitions are the host's to script through Play and the parameters).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [SerializeField] string m_State = "";
        readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

        public void SetBool(string name, bool value) => _parameters[name] = value;
        public bool GetBool(string name) => _parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetFloat(string name, float value) => _parameters[name] = value;
        public float GetFloat(string name) => _parameters.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetInteger(string name, int value) => _parameters[name] = value;
        /// <summary>A trigger stays set (GetBool answers true) until ResetTrigger consumes it.</summary>
        public void SetTrigger(string name) => _parameters[name] = true;
        public void ResetTrigger(string name) => _parameters[name] = false;

        public void Play(string stateName) => m_State = stateName;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(m_State);
    }

    public struct AnimatorStateInfo
    {
        readonly string _state;
        internal AnimatorStateInfo(string state) { _state = state; }
        public bool IsName(string name) => name == _state || name == "Base Layer." + _state;
    }

    /// <summary>Legacy animation: records whether it plays.</summary>
    public class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }
        public int playCount { get; private set; }
        public bool Play() { isPlaying = true; playCount++; return true; }
        public void Stop() => isPlaying = false;
    }
}
