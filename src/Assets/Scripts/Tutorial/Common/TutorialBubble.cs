/*
 * Speech bubble that shows a message, sizes its frame to the text and places itself by the chosen
 * tail corner. ShowText registers each message text in _stateStore the first time it is shown, and
 * one second later the bubble starts listening for bubble taps. A tap either dismisses a
 * switchable message for good or makes a non-switchable one invisible until the next ShowText.
 * HideText stops listening and deactivates the object.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common.Etc;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Common
{
    /// <summary>
    /// Per-message record: whether a tap dismisses the message for good, and whether it may still
    /// be shown.
    /// </summary>
    public class MessageSetting
    {
        private bool _switchable;
        private bool _currentState;

        public MessageSetting(bool swtch, bool state)
        {
            _switchable = swtch;
            _currentState = state;
        }

        public bool Switchable
        {
            get { return _switchable; }
        }

        public bool CurrentState
        {
            get { return _currentState; }
            set { _currentState = value; }
        }
    }

    public class TutorialBubble : MonoBehaviour
    {
        /// <summary>
        /// Border added on each side of the text when placing the frame bones.
        /// </summary>
        public const float BUBBLE_DORDER_SIZE = 10;
        public TextMesh Text;
        public Transform Bubble;
        public Renderer[] BubbleRenderrers;
        private BoxCollider _clickCollider;

        public Transform leftUpBone;
        public Transform leftBottomBone;
        public Transform rightUpBone;
        public Transform rightBottomBone;

        public Transform leftUpCorner;
        public Transform leftBottomCorner;
        public Transform rightUpCorner;
        public Transform rightBottomCorner;

        private bool _subscribeComplete;
        private bool _isHided;
        private BubbleType _bubbleType;
        private Vector3 _bubbleOrigin;
        private Vector2 _size;
        /// <summary>
        /// Keyed by message text, so two calls with the same text share one record.
        /// </summary>
        private Dictionary<string, MessageSetting> _stateStore = new Dictionary<string, MessageSetting>();

        public bool IsHided
        {
            get { return _isHided; }
        }

        public BubbleType BubbleType
        {
            get { return _bubbleType; }
            set
            {
                _bubbleType = value;
                UpdateBubble();
            }
        }

        /// <summary>
        /// The getter returns the active corner's world position rather than the stored value; the
        /// setter stores the point and repositions the bubble.
        /// </summary>
        public Vector3 BubbleOrigin
        {
            get
            {
                var origin = Vector3.zero;
                switch (_bubbleType)
                {
                    case BubbleType.LeftBottom:
                        origin = leftBottomCorner.position;
                        break;
                    case BubbleType.LeftTop:
                        origin = leftUpCorner.position;
                        break;
                    case BubbleType.RightBottom:
                        origin = rightBottomCorner.position;
                        break;
                    case BubbleType.RightTop:
                        origin = rightUpCorner.position;
                        break;
                    default:
                        origin = Bubble.transform.position;
                        break;
                }
                return origin;
            }
            set
            {
                _bubbleOrigin = value;
                UpdateBubble();
            }
        }

        /// <summary>
        /// Each bone sits at half the size plus the border on both axes; for a size of (100, 40),
        /// the left-up bone goes to (60, 30, 0). The collider gets 15 extra units on x and z and a
        /// fixed height of BUBBLE_DORDER_SIZE; it comes from Awake.
        /// </summary>
        public Vector2 Size
        {
            get { return _size; }
            set
            {
                _size = value;
                leftUpBone.localPosition = new Vector3(_size.x / 2 + BUBBLE_DORDER_SIZE, _size.y / 2 + BUBBLE_DORDER_SIZE,
                    0);
                leftBottomBone.localPosition = new Vector3(_size.x / 2 + BUBBLE_DORDER_SIZE,
                    -(_size.y / 2 + BUBBLE_DORDER_SIZE), 0);
                rightUpBone.localPosition = new Vector3(-(_size.x / 2 + BUBBLE_DORDER_SIZE),
                    _size.y / 2 + BUBBLE_DORDER_SIZE, 0);
                rightBottomBone.localPosition = new Vector3(-(_size.x / 2 + BUBBLE_DORDER_SIZE),
                    -(_size.y / 2 + BUBBLE_DORDER_SIZE), 0);

                UpdateBubble();
                _clickCollider.size = new Vector3(_size.x + 15, BUBBLE_DORDER_SIZE, _size.y + 15);
            }
        }

        /// <summary>
        /// Size is taken from the x and z extents of the text renderer's bounds.
        /// </summary>
        public string BubbleText
        {
            get { return Text.text; }
            set
            {
                Text.text = value;
                var size = Text.GetComponent<Renderer>().bounds.size;
                Size = new Vector2(size.x, size.z);
            }
        }

        private void Awake()
        {
            _clickCollider = gameObject.GetComponent<BoxCollider>();
        }

        /// <summary>
        /// Shows only the corner that matches the type, then places the object at _bubbleOrigin
        /// offset by the vector from that corner to Bubble. For any other type no corner shows and
        /// the object sits on _bubbleOrigin.
        /// </summary>
        private void UpdateBubble()
        {
            leftUpCorner.gameObject.SetActive(false);
            leftBottomCorner.gameObject.SetActive(false);
            rightUpCorner.gameObject.SetActive(false);
            rightBottomCorner.gameObject.SetActive(false);

            var corner = Vector3.zero;

            switch (_bubbleType)
            {
                case BubbleType.LeftBottom:
                    leftBottomCorner.gameObject.SetActive(true);
                    corner = Bubble.position - leftBottomCorner.position;
                    break;
                case BubbleType.LeftTop:
                    leftUpCorner.gameObject.SetActive(true);
                    corner = Bubble.position - leftUpCorner.position;
                    break;
                case BubbleType.RightBottom:
                    rightBottomCorner.gameObject.SetActive(true);
                    corner = Bubble.position - rightBottomCorner.position;
                    break;
                case BubbleType.RightTop:
                    rightUpCorner.gameObject.SetActive(true);
                    corner = Bubble.position - rightUpCorner.position;
                    break;
                default:
                    break;
            }

            transform.position = _bubbleOrigin + corner;
        }

        /// <summary>
        /// Taps in the first second after ShowText are not handled. The flag stops repeated
        /// ShowText calls from subscribing more than once, and deactivating the object in HideText
        /// stops a pending wait.
        /// </summary>
        private IEnumerator WaitControlClick()
        {
            yield return new WaitForSeconds(1);
            if (!_subscribeComplete)
            {
                _subscribeComplete = true;
                Singleton<InputManager>.instance.TouchBeganBubble_Event += TouchHandle;
            }
        }

        /// <summary>
        /// Reacts to any bubble touch, whatever was hit; the setting is looked up by the text shown
        /// now.
        /// </summary>
        private void TouchHandle(iPhoneTouch touch, RaycastHit hit)
        {
            var setting = _stateStore[BubbleText];
            if (setting.Switchable)
            {
                setting.CurrentState = false;
                HideText();
            }
            else
            {
                _isHided = true;
                _clickCollider.enabled = false;

                foreach (var renderer in BubbleRenderrers)
                {
                    renderer.enabled = false;
                }
            }
        }

        /// <summary>
        /// A message dismissed earlier is ignored. For a known message, the switchable value passed
        /// now is ignored in favour of the first one. Each of the three setters repositions the
        /// bubble, and the last one places it at the new point using the new text's size.
        /// </summary>
        public void ShowText(BubbleType bubbleType, string message, Vector3 position, bool switchable)
        {
            if (_stateStore.ContainsKey(message) == true)
            {
                if (_stateStore[message].CurrentState == false)
                {
                    return;
                }
            }
            else
            {
                _stateStore.Add(message, new MessageSetting(switchable, true));
            }

            gameObject.SetActive(true);
            // A non-switchable message that a tap made invisible in place is shown and clickable
            // again.
            _isHided = false;
            _clickCollider.enabled = true;
            foreach (var renderer in BubbleRenderrers)
            {
                renderer.enabled = true;
            }
            BubbleType = bubbleType;
            BubbleText = message;
            BubbleOrigin = position;
            StartCoroutine(WaitControlClick());
        }

        /// <summary>
        /// Unsubscribing and clearing the flag let the next ShowText subscribe again.
        /// </summary>
        public void HideText()
        {
            Singleton<InputManager>.instance.TouchBeganBubble_Event -= TouchHandle;
            _subscribeComplete = false;
            gameObject.SetActive(false);
        }
    }
}
