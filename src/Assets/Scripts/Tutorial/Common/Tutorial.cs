/*
 * Base component for one tutorial step: it owns a hand prefab used as a pointing finger, a speech
 * bubble, analytics reporting and a per-frame loop. Start creates the finger, calls the subclass's
 * Init and subscribes to level completion. BeginExecution then runs Repeater once per frame until
 * Complete is set, either by the subclass or by the level finishing. The finger runs as a small
 * state machine: press (select), a move along a line or a path, release (unselect), repeated while
 * SelectMoveFinger is called each frame; HideMoveFinger ends the cycle after the current
 * animation. The Load helpers resolve scene objects by name for subclasses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Eon;
using Tutorial_AnalyticsEvent = Assets.Scripts.Common.Analytics.Events.Gameplay.Tutorial;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Common.Game;

namespace Assets.Scripts.Tutorial.Common
{
    public class Tutorial : CustomBehaviour
    {
        /// <summary>
        /// Finger travel speed in units per second; MoveFinger uses it to time one pass.
        /// </summary>
        private const float Speed = 200;

        /// <summary>
        /// The last finger phase entered; HideMoveFinger reads it to decide how to wind down.
        /// </summary>
        private enum StateFinger
        {
            Move,
            Select,
            Unselect,
            None
        }

        protected TutorialBubble Bubble;
        private StateFinger _stateFinger = StateFinger.None;
        /// <summary>
        /// Once set, the RepeatCor loop exits at its next check.
        /// </summary>
        protected bool Complete;
        /// <summary>
        /// Subclasses use this flag to tell the first Repeater call (show hint, start finger) from
        /// later ones.
        /// </summary>
        protected bool Active;
        protected string Message;

        private GameObject _fingerObject;
        private Animator _fingerAnimator;
        private List<Renderer> _meshComponents;

        /// <summary>
        /// Counts the seconds of the 0.6 s pause that SelectMoveFinger takes after a hide.
        /// </summary>
        private float _timeWaitEnd;
        private List<Vector3> _pathPos;
        private Vector3 _startPos;
        private Vector3 _endPos;

        /// <summary>
        /// _blockSelect is held while a press or release animation plays, so neither restarts
        /// mid-play; _blockTap does the same for the tap animation.
        /// </summary>
        private bool _blockSelect;
        private bool _blockTap;
        /// <summary>
        /// Set when a press or tap has finished. While it is true the finger moves, and reaching
        /// the end of a pass clears it.
        /// </summary>
        private bool _isMoveInTapMove;
        protected Transform PlayerTransform;
        /// <summary>
        /// _aTime is the number of seconds for a full pass and _time the seconds elapsed in the
        /// current pass. _magnitude is the distance summed from segment lengths, used by the list
        /// MoveFinger.
        /// </summary>
        private float _aTime;
        private float _magnitude;
        private float _time;

        /// <summary>
        /// Set by HideMoveFinger. The animation coroutines read it to finish with a release and a
        /// hide instead of another move.
        /// </summary>
        private bool _moveEnd;

        /// <summary>
        /// Sent with both analytics events.
        /// </summary>
        public int Step = 0;
        private bool _analyticStart;
        private bool _analyticComplete;

        public virtual void CheckStartMove(InteractiveItem item)
        {
        }

        public virtual void CheckEndMove(InteractiveItem item)
        {
        }

        protected virtual void Init()
        {
        }

        protected virtual void Repeater()
        {
        }

        protected virtual void Destroy()
        {
        }

        public virtual void LoadWaypoints(List<Waypoint> wpList)
        {
        }

        public virtual void LoadInteractiveItmes(List<InteractiveItem> itemList)
        {
        }

        public virtual void LoadStarWaypoint(int level)
        {
        }

        /// <summary>
        /// Fires at most once per instance, and also registers and starts the "tutorial" time
        /// counter that SendAnalyticComplete reads. World and level are reported zero-based, so
        /// WorldNo 1 and LevelNo 3 go out as 0 and 2.
        /// </summary>
        protected void SendAnalyticStart()
        {
            if(_analyticStart)
            {
                return;
            }
            _analyticStart = true;

            var world = LocalConfig.WorldNo - 1;
            var level = LocalConfig.LevelNo - 1;

            Singleton<TimeCounter>.instance.RegisterConsumer("tutorial");
            Singleton<TimeCounter>.instance.ActivateConsumer("tutorial", true);

            Tutorial_AnalyticsEvent.Started(world, level, Step);
        }

        protected void SendAnalyticComplete()
        {
            // Sends nothing unless the start event went out first, and sends at most once. The
            // elapsed time is truncated toward zero by the int cast.
            if( _analyticComplete || !_analyticStart )
            {
                return;
            }
            _analyticComplete = true;

            var world = LocalConfig.WorldNo - 1;
            var level = LocalConfig.LevelNo - 1;
            var time = (int) Singleton<TimeCounter>.instance.GetTime("tutorial");

            Tutorial_AnalyticsEvent.Completed(world, level, Step, time);
        }

        /// <summary>
        /// Calls Repeater and then waits one frame. Complete is checked before each call, so
        /// setting it inside Repeater ends the loop without another call.
        /// </summary>
        private IEnumerator RepeatCor()
        {
            while (!Complete)
            {
                Repeater();
                yield return null;
            }
        }

        /// <summary>
        /// Returns false when there is no player; otherwise true only if the player's nearest
        /// waypoint is one of pathWp.
        /// </summary>
        protected bool OnPath(List<Waypoint> pathWp)
        {
            if (Singleton<Player>.instance != null)
            {
                var wp = Singleton<Player>.instance.NearWaypoint();
                if (pathWp.Contains(wp)) return true;
            }

            return false;
        }

        /// <summary>
        /// The output keeps the order of inputWpList. Each name maps to the first waypoint with
        /// that name, and a name with no match adds a null entry, so the output length always
        /// equals the input's.
        /// </summary>
        protected void LoadWaypointsInList(List<string> inputWpList, List<Waypoint> wpList,
            out List<Waypoint> listWp)
        {
            listWp = new List<Waypoint>();
            foreach (var wp in inputWpList)
            {
                listWp.Add(wpList.Find(waypoint => waypoint.name == wp));
            }
        }

        /// <summary>
        /// Same lookup for interactive items: order is kept, the first match by name wins, and a
        /// missing name adds a null entry.
        /// </summary>
        protected void LoadInteractiveItemsInList(List<string> inputIiList,
            List<InteractiveItem> itemList, out List<InteractiveItem> listIi)
        {
            listIi = new List<InteractiveItem>();
            foreach (var ii in inputIiList)
            {
                listIi.Add(itemList.Find(item => item.name == ii));
            }
        }

        /// <summary>
        /// Needs Bubble from CreateBubble; unlike HideText, there is no null check here.
        /// </summary>
        protected void ShowText(BubbleType bubbleType, string message, Vector3 position, bool switchable = false)
        {
            Bubble.ShowText(bubbleType, message, position, switchable);
        }

        protected void HideText()
        {
            if (Bubble != null)
            {
                Bubble.HideText();
            }
            else
            {
                Debug.LogWarning("Trying to hide nullRef bubble!");
            }
        }

        /// <summary>
        /// Unlike HideMoveFinger, this hides the finger at once, with no release animation.
        /// </summary>
        protected void HideTut()
        {
            HideText();
            HideFinger();
        }

        /// <summary>
        /// Starts the per-frame Repeater loop. Repeater implementations rely on the finger that
        /// Start creates.
        /// </summary>
        public void BeginExecution()
        {
            StartCoroutine(RepeatCor());
        }

        /// <summary>
        /// Scales the animated child and leaves the root scale set by ChangeFingetScale untouched.
        /// </summary>
        protected void ScaleFinger(Vector3 scale)
        {
            _fingerObject.transform.GetChild(0).localScale = scale;
        }

        protected void HideFinger()
        {
            _fingerObject.SetActive(false);
        }

        /// <summary>
        /// Parks the finger far away and sets _moveEnd so the current phase ends in a hide. From
        /// Move, a release plays at once; a running press or release coroutine sees the flag when
        /// its 0.5 s wait ends. PlayUnselectAnimation then deactivates the finger and clears the
        /// flag. An inactive finger is left alone.
        /// </summary>
        protected void HideMoveFinger()
        {
            if (_fingerObject.activeSelf)
            {
                _fingerObject.transform.position = new Vector3(1000, 1000, 1000);
                if (_stateFinger == StateFinger.Move)
                {
                    _moveEnd = true;
                    StartCoroutine(PlayUnselectAnimation());
                }
                else if (_stateFinger == StateFinger.Select)
                {
                    _moveEnd = true;
                }
                else if (_stateFinger == StateFinger.Unselect)
                {
                    _moveEnd = true;
                }
            }
        }

        protected void ShowFinger(Vector3 pos)
        {
            // Height is fixed at 25, whatever pos.y is.
            _fingerObject.transform.position = new Vector3(pos.x, 25, pos.z);
            _fingerObject.SetActive(true);
        }

        /// <summary>
        /// After the 1.1 s tap animation, TapAndMove switches to moving.
        /// </summary>
        protected void TapFinger(Vector3 pos)
        {
            _fingerObject.transform.position = pos;
            _fingerObject.SetActive(true);
            TapAnimation();
        }

        protected void SelectFinger(Vector3 pos)
        {
            _fingerObject.transform.position = pos;
            _fingerObject.SetActive(true);
            SelectAnimation();
        }

        protected void Unselect()
        {
            UnselectAnimation();
        }

        /// <summary>
        /// Sets up a straight pass from startP to endP and resets the pass clock. The 133.33 rate
        /// here is replaced by length / Speed on the first MoveFinger frame, because _time is still
        /// 0 then.
        /// </summary>
        protected void StartMoveFinger(Vector3 startP, Vector3 endP)
        {
            _startPos = startP;
            _endPos = endP;
            _fingerObject.transform.position = _startPos;
            _aTime = (_endPos - _startPos).magnitude / 133.33333f;
            _time = 0;
            _fingerObject.SetActive(true);
        }

        /// <summary>
        /// Path version: it keeps the list in _pathPos for the list MoveFinger and places the
        /// finger on the first point. A one-point path gives zero length here and makes the list
        /// MoveFinger return at once.
        /// </summary>
        protected void StartMoveFinger(List<Vector3> path)
        {
            _pathPos = path;
            _startPos = path[0];
            _endPos = path[path.Count - 1];
            _fingerObject.transform.position = _startPos;

            float magnitude = 0;
            for (int i = 0; i < path.Count - 1; i++)
            {
                magnitude += (_pathPos[i] - _pathPos[i + 1]).magnitude;
            }

            _aTime = magnitude / 133.33333f;
            _time = 0;
            _fingerObject.SetActive(true);
        }

        /// <summary>
        /// Needs _pathPos from StartMoveFinger(List). Elapsed time becomes distance (time × Speed),
        /// and the segments are walked until that distance falls inside one. For points (0,0,0),
        /// (100,0,0), (100,0,100), 0.75 s gives 150 units: the first segment uses up 100 and the
        /// finger lands halfway along the second, at (100,0,50). Past the last segment the finger
        /// sits on the end point, which starts a new pass on positions.
        /// </summary>
        protected void MoveFinger(List<Vector3> positions)
        {
            if (_pathPos.Count < 2)
            {
                return;
            }

            if (System.Math.Abs(_time) < 0.01)
            {
                _fingerObject.transform.position = _startPos;
                for (int i = 0; i < _pathPos.Count - 1; i++)
                {
                    _magnitude += (_pathPos[i] - _pathPos[i + 1]).magnitude;
                }

                _aTime = _magnitude / Speed;
            }

            _stateFinger = StateFinger.Move;

            var newPos = Vector3.zero;
            var time = _time / _aTime * _magnitude;

            for (int i = 0; i < _pathPos.Count - 1; i++)
            {
                var magnitudeLine = (_pathPos[i] - _pathPos[i + 1]).magnitude;
                if (time > magnitudeLine)
                {
                    time -= magnitudeLine;
                }
                else
                {
                    var lerpFactor = time / magnitudeLine;
                    newPos = Vector3.Lerp(_pathPos[i], _pathPos[i + 1], lerpFactor);
                    break;
                }

                newPos = _pathPos[i + 1];
            }

            _fingerObject.transform.position = newPos;
            _time += Time.deltaTime;

            // Exact equality works because the walk assigns the end point itself once the distance
            // passes the last segment.
            if (_fingerObject.transform.position == _endPos)
            {
                _time = 0;
                _pathPos = positions;
                _startPos = _pathPos[0];
                _endPos = _pathPos[_pathPos.Count - 1];
                _isMoveInTapMove = false;
            }
        }

        /// <summary>
        /// Moves the finger from _startPos to _endPos over length / Speed seconds. Vector3.Lerp
        /// clamps at the end, so the position becomes exactly _endPos and the next pass begins from
        /// newPos.
        /// </summary>
        protected void MoveFinger(Vector3 newPos)
        {
            if (System.Math.Abs(_time) < 0.01)
            {
                _fingerObject.transform.position = _startPos;
                _aTime = (_endPos - _startPos).magnitude / Speed;
            }

            _stateFinger = StateFinger.Move;

            _fingerObject.transform.position = Vector3.Lerp(_startPos, _endPos, _time / _aTime);
            _time += Time.deltaTime;

            if (_fingerObject.transform.position == _endPos)
            {
                _time = 0;
                _startPos = newPos;
                _isMoveInTapMove = false;
            }
        }

        /// <summary>
        /// Called every frame to run the press, drag, release cycle. After a hide it first waits
        /// 0.6 s. Then it moves while _isMoveInTapMove is set, releases once a move has ended with
        /// the press still held, or else presses again at _startPos. The press coroutine sets
        /// _isMoveInTapMove after 0.5 s, and the end of a move clears it, so successive calls step
        /// through the phases.
        /// </summary>
        protected void SelectMoveFinger(Vector3 pos)
        {
            if (_moveEnd && _timeWaitEnd < 0.6f)
            {
                _timeWaitEnd += Time.deltaTime;
                return;
            }

            _moveEnd = false;
            _timeWaitEnd = 0;

            if (!_fingerObject.activeSelf)
            {
                _fingerObject.SetActive(true);
            }

            if (_isMoveInTapMove)
            {
                MoveFinger(pos);
            }
            else if (_fingerAnimator.GetBool("Select"))
            {
                UnselectAnimation();
            }
            else if (!_blockSelect)
            {
                _fingerObject.transform.position = _startPos;
                SelectAnimation();
            }
        }

        /// <summary>
        /// Same cycle as the single-point overload, but it hands the next path to the list
        /// MoveFinger.
        /// </summary>
        protected void SelectMoveFinger(List<Vector3> pos)
        {
            if (_moveEnd && _timeWaitEnd < 0.6f)
            {
                _timeWaitEnd += Time.deltaTime;
                return;
            }

            _moveEnd = false;
            _timeWaitEnd = 0;

            if (!_fingerObject.activeSelf)
            {
                _fingerObject.SetActive(true);
            }

            if (_isMoveInTapMove)
            {
                MoveFinger(pos);
            }
            else if (_fingerAnimator.GetBool("Select"))
            {
                UnselectAnimation();
            }
            else if (!_blockSelect)
            {
                _fingerObject.transform.position = _startPos;
                SelectAnimation();
            }
        }

        /// <summary>
        /// Taps first. The tap coroutine then sets _isMoveInTapMove, and after that each call moves
        /// the finger.
        /// </summary>
        protected void TapAndMove(Vector3 pos)
        {
            if (_isMoveInTapMove)
            {
                MoveFinger(pos);
            }
            else
            {
                TapFinger(pos);
            }
        }

        /// <summary>
        /// Any value other than "gui" selects the Tutorial layer; the layer is applied to the whole
        /// finger hierarchy.
        /// </summary>
        protected void ChangeFingerLayer(string layer)
        {
            int layerKey = LayerMask.NameToLayer("Tutorial");
            if (layer == "gui") layerKey = LayerMask.NameToLayer("GUI");

            Layers.SetLayerRecursively(_fingerObject, layerKey);
        }

        /// <summary>
        /// Same layer choice as ChangeFingerLayer, applied to the bubble hierarchy.
        /// </summary>
        protected void ChangeBubblesLayer(string layer)
        {
            int layerKey = LayerMask.NameToLayer("Tutorial");
            if (layer == "gui") layerKey = LayerMask.NameToLayer("GUI");

            Layers.SetLayerRecursively(Bubble.gameObject, layerKey);
        }

        protected void ChangeFingetScale(float scale)
        {
            _fingerObject.transform.localScale = new Vector3(scale, scale, scale);
        }

        protected void ChangeBubblesScale(float scale)
        {
            Bubble.transform.localScale = new Vector3(scale, scale, scale);
        }

        private void TapAnimation()
        {
            if (!_blockTap)
            {
                StartCoroutine(PlayTapAnimation());
            }
        }

        /// <summary>
        /// Starts a press only if no animation is playing and the animator is not already pressed;
        /// UnselectAnimation is the mirror case.
        /// </summary>
        private void SelectAnimation()
        {
            var select = _fingerAnimator.GetBool("Select");
            if (!_blockSelect && !select)
            {
                StartCoroutine(PlaySelectAnimation());
            }
        }

        private void UnselectAnimation()
        {
            var select = _fingerAnimator.GetBool("Select");
            if (!_blockSelect && select)
            {
                StartCoroutine(PlayUnselectAnimation());
            }
        }

        /// <summary>
        /// Animator speed 0 after the wait holds the last pose until the next animation sets the
        /// speed back to 1.
        /// </summary>
        private IEnumerator PlayTapAnimation()
        {
            _blockTap = true;
            _fingerAnimator.SetBool("Tap", true);
            _fingerAnimator.speed = 1;

            yield return new WaitForSeconds(1.1f);
            _fingerAnimator.SetBool("Tap", false);
            _fingerAnimator.speed = 0;

            _blockTap = false;
            _isMoveInTapMove = true;
        }

        /// <summary>
        /// If a hide arrived during the press, this releases instead of starting the move.
        /// </summary>
        private IEnumerator PlaySelectAnimation()
        {
            _blockSelect = true;
            _fingerAnimator.speed = 1;
            _fingerAnimator.SetBool("Select", true);
            _stateFinger = StateFinger.Select;

            yield return new WaitForSeconds(0.5f);
            _fingerAnimator.speed = 0;
            _blockSelect = false;

            if (_moveEnd)
            {
                StartCoroutine(PlayUnselectAnimation());
            }
            else
            {
                _isMoveInTapMove = true;
            }
        }

        /// <summary>
        /// Ends a hide started by HideMoveFinger by deactivating the finger and clearing _moveEnd.
        /// </summary>
        private IEnumerator PlayUnselectAnimation()
        {
            _blockSelect = true;
            _fingerAnimator.speed = 1;
            _fingerAnimator.SetBool("Select", false);
            _stateFinger = StateFinger.Unselect;

            yield return new WaitForSeconds(0.5f);
            _fingerAnimator.speed = 0;
            _blockSelect = false;

            if (_moveEnd)
            {
                _fingerObject.SetActive(false);
                _moveEnd = false;
            }
        }

        /// <summary>
        /// Renderers go into _meshComponents for SetVisible, so Start creates that list first. The
        /// finger starts inactive.
        /// </summary>
        private void LoadFinger()
        {
            _fingerObject =
                Instantiate(Resources.Load("Tutorials/Objects/TutorialHand") as GameObject, Vector3.zero,
                    Quaternion.identity) as GameObject;
            _fingerAnimator = _fingerObject.transform.GetChild(0).GetComponent<Animator>();
            _fingerObject.transform.parent = transform;
            _meshComponents.AddRange(_fingerObject.GetComponentsInChildren<Renderer>());
            _fingerObject.SetActive(false);
        }

        /// <summary>
        /// Needs _meshComponents, which Start creates before calling the subclass Init where this
        /// is called. Setting BubbleType places the bubble, and HideText leaves it inactive.
        /// </summary>
        protected void CreateBubble()
        {
            var bubbleObj = Instantiate(Resources.Load("Tutorials/Objects/TutorBubble") as GameObject) as GameObject;
            Bubble = bubbleObj.GetComponent<TutorialBubble>();
            _meshComponents.AddRange(Bubble.GetComponentsInChildren<Renderer>());
            Bubble.BubbleType = BubbleType.LeftTop;
            Bubble.transform.parent = transform;
            Bubble.HideText();
        }

        /// <summary>
        /// Does nothing before Start. It toggles only renderers, so the finger and the bubble keep
        /// their active state and logic.
        /// </summary>
        public void SetVisible(bool state)
        {
            if (_meshComponents == null)
            {
                return;
            }

            foreach (var mesh in _meshComponents)
            {
                mesh.enabled = state;
            }
        }

        /// <summary>
        /// Ends the loop when the level completes, without sending a completion analytics event.
        /// </summary>
        private void CompleteTutorial(GameState state)
        {
            if (state == GameState.Completed)
            {
                Complete = true;
            }
        }

        /// <summary>
        /// Order matters: the list must exist before LoadFinger and the subclass Init add renderers
        /// to it.
        /// </summary>
        private void Start()
        {
            PlayerTransform = Singleton<Player>.instance.transform;
            Active = false;
            _meshComponents = new List<Renderer>();
            LoadFinger();
            Init();
            GameManager.LevelCompleteEvent += CompleteTutorial;
        }

        /// <summary>
        /// Unsubscribing stops the level event from calling into a destroyed component; the
        /// subclass Destroy hook runs afterwards.
        /// </summary>
        private void OnDestroy()
        {
            GameManager.LevelCompleteEvent -= CompleteTutorial;
            Destroy();
        }
    }
}
