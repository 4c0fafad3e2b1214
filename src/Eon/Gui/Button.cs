/*
 * A touch button that swaps child visuals between ON and OFF. It invokes a named method on a
 * target object found by reflection. Awake calls Setup, which finds the ON, OFF and icon children
 * by name. OnTouchDown arms the button, shows ON, records the press time and may fire the
 * TOUCH_DOWN action. OnTouchUp may fire the TOUCH_UP action and shows OFF again. Update fires the
 * timed method once a press has lasted longer than reactionTime, and it reapplies the screen
 * anchor every frame. _isActive gates every action. _isInAction makes each press fire at most one
 * action, because DoAction clears it.
 */
using System;
using System.Linq;
using Eon.Gui;
using Assets.Scripts.Common.Etc;
using UnityEngine;
using System.Reflection;

namespace Eon.Gui {
    [RequireComponent(typeof(BoxCollider))]
    public class Button : CustomBehaviour {

        public ActionSetup action;
        public AnchorSetup anchor;
        public bool oldButton;
        public bool notSwitch;
        public bool changeIcon;
        public bool useSetupHeight;

        private bool _isActive = true;

        private Transform _buttonOn;
        private Transform _buttonOff;
        private Transform _buttonIcon;
        private Transform _iconOff;
        /// <summary>
        /// Button states True or False
        /// </summary>
        private bool _state;

        private bool _isInAction;

        public bool State {
            get { return _state; }
        }

        void Awake()
        {
            Setup();          
        }

        // Update is called once per frame
        void Update () {
            // Example: a press at time 2.0 with reactionTime 0.5 fires at the first frame after
            // 2.5. DoAction then clears _isInAction, so it fires once per press.
            if(_isInAction && action.reactionTime > 0 && Time.time - action.startTouchTime > action.reactionTime) {
                DoAction(action.timedMethod);
            }
	        // Reapplied every frame, so the button follows changes to the camera's pixel
	        // rectangle.
	        ApplyAnchor(anchor);
        }

        public void Setup() {
            // An invalid action only logs an error; setup still goes on.
            if(!action.isValid) {
                Debug.LogError("Incorrect action settings for " + gameObject.name + ". Please check it");
            }
            ApplyAnchor(anchor);

            var children = transform.GetAllChildren();

            // Old buttons skip this lookup. SwitchButtonState then finds ON and OFF lazily when
            // the button is first pressed.
            if(!oldButton) {

                // First throws InvalidOperationException when no child matches; the icon may be
                // missing. These lookups are case-sensitive, unlike the one in SwitchButtonState.
                _buttonOff = children.First(x => x.name.Contains("OFF") || x.name.Contains("_off"));
                _buttonOn = children.First(x => x.name.Contains("ON") || x.name.Contains("_on"));
                _buttonIcon = children.FirstOrDefault(x => x.name.Contains("_icon"));  
            } 
        }

        /// <summary>
        /// ChangeIcon needs _iconOff, and only this method sets it. A child whose name contains
        /// "icon_off" must exist, or First throws.
        /// </summary>
        public void SetupToggle(bool state) {
            _state = state;
            var children = transform.GetAllChildren();
            _iconOff = children.First(x => x.name.Contains("icon_off"));
            ChangeIcon(_state);
        }

        public void SetCheckBoxState(bool state) {
            var children = transform.GetAllChildren();
            var checker = children.First(x => x.name.Contains("Button_icon"));
            checker.gameObject.SetActive(state);
        }

        /// <summary>
        /// Clearing _isActive stops actions and state swaps. With modelAndLogicOnly the OFF visual
        /// and icon are hidden, but the object stays active, so Update and anchoring keep running.
        /// </summary>
        public void SetEnable(bool enable, bool modelAndLogicOnly = false) {
            _isActive = enable;
            if (modelAndLogicOnly) {
                if(_buttonOff != null) _buttonOff.gameObject.SetActive(enable);
                if(_buttonIcon != null) _buttonIcon.gameObject.SetActive(enable);
            } else {
                gameObject.SetActive(enable);
            }
        }

        public void OnTouchDown() {
            // Set before the active check, so a press on a disabled button still arms Update's
            // timer. DoAction then does nothing but clear the flag.
            _isInAction = true;
            if(!_isActive) return;
            if(action.actionType == ActionType.TOUCH_DOWN)  
            {
            		DoAction( action.invokeMethod );
            }

            SwitchButtonState(true);
            // Recorded after a TOUCH_DOWN action. That action has already cleared _isInAction, so
            // no timed method follows on the same press.
            action.startTouchTime = Time.time;
        }
        public void OnTouchUp(bool realTouch) {
            if(_isActive) { 
                // Needs a real touch and a press still in action. A release after the timed method
                // fired does nothing.
                if(action.actionType == ActionType.TOUCH_UP && realTouch && _isInAction) {
                    DoAction( action.invokeMethod );
                }
                SwitchButtonState(false);
            }
            _isInAction = false;
        }


