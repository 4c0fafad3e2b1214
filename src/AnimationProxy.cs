/*
 * Wraps a legacy Animation component so that named clips can play forward or backward, from a
 * remembered time or a given one, and fires per-clip callbacks by SendMessage as playback passes
 * set times. Awake indexes the clips set in the inspector by clip name. Each playClip overload
 * ends in the five-argument one, which resets the clip's callbacks, sets its time and signed
 * speed, starts it and makes it current. Update then reads the current clip's time each frame,
 * saves it for later resumes, and fires callbacks whose mode matches the play direction. When a
 * callback fires, the clip's follow-up clips are queued.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimationProxy : CustomBehaviour
{
    /// <summary>
    /// ONCE callbacks are removed from the clip's list after firing. REGULAR ones fire once per
    /// playClip call, and CYCLE ones fire once per loop of the clip.
    /// </summary>
    public enum AnimationCallbackType{
        ONCE,
        REGULAR,
        CYCLE
    };
    [System.Serializable]
    public class AnimationCallback
    {
        public AnimationCallbackType callbackType;
        public AnimPlayMode callbackMode;
        public float eventTime;
        public GameObject targetObject;
        public string methodToInvoke;
        private bool _isComplete;
        /// <summary>
        /// Starts true so that an event at time 0 or at the clip end can fire on the first frame
        /// the clip is found stopped. Update then copies isPlaying into it on each frame it checks
        /// the event.
        /// </summary>
        [HideInInspector] public bool playingOnPrevFrame = true;

        public bool IsComplete { get { return _isComplete; } }

        public void Complete()
        {
            _isComplete = true;
        }

        public void Reset()
        {
            _isComplete = false;
        }
    }
    [System.Serializable]
    public class AnimClip
    {
        public AnimationClip clip;
        public List<AnimationCallback> animEvents = new List<AnimationCallback>();
        public AnimationClip[] clipsQueue;
    }
    public AnimClip[] clips;
    /// <summary>
    /// Both maps are keyed by clip name. _clipTime holds the last time seen while playing, and the
    /// overloads without a start time resume from it.
    /// </summary>
    private Dictionary<string, AnimClip> _clips = new Dictionary<string, AnimClip>();
    private Dictionary<string, float> _clipTime = new Dictionary<string, float>();
    public Animation _animModel;
    AnimClip _currentClip;
    private AnimPlayMode _currentMode;
    private bool _ignoreCurrentEvents;
    /// <summary>
    /// Wrapped time from the previous frame, used to detect a loop wrap.
    /// </summary>
    private float oldTime = 0;
    // Use this for initialization
    void Awake()
    {
        _animModel = gameObject.GetComponent<Animation>();
        if (_animModel == null)
        {
            Debug.LogError("There is no animation component!");
        }
        for (int i = 0; i < clips.Length; i++)
        {
            // Add throws on a second entry with the same clip name, so clip names in clips must be
            // distinct.
            _clips.Add(clips[i].clip.name, clips[i]);
            _clipTime.Add(clips[i].clip.name, 0.0f);
        }
    }

 
    // Update is called once per frame
    void Update()
    {
        if (_currentClip == null)
        {
            oldTime = 0;
            return;
        }
 
        // Time is wrapped into one clip length: for a 2 s clip at time 5.3, t is 1.3.
        float t = _animModel[_currentClip.clip.name].time % _animModel[_currentClip.clip.name].length;
        // A drop in wrapped time, such as 1.9 last frame and 0.1 now, means the clip looped, so
        // CYCLE callbacks are re-armed.
        if (oldTime > t)
        {
            for (int i = 0; i < _currentClip.animEvents.Count; i++)
            {
                if (_currentClip.animEvents[i].callbackType == AnimationCallbackType.CYCLE)
                {
                    _currentClip.animEvents[i].Reset();
                }
            }
        }
        if (_animModel.isPlaying && _currentClip != null)
            _clipTime[_currentClip.clip.name] = _animModel[_currentClip.clip.name].time;

        if (_currentClip != null && _currentClip.animEvents.Count > 0)
        {
            int i = 0;
            // The index advances only in branches that leave the event in place. After a ONCE
            // event is removed, the next event has shifted into slot i. After Complete, the same
            // event is seen again and skipped because it is complete.
            while (i < _currentClip.animEvents.Count)
            {
                var e = _currentClip.animEvents[i];
                // An uncompleted CYCLE callback is compared against wrapped time and fires in
                // either direction. Once completed, it falls through to the checks below, which
                // skip it.
                if (e.callbackType == AnimationCallbackType.CYCLE && !_currentClip.animEvents[i].IsComplete)
                {
                    if (t >= e.eventTime)
                    {
                        e.targetObject.SendMessage(e.methodToInvoke, SendMessageOptions.DontRequireReceiver);
                        _currentClip.animEvents[i].Complete();
                    }
                    e.playingOnPrevFrame = _animModel.isPlaying;
                    ++i;
                    continue;
                }
                bool playThis = false;
                // Raw time may never cross an event at 0 or at the clip end, so such events also
                // fire on the frame the clip stops after having played.
                if (e.eventTime == _animModel[_currentClip.clip.name].length || e.eventTime == 0)
                {
                    if (!_animModel.isPlaying && e.playingOnPrevFrame)
                    {  
                        playThis = true;
                    }
                }

                // Forward events fire once time reaches eventTime, and reverse ones once it falls
                // to it. Raw, unwrapped time is used here.
                if ((e.callbackMode == AnimPlayMode.FORWARD && _animModel[_currentClip.clip.name].time >= e.eventTime) ||
                    (e.callbackMode == AnimPlayMode.REVERSE && _animModel[_currentClip.clip.name].time <= e.eventTime))
                {
                    playThis = true;
                }
                if (playThis && !e.IsComplete)
                {
                    // Only callbacks whose mode matches the current play direction act; the rest
                    // keep waiting.
                    if (e.callbackMode == _currentMode)
                    {
                        // Follow-up clips are queued even when events are ignored.
                        for (int c = 0; c < _clips[_currentClip.clip.name].clipsQueue.Length; c++)
                        {
                            _animModel.PlayQueued(_clips[_currentClip.clip.name].clipsQueue[c].name);
                        }
                        // With ignoreEvents set, the callback is still marked complete, but no
                        // message is sent and a ONCE callback stays in the list.
                        if (!_ignoreCurrentEvents)
                        {
                            e.targetObject.SendMessage(e.methodToInvoke, SendMessageOptions.DontRequireReceiver);
                            if (e.callbackType == AnimationCallbackType.ONCE)
                            {
                                _currentClip.animEvents.Remove(e);
                            }
                            else
                            {
                                e.playingOnPrevFrame = _animModel.isPlaying;
                                e.Complete();
                            }
                        }
                        else
                        {
                            e.playingOnPrevFrame = _animModel.isPlaying;
                            e.Complete();
                        }
                    }
                    else
                    {
                        e.playingOnPrevFrame = _animModel.isPlaying;
                        ++i;
                    }
                }
                else
                {
                    e.playingOnPrevFrame = _animModel.isPlaying;
                    ++i;
                }
                
            }
        }
        oldTime = t;
    }

    public bool isPlaying
    {
        get { return _animModel.isPlaying; }
    }

    public bool isPlayingNow(string name) {
        return _animModel.IsPlaying(name);
    }

    public float getClipTime (string name) {
        // An unknown name gives 0 instead of indexing the Animation component.
        if (!_clips.ContainsKey(name)) {
            return 0f;
        }
	    return (float)_animModel[name].time;
    }

    public float getClipLength (string name) {
        if (!_clips.ContainsKey(name)) {
            return 0f;
        }
	    return (float) _animModel[name].length;
    }

    /// <summary>
    /// These overloads read _clipTime[name] before any check, so name must belong to a clip listed
    /// in clips or the lookup throws.
    /// </summary>
    public void playClip(string name,  bool ignoreEvents = false)
    {
        playClip(name, 1, AnimPlayMode.FORWARD , _clipTime[name], ignoreEvents);
    }

    public void playClip(string name, AnimPlayMode mode, bool ignoreEvents = false)
    {
        playClip(name, 1, mode, _clipTime[name], ignoreEvents);
    }

    public void playClip(string name, float speed, AnimPlayMode mode, bool ignoreEvents = false)
    {
        playClip(name, speed, mode, _clipTime[name], ignoreEvents);
    }

    public void playClip(string name, AnimPlayMode mode, float startTime, bool ignoreEvents = false)
    {
        playClip(name, 1, mode, startTime, ignoreEvents);
    }

    public void playClip(string name, float speed, AnimPlayMode mode, float startTime, bool ignoreEvents = false)
    {
        if (_clips.ContainsKey(name))
        {
            for(int i = 0; i < _clips[name].animEvents.Count; i++)
            {
                var e = _clips[name].animEvents[i];
                e.Reset();
                if (mode == e.callbackMode)
                {
                    // A negative eventTime stands for the clip end when going forward and for 0 in
                    // reverse. It is overwritten in place, so later plays see the resolved value.
                    if (e.eventTime < 0)
                    {
                        if (mode == AnimPlayMode.FORWARD)
                        {
                            e.eventTime = _clips[name].clip.length;
                        }
                        else if (mode == AnimPlayMode.REVERSE)
                        {
                            e.eventTime = 0;
                        }
                    }
                }
            }
            // A negative startTime starts from the clip end, which suits reverse play.
            _animModel[name].time = startTime < 0 ? _animModel[name].length : startTime;
            if (mode == AnimPlayMode.FORWARD)
            {
                _animModel[name].speed = speed;
            }
            else if (mode == AnimPlayMode.REVERSE)
            {
                // Reverse play uses negative speed, so time counts down.
                _animModel[name].speed = -speed;
            }
            _animModel.Play(name);
            _currentClip = _clips[name];
            _currentMode = mode;
            _ignoreCurrentEvents = ignoreEvents;
        }
    }

    public void stopPlaying()
    {
        _animModel.Stop();
    }
}
