/*
 * Drives the level's layered Animator by hand. Setup zeroes its speed, and every layer is then
 * placed with Play at a normalized time. SearchAnimation picks the AnimationItem that fits a tap
 * or swipe on an item. SetAnimation makes it current and records the single-layer animations that
 * share its layers. UpdateProgress then scrubs all of them and raises SideEvent when progress
 * reaches either end. UpdateChangedItemState pushes the result into segments and the
 * HeightController, and Reset clears the current animation, raising ChangeStateEvent if its
 * progress moved. Update and LateUpdate turn flags set during scrubbing into folding-sound speed
 * and a smooth height rise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Level.Objects;
using Assets.Scripts.Managers;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Scripts.Level.Controllers
{
    public class AnimController : Singleton<AnimController>, IChangeState
    {
        /// <summary>
        /// Raised only by Reset, always with Event.AcChangeState and null arguments.
        /// </summary>
        public event Action<Event, Dictionary<string, object>> ChangeStateEvent;
        /// <summary>
        /// Raised with the current animation's used items and false, once each time progress
        /// arrives at 0 or 1.
        /// </summary>
        public event Action<List<InteractiveItem>, bool> SideEvent;
        /// <summary>
        /// Serialized list; the indexes held in _playAnimationIndexes and returned by
        /// GetAnimationIndex point into it.
        /// </summary>
        public List<AnimationItem> animations;

        public List<InteractiveItem> InteractiveItems { get; private set; }
        public AnimationItem CurrentAnimation { get; private set; }

        /// <summary>
        /// Stays -1 until SetAnimation runs, which keeps Reset from raising its event before any
        /// animation was chosen.
        /// </summary>
        private float _startProgress = -1f;
        /// <summary>
        /// Positions in animations of the single-layer animations that follow the current one;
        /// rebuilt by SetAnimation.
        /// </summary>
        private List<int> _playAnimationIndexes;
        private Animator _animatorLevel;
        private HeightController _heightController;
        /// <summary>
        /// Side the current animation started from: 0 for its begin, 1 for its end, -1 before any
        /// SetAnimation.
        /// </summary>
        private int _beginState;
        /// <summary>
        /// Set by UpdateProgress when smoothUp is passed and consumed once in LateUpdate.
        /// </summary>
        private bool _smoothRise;
        /// <summary>
        /// Latch so SideEvent fires once per arrival at an end; cleared when progress returns
        /// inside 0.01–0.99 or on Reset.
        /// </summary>
        private bool _wpBlock;
        private bool _inMove;
        /// <summary>
        /// Set by UpdateProgress and cleared by Update, which keeps the folding sound at 0.8 for
        /// that frame.
        /// </summary>
        private bool _change;

        public AnimationItem GetAnimation(int index)
        {
            // ElementAtOrDefault gives null for an out-of-range or negative index, so the caller
            // gets null and a logged error instead of an exception.
            var anim = animations.ElementAtOrDefault(index);
            if (anim == null)
            {
                Debug.LogError(string.Format("Animation at index={0} is not exist", index));
                return null;
            }

            return anim;
        }

        private void OnChangeState(Event id, Dictionary<string, object> args = null)
        {
            if (ChangeStateEvent != null) ChangeStateEvent(id, args);
        }

        public float GetAnimationProgress()
        {
            return CurrentAnimation != null ? CurrentAnimation.Progress : -1f;
        }

        public float GetCurrentProgress()
        {
            // Progress measured from the starting side: started at the end with Progress 0.3 gives
            // 0.7. With no current animation the result is -1 or 2, depending on _beginState.
            return _beginState == 0 ? GetAnimationProgress() : 1f - GetAnimationProgress();
        }

        public void UpdateProgress(float progress, bool smoothUp)
        {
            if (CurrentAnimation == null) return;

            _change= true;
            // Each layer is positioned at progress, or at 1 - progress when flagged negative. At a
            // speed of 0 the normalized time sets the frame directly, so progress 0.3 on a
            // negative layer plays "clip" at 0.7, while a layer within 0.01 of 0 shows "default".
            for (var j = 0; j < CurrentAnimation.CountProgress(); j++)
            {
                var layerPlayer = CurrentAnimation.Layers[j];
                var newProgress = layerPlayer._negative ? 1 - progress : progress;
                string animName = AnimationAtBegin(newProgress) ? "default" : "clip";
                _animatorLevel.Play(animName, layerPlayer._indexLayer, newProgress);
                if (smoothUp) _smoothRise = true;
            }

            CurrentAnimation.Progress = progress;
            // Followers copy progress, mirrored when the current animation's layer matching their
            // first layer is negative. SetAnimation keeps only followers whose layer is among the
            // current layers, so Find has a match here.
            foreach (var i in _playAnimationIndexes)
            {
                if (CurrentAnimation.Layers.Find((layer) => animations[i].GetIndexLayer(0) == layer._indexLayer)._negative)
                    animations[i].Progress = 1f - progress;
                else
                    animations[i].Progress = progress;
            }

            // Arriving within 0.01 of either end fires SideEvent once, until the in-process band
            // re-arms the latch below.
            if (AnimationAtBegin(progress) || AnimationAtEnd(progress))
            {
                if (_wpBlock == false)
                {
                    _wpBlock = true;
                    if (SideEvent != null)
                    {
                        var items = GetUsedItems();
                        SideEvent(items, false);
                    }
                }
            }

            if (AnimationInProcess(progress))
            {
                _wpBlock = false;
            }
        }

        public void UpdateChangedItemState()
        {
            if (CurrentAnimation == null) return;

            // A segment among a follower's changed items is marked closed by that follower only
            // while it sits at its end; Cast requires every changed item to be a Segment.
            foreach (var index in _playAnimationIndexes)
            {
                var progress = animations[index].Progress;
                var segmentsChanged = animations[index].ChangedItems();
                foreach (var segment in segmentsChanged.Cast<Segment>())
                {
                    if (AnimationAtEnd(progress))
                        segment.AddClosedAnimation(animations[index]);
                    else
                        segment.RemoveClosedAnimation(animations[index]);
                }
            }
            
            // Back at the side it started from, heights are refreshed wholesale; anywhere else,
            // levels are recalculated for the current animation.
            if (AnimationAtState(GetAnimationProgress(), _beginState))
            {
                _heightController.UpdateHeights();
            }
            else
            {
                _heightController.RecalcLevels(CurrentAnimation);
            }
        }

        public static bool IsAnimationReady(AnimationItem anim)
        {
            var neededItems = anim.NamedNeedStateItems;
            // Ready only when every needed item is in its desired state, or out of it for an item
            // flagged negative; a null list counts as ready.
            return neededItems == null || neededItems.All(neededItem => (neededItem.desiredState == neededItem.item.CurrentState) != neededItem.negative);
        }

        public List<InteractiveItem> GetUsedItems()
        {
            // An empty list instead of null, so callers can iterate without checking.
            return CurrentAnimation == null ? new List<InteractiveItem>() : CurrentAnimation.GetUsedItems();
        }

        public void Setup(Animator animator)
        {
            // Loads the controller for the configured world and level. This must run before
            // SetAnimation or UpdateProgress, which use _animatorLevel.
            int worldNo = LocalConfig.WorldNo;
            int levelNo = LocalConfig.LevelNo;
            RuntimeAnimatorController animatorController = ResourceManager.LoadAnimatorController(worldNo, levelNo);
            _animatorLevel = animator;
            _animatorLevel.runtimeAnimatorController = animatorController;
            _animatorLevel.speed = 0;
        }

        public void Reset()
        {
            // Exact float comparison: the event fires only if an animation was set and its
            // progress differs at all from where it began.
            if (_startProgress != -1f && CurrentAnimation != null && GetAnimationProgress() != _startProgress)
                OnChangeState(Event.AcChangeState);
            CurrentAnimation = null;
            _wpBlock = false;
        }

        static private List<InteractiveItem> LoadItems(IEnumerable<AnimationItem> animations)
        {
            // Binds each named entry of every list of every animation to the scene InteractiveItem
            // whose name matches. The first match wins, an unmatched name leaves item null, and
            // each list must be non-null for the foreach.
            var items = FindObjectsOfType<InteractiveItem>().ToList();

            Action<IEnumerable<NamedInteractiveItem>> action = delegate(IEnumerable<NamedInteractiveItem> namedItems)
            {
                foreach (var namedItem in namedItems)
                {
                    namedItem.item = items.Find((item) => item.name == namedItem.nameItem);
                }
            };

            foreach (var anim in animations)
            {
                action(anim.NamedBaseItems);
                action(anim.NamedSecondBaseItems);
                action(anim.NamedNeedStateItems.Cast<NamedInteractiveItem>());
                action(anim.NamedChangedItems);
                action(anim.NamedInvolvedItems);
                action(anim.NamedBookmarkItems);
                action(anim.NamedSubNeedState);
            }

            return items;
        }

        public AnimationItem SearchAnimation(InteractiveItem item, bool byTap, MoveDirection direction, MoveOrientation orientation)
        {
            // A tap keeps animations with a known direction and orientation; a swipe keeps those
            // matching its direction. Both then require the item among base items and
            // IsAnimationReady.
            IEnumerable<AnimationItem> filtAnimations = animations;
            if (byTap)
            {
                filtAnimations = filtAnimations.Where(anim => anim.Direction != MoveDirection.UNKNOW && anim.Orientation != MoveOrientation.UNKNOW);
            }
            else
            {
                filtAnimations = filtAnimations.Where(anim => anim.Direction == direction);
            }

            filtAnimations = filtAnimations.Where(anim => anim.IsBaseItemsContain(item));
            filtAnimations = filtAnimations.Where(IsAnimationReady);

            var filtAnimationsList = filtAnimations.ToList();
            
            // Null when nothing matches, the single candidate when one does.
            if (filtAnimationsList.Count < 2)
                return filtAnimationsList.FirstOrDefault();

            if (byTap)
            {
                // For a tap, the animation with the fewest base items wins; OrderBy is stable, so
                // ties keep list order.
                return filtAnimationsList.OrderBy(anim => anim.BaseItems().Count()).FirstOrDefault();
            }

            // An animation whose orientation matches the swipe survives only at its begin, and one
            // with a different orientation only at its end.
            filtAnimations = filtAnimationsList.Where(anim => (anim.IsAtBegin() || anim.Orientation != orientation) && (anim.IsAtEnd() || anim.Orientation == orientation));
            filtAnimationsList = filtAnimations.ToList();

            if (filtAnimationsList.Count < 2)
                return filtAnimationsList.FirstOrDefault();

            // Still ambiguous: the first with exactly one base item that is at its begin, or null.
            return filtAnimationsList.FirstOrDefault(anim => anim.BaseItems().Count == 1 && anim.IsAtBegin());

        }

        public void SetAnimation(AnimationItem newAnimation)
        {
            CurrentAnimation = newAnimation;
            _startProgress = newAnimation.Progress;
            // Progress beyond 0.5 counts as starting from the end, so 0.7 gives 1 and 0.5 gives 0.
            _beginState =  newAnimation.Progress > 0.5f ? 1 : 0;

            // For several layers, any clip reported on the first Animator layer makes it start at
            // the end, and none at the begin. Progress is snapped to 1 or 0, overriding the 0.5
            // rule.
            if (newAnimation.CountProgress() > 1)
            {
                var indexLayer = newAnimation.GetIndexLayer(0);
                var clipInfo = _animatorLevel.GetCurrentAnimationClipState(indexLayer);
                if (clipInfo.Length > 0)
                {
                    _beginState =1;
                    newAnimation.Progress = 1;
                }
                else
                {
                    _beginState = 0;
                    newAnimation.Progress = 0;
                }
            }

            int i = 0;
            // The counter i advances once per element during ToList, so each index equals its
            // position in animations. A single-layer current animation with a known direction is
            // included among its own followers.
            _playAnimationIndexes = animations.Select(anim => new {anim = anim, indexLayer = anim.GetIndexLayer(0)})
                                              .Select(a => new {a, index = i++})
                                              .Where(a => a.a.anim.CountProgress() == 1
                                                          && a.a.anim.Direction != MoveDirection.UNKNOW 
                                                          && newAnimation.Layers.Any(layer => layer._indexLayer == a.a.indexLayer)) // оставляем анимации подконтрольные той, котрая запускается
                                              .Select(a => a.index).ToList();
        }

        static private bool AnimationAtState(float progress, float state)
        {
            // Tolerance of 0.01 on either side, shared by the begin and end checks.
            return (Math.Abs(progress - state) < 0.01);
        }

        static private bool AnimationAtBegin(float progress)
        {
            return (AnimationAtState(progress, 0.0f));
        }

        static private bool AnimationAtEnd(float progress)
        {
            return (AnimationAtState(progress, 1.0f));
        }

        static private bool AnimationInProcess(float progress)
        {
            // Inclusive band, so 0.01 and 0.99 count as in process and re-arm the SideEvent latch.
            return (progress >= 0.01 && progress <= 0.99);
        }

        void Update()
        {
            // The looped folding sound starts once when an animation becomes current and stops
            // once it is cleared.
            if (CurrentAnimation != null)
            {
                if (!_inMove)
                {
                    _inMove = true;
                    SoundManager.PlaySound(this, "folding", true);
                    SoundManager.ChangeSpeed(this, "folding", 0.8f);
                }
            }
            else if (_inMove)
            {
                _inMove = false;
                SoundManager.StopSound(this, "folding", true);
            }
            // Speed 0.8 only on frames after UpdateProgress ran, and 0 on every other frame.
            if (_change)
            {
                _change = false;
                SoundManager.ChangeSpeed(this, "folding", 0.8f);
            }
            else
            {
                SoundManager.ChangeSpeed(this, "folding", 0.0f);
            }
        }

        void Awake()
        {
            _playAnimationIndexes = new List<int>();
            // Names are resolved here, before Start, so every named item is bound before any
            // search or readiness check.
            InteractiveItems = LoadItems(animations);
            CurrentAnimation = null;
            _beginState = -1;
            _smoothRise = false;
        }

        void Start()
        {
            // Taken in Start, so UpdateChangedItemState and LateUpdate depend on Start having run.
            _heightController = HeightController.instance;
        }

        void LateUpdate()
        {
            // At most one SmoothRise per frame, however many UpdateProgress calls asked for it.
            if (_smoothRise == false) return;

            float aniProgress = GetAnimationProgress();
            _heightController.SmoothRise(aniProgress, _beginState);
            _smoothRise = false;
        }

        public int GetAnimationIndex()
        {
            // Gives -1 when no animation is current.
            return animations.IndexOf(CurrentAnimation);
        }
        
        public int GetAnimationIndex(AnimationItem anim)
        {
            return animations.IndexOf(anim);
        }
    }
    
    [Serializable]
    public class NamedInteractiveItem
    {
        public string nameItem;
        public InteractiveItem item;
    }

    [Serializable]
    public class NeededInteractiveItem : NamedInteractiveItem
    {
        /// <summary>
        /// Compared with item.CurrentState by IsAnimationReady; negative inverts the comparison.
        /// </summary>
        public int desiredState;
        public bool negative;
    }

    [Serializable]
    public class LayerPlayer
    {
        public int _indexLayer;
        /// <summary>
        /// A negative layer plays at 1 - progress and makes its followers mirror progress too.
        /// </summary>
        public bool _negative;
    }

    [Serializable]
    public class AnimationItem
    {
        public MoveDirection direction;
        public MoveOrientation orientation;
        public AnimationType type;
        public bool _reverse;

        public List<LayerPlayer> _layers;
        public List<NamedInteractiveItem> _baseItems;
        public List<NamedInteractiveItem> _secondBaseItems;
        public List<NamedInteractiveItem> _involvedItems;
        public List<NamedInteractiveItem> _bookmarkItems;
        public List<NeededInteractiveItem> _needStateItem;
        public List<NamedInteractiveItem> _subNeedStateItem;
        public List<NamedInteractiveItem> _changedItem;
        /// <summary>
        /// Private and without SerializeField, so Unity does not save it and every item starts at 0
        /// after loading.
        /// </summary>
        private float progress;

        public MoveDirection Direction { get { return direction; } }
        public MoveOrientation Orientation { get { return orientation; } }
        public AnimationType AnimationType { get { return type; } }

        public bool IsReverse { get { return _reverse; } }
        public float Progress { get { return progress; } set { progress = value; } }
        public List<LayerPlayer> Layers { get { return _layers; } }
        public IEnumerable<NamedInteractiveItem> NamedBaseItems { get { return _baseItems; } }
        public IEnumerable<NamedInteractiveItem> NamedSecondBaseItems { get { return _secondBaseItems; } }
        public IEnumerable<NamedInteractiveItem> NamedInvolvedItems { get { return _involvedItems; } }
        public IEnumerable<NamedInteractiveItem> NamedBookmarkItems { get { return _bookmarkItems; } }
        public IList<NeededInteractiveItem> NamedNeedStateItems { get { return _needStateItem; } }
        public IEnumerable<NamedInteractiveItem> NamedChangedItems { get { return _changedItem; } }
        public IEnumerable<NamedInteractiveItem> NamedSubNeedState { get { return _subNeedStateItem; } }

        public List<InteractiveItem> BaseItems()
        {
            return ItemsFromNamedItems(_baseItems);
        }

        public List<InteractiveItem> SecondBaseItems()
        {
            return ItemsFromNamedItems(_secondBaseItems);
        }

        public List<InteractiveItem> SubNeedStateItems()
        {
            return ItemsFromNamedItems(_subNeedStateItem);
        }

        public List<InteractiveItem> ChangedItems()
        {
            return ItemsFromNamedItems(_changedItem);
        }

        public List<InteractiveItem> InvolvedItems()
        {
            return ItemsFromNamedItems(_involvedItems);
        }

        public List<InteractiveItem> BookmarkItems()
        {
            return ItemsFromNamedItems(_bookmarkItems); 
        }

        static private List<InteractiveItem> ItemsFromNamedItems(IEnumerable<NamedInteractiveItem> namedItems)
        {
            // Entries whose name found no scene object contribute null to the result.
            return namedItems.Select(nItem => nItem.item).ToList();
        }

        public List<InteractiveItem> NeedStateItems()
        {
            return ItemsFromNamedItems(_needStateItem.Cast<NamedInteractiveItem>());
        }

        public int CountProgress()
        {
            // More than one layer switches SetAnimation to the Animator-based begin state and
            // excludes the animation from followers.
            return _layers.Count;
        }

        public int GetIndexLayer(int index)
        {
            return _layers[index]._indexLayer;
        }

        public bool IsBaseItemsContain(InteractiveItem item)
        {
            // Compares the references bound by LoadItems, not names.
            return _baseItems.Any(namedItem => namedItem.item == item);
        }

        public List<InteractiveItem> GetUsedItems()
        {
            // Order is second base, base, involved, then bookmark items, and duplicates are kept.
            List<InteractiveItem> items = new List<InteractiveItem>();
            items.AddRange(SecondBaseItems());
            items.AddRange(BaseItems());
            items.AddRange(InvolvedItems());
            items.AddRange(BookmarkItems());

            return items;
        }

        public bool IsAtEnd()
        {
            return (Math.Abs(progress - 1.0) < 0.01);
        }

        public bool IsAtBegin()
        {
            return (Math.Abs(progress) < 0.01);
        }

        public float StartProgress()
        {
            // Reversed animations swap the two ends, so StartProgress is 1 and EndProgress is 0.
            return (IsReverse ? 1.0f : 0.0f);
        }

        public float EndProgress()
        {
            return (IsReverse ? 0.0f : 1.0f);
        }

        public AnimationType TempAnimType()
        {
            // Default when there are no second base items, Move otherwise.
            return (_secondBaseItems.Count == 0 ? AnimationType.Default : AnimationType.Move);
        }
    }
}