        void DoAction(string method) {
            if (_isActive) {
                SoundManager.PlaySound("button_click", false, 1f);
                // Toggled before the receiver search, so the state flips even when no component
                // has the method.
                _state = !_state;
                // Picks the first MonoBehaviour on the target whose type declares a public or
                // non-public, static or instance method with this name.
                var receiver =
                    action.target.GetComponents<MonoBehaviour>()
                        .FirstOrDefault(
                            obj =>
                                obj.GetType()
                                    .GetMethod(method,
                                        BindingFlags.Static | BindingFlags.Instance |
                                        BindingFlags.NonPublic | BindingFlags.Public) != null);
                // Unity's bool conversion treats both null and a destroyed component as missing.
                if (!receiver)
                {
                    Debug.LogError("Invalid method");
                    return;
                }
                // Unity's Invoke calls the method by name with zero delay.
                receiver.Invoke(method, 0);
            }
            _isInAction = false;
        }


        public void SwitchButtonState(bool on) {
            // notSwitch buttons never change visuals, and so never refresh the icon.
            if(notSwitch == true) return;

            // Lazy lookup for buttons that skipped it in Setup. First throws
            // InvalidOperationException when no child matches; the error is logged, and the null
            // checks below skip that visual.
            try {
                if(_buttonOn == null) {
                    var children = transform.GetAllChildren();
                    _buttonOn = children.First(x => x.name.Contains("ON") || x.name.Contains("_on"));
                }

                if(_buttonOff == null) {
                    var children = transform.GetAllChildren();
                    _buttonOff = children.First(x => x.name.ToUpper().Contains("OFF") || x.name.Contains("_off"));
                }
            } catch(InvalidOperationException e) {
                Debug.LogError("Error switching button state;\n" + e.Message + "; " + e.Source);
            }


            if(_buttonOn != null)  {
                    _buttonOn.gameObject.SetActive(on);
            }
            if(_buttonOff != null) {
                    _buttonOff.gameObject.SetActive(!on);
            }
                    
            // Shows the icon for the current _state, which DoAction toggles. SetupToggle must
            // already have run.
            if(changeIcon == true) ChangeIcon(_state);
        }

        void ChangeIcon(bool state) {
            _iconOff.gameObject.SetActive(!state);
        }

        /// <summary>
        /// Places the button the same way AnchhoredDummy does. useSetupHeight keeps the button's
        /// own world y.
        /// </summary>
        private void ApplyAnchor(AnchorSetup setup) {
            if (GuiCameraHolder.cam != null && setup.side != Side.None) {
                var rect = GuiCameraHolder.cam.pixelRect;
                var x = (rect.xMin + rect.xMax) * 0.5f;
                var y = (rect.yMin + rect.yMax) * 0.5f;

                var position = new Vector3(x, y, 0);
                if(setup.side != Side.Center) {
                    if (setup.side == Side.Right || setup.side == Side.TopRight || setup.side == Side.BottomRight) {
                        position.x = rect.xMax;
                    } else  if(setup.side == Side.Top || setup.side == Side.Center || setup.side == Side.Bottom) {
                        position.x = x;
                    } else {
                        position.x = rect.xMin;
                    }
                    if(setup.side == Side.Top || setup.side == Side.TopRight || setup.side == Side.TopLeft) {
                        position.y = rect.yMax;
                    } else if(setup.side == Side.Left || setup.side == Side.Center || setup.side == Side.Right) {
                        position.y = y;
                    } else {
                        position.y = rect.yMin;
                    }
                }    
                var width = rect.width;
                var height = rect.height;
                position.x += setup.relativeOffset.x * width;
                position.y += setup.relativeOffset.y * height;
                if(GuiCameraHolder.cam.orthographic) {
                    position.x = Mathf.RoundToInt(position.x);
                    position.y = Mathf.RoundToInt(position.y);
                }
                position = GuiCameraHolder.cam.ScreenToWorldPoint(position);

                if(!useSetupHeight) {
                    transform.position = position;
                } else {
                    transform.position = new Vector3(position.x, transform.position.y, position.z);
                }

            }
        }
       
    }
}
