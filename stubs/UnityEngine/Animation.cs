// Stand-in for the Unity engine API (Animator, legacy Animation and their assets), written from the game's calls.
// Nothing is animated: parameters and the state last played are kept and read back. Clips hold no frames
// (their length is 0), so a played clip has already reached its end.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Motion : Object
    {
        internal Motion()
        {
        }
    }

    public sealed class AnimationClip : Motion
    {
        internal AnimationClip()
        {
        }

        public float length { get; }
    }

    public class RuntimeAnimatorController : Object
    {
        internal RuntimeAnimatorController()
        {
        }
    }

    /// <summary>A clip playing on an animator layer.</summary>
    public struct AnimationInfo
    {
    }

    public struct AnimatorStateInfo
    {
        private int _nameHash;

        internal AnimatorStateInfo(int nameHash)
        {
            _nameHash = nameHash;
        }

        /// <summary>Animator.StringToHash of the state's full name ("Base Layer.Idle").</summary>
        public int nameHash { get { return _nameHash; } }
    }

    public sealed class Animator : Behaviour
    {
        private float _speed = 1f;
        private RuntimeAnimatorController _runtimeAnimatorController;
        private Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        private Dictionary<string, float> _floats = new Dictionary<string, float>();
        private Dictionary<int, int> _stateByLayer = new Dictionary<int, int>();

        public float speed { get { return _speed; } set { _speed = value; } }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return _runtimeAnimatorController; }
            set { _runtimeAnimatorController = value; }
        }

        /// <summary>A stable hash of the name (FNV-1a over its characters).</summary>
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name)
                hash = (hash ^ c) * 16777619;
            return (int)hash;
        }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            _stateByLayer[layer] = stateNameHash;
        }

        /// <summary>A short name on the base layer stands for "Base Layer." + name.</summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            Play(StringToHash(layer == 0 && !stateName.Contains(".") ? "Base Layer." + stateName : stateName), layer, normalizedTime);
        }

        /// <summary>The state last played on the layer (hash 0 before any).</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            int hash;
            _stateByLayer.TryGetValue(layerIndex, out hash);
            return new AnimatorStateInfo(hash);
        }

        /// <summary>No transitions run, so there is no next state.</summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(0);
        }

        public bool IsInTransition(int layerIndex)
        {
            return false;
        }

        /// <summary>One clip for a layer on which a state was played, none before.</summary>
        public AnimationInfo[] GetCurrentAnimationClipState(int layerIndex)
        {
            return new AnimationInfo[_stateByLayer.ContainsKey(layerIndex) ? 1 : 0];
        }

        public bool GetBool(string name)
        {
            bool value;
            return _bools.TryGetValue(name, out value) && value;
        }

        public void SetBool(string name, bool value)
        {
            _bools[name] = value;
        }

        public float GetFloat(string name)
        {
            float value;
            return _floats.TryGetValue(name, out value) ? value : 0f;
        }

        public void SetFloat(string name, float value)
        {
            _floats[name] = value;
        }

        /// <summary>A trigger is a bool parameter that stays set until reset.</summary>
        public void SetTrigger(string name)
        {
            _bools[name] = true;
        }

        public void ResetTrigger(string name)
        {
            _bools[name] = false;
        }
    }

    public class TrackedReference
    {
        internal TrackedReference()
        {
        }
    }

    public sealed class AnimationState : TrackedReference
    {
        private float _time;
        private float _speed = 1f;
        internal bool playing;

        public float time { get { return _time; } set { _time = value; } }

        public float speed { get { return _speed; } set { _speed = value; } }

        public float length { get; }

        /// <summary>Played and not yet at the end it runs towards.</summary>
        internal bool isPlaying { get { return playing && (_speed >= 0f ? _time < length : _time > 0f); } }
    }

    /// <summary>Legacy animation: a state per clip name, made when first asked for.</summary>
    public sealed class Animation : Behaviour, IEnumerable
    {
        private Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();

        public AnimationState this[string name]
        {
            get
            {
                AnimationState state;
                if (!_states.TryGetValue(name, out state))
                    _states[name] = state = new AnimationState();
                return state;
            }
        }

        public bool isPlaying
        {
            get
            {
                foreach (var state in _states.Values)
                    if (state.isPlaying)
                        return true;
                return false;
            }
        }

        public bool IsPlaying(string name)
        {
            AnimationState state;
            return _states.TryGetValue(name, out state) && state.isPlaying;
        }

        /// <summary>Plays the clip and stops the others.</summary>
        public bool Play(string animation)
        {
            foreach (var state in _states.Values)
                state.playing = false;
            this[animation].playing = true;
            return true;
        }

        /// <summary>Plays after the current clip, which (holding no frames) has already ended.</summary>
        public AnimationState PlayQueued(string animation)
        {
            Play(animation);
            return this[animation];
        }

        /// <summary>Stops every clip and rewinds it.</summary>
        public void Stop()
        {
            foreach (var state in _states.Values)
            {
                state.playing = false;
                state.time = 0f;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _states.Values.GetEnumerator();
        }
    }
}
