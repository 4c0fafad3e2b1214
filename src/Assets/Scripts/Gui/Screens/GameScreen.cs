/*
 * Drives the in-game HUD: the pause, gallery and two hint buttons, the gem counter, the level
 * title texts and a flash effect. Awake reads the hint prices, caches each hint button's Animator
 * and the ParticleSystems under the reminder objects, and subscribes to static events;
 * Unsubscribe, also run from OnDestroy, removes those handlers. A hint reminder event makes the
 * enabled hint buttons flash and emit particles for three seconds, and using a hint or moving
 * between two splines cancels the reminder. HideUI and ShowUI turn the HUD off and on, and the
 * state set through HintButtonsVisibility decides which hint buttons ShowUI restores.
 */
using System.Collections;
using System.Collections.Generic;
using ArabicSupport;
using Assets.Scripts.Common.Analytics.Events;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Common.Shop;
using Assets.Scripts.Gui.Common;
using Assets.Scripts.Gui.Popups;
using Assets.Scripts.Gui.Popups.Common;
using Assets.Scripts.Level;
using Assets.Scripts.Tutorial.Common;
using UnityEngine;
using Eon.Gui;

namespace Assets.Scripts.Gui.Screens
{
    public class GameScreen : Singleton<GameScreen>
    {
        /// <summary>
        /// The values are ordered levels, not flags: a button is enabled when the state is at or
        /// above its own value. Hint1 enables only the first button, while Hint2 and Both (2 and 3)
        /// both enable the two buttons.
        /// </summary>
        public enum HintButtonsState
        {
            None = 0,
            Hint1 = 1,
            Hint2 = 2,
            Both = 3
        }

        #region Public
        public Eon.Gui.Button galleryButtonPuzzle;
        public Eon.Gui.Button pauseButton;
        public Eon.Gui.Button galleryButton;
        public Eon.Gui.Button hint1Button;
        public Eon.Gui.Button hint2Button;
        #endregion

        #region Private variables
        private Animator _hint1Animator;
        private Animator _hint2Animator;

        public GameObject Hint1ReminderParticles;
        private ParticleSystem[] _hint1ButtonParticles;
        public GameObject Hint2ReminderParticles;
        private ParticleSystem[] _hint2ButtonParticles;

        /// <summary>
        /// Set by HideUI and cleared by ShowUI; while it is true, hint reminders are ignored.
        /// </summary>
        private bool _isHided;
        /// <summary>
        /// Starts at Both, so both hint buttons count as available until HintButtonsVisibility is
        /// set.
        /// </summary>
        private HintButtonsState _hintButtonsState = HintButtonsState.Both;

        #endregion

        #region Public variables

        /// <summary>
        /// Write-only switch; while it is true, ShowHintReminder returns at once, so neither
        /// flashing nor particles start.
        /// </summary>
        public bool DenyHintButtonFlashing
        {
            set { _denyHintButtonsFlashing = value; }
        }

        private bool _denyHintButtonsFlashing;

        // YOU CAN NOT PASS '|' BETWEEN VALUES !!!
        public HintButtonsState HintButtonsVisibility
        {
            set
            {
                // The state is stored before it is applied, so a later ShowUI restores the same
                // hint buttons.
                _hintButtonsState = value;
                UpdateHintButtonsVisibility();
            }
        }

        [HideInInspector]
        public TextMesh levelNameText;
        [HideInInspector]
        public TextMesh levelInfoText;
        [HideInInspector]
        public TextMesh galleryLabel;

        public ParticleSystem flash;

        #endregion

        public GemCounter GemCounter;

        public TextMesh hint1Price;
        public TextMesh hint2Price;

        #region Public methods

        public void SetGemCount(int count)
        {
            GemCounter.SetGemCount(count);
        }

        public void Blink()
        {
            flash.Play();
        }

        public void SetGalleryLabelText(string text)
        {
            galleryLabel.text = text;
        }

        /// <summary>
        /// Disables all four buttons and the gem counter, and hides the tutorial when a
        /// TutorialManager exists. The title texts are hidden only once, and ShowUI never
        /// reactivates them.
        /// </summary>
        public void HideUI()
        {
            pauseButton.SetEnable(false, false);
            galleryButton.SetEnable(false, false);
            hint1Button.SetEnable(false, false);
            hint2Button.SetEnable(false, false);

            GemCounter.gameObject.SetActive(false);

            if (!_titleIsHide)
            {
                levelNameText.gameObject.SetActive(false);
                levelInfoText.gameObject.SetActive(false);

                _titleIsHide = true;
            }

            var tutorial = TutorialManager.instance;
            if (tutorial != null)
            {
                tutorial.HideTutorial();
            }

            _isHided = true;
        }

        /// <summary>
        /// Pause and gallery are re-enabled directly, but the hint buttons go through
        /// UpdateHintButtonsVisibility, so a button turned off by the hint state stays off.
        /// </summary>
        public void ShowUI()
        {
            pauseButton.SetEnable(true, false);
            galleryButton.SetEnable(true, false);

            GemCounter.gameObject.SetActive(true);
            UpdateHintButtonsVisibility();

            var tutorial = TutorialManager.instance;
            if (tutorial != null)
            {
                tutorial.ShowTutorial();
            }

            _isHided = false;
        }

        public void HideGemCounter()
        {
            GemCounter.Hide();
        }

        public void ShowGemCounter()
        {
            GemCounter.Show();
        }
        #endregion

        private void UpdateHintButtonsVisibility()
        {
            // With Hint1 (1), the first button is on because 1 >= 1, and the second is off because
            // 1 < 2.
            hint1Button.SetEnable(_hintButtonsState >= HintButtonsState.Hint1, false);
            hint2Button.SetEnable(_hintButtonsState >= HintButtonsState.Hint2, false);
        }

        private void ShowHintReminder()
        {
            // Reminders are skipped while the HUD is hidden, in photo frame mode, or when flashing
            // is denied.
            if (_isHided || GameManager.instance.IsPhotoFrame || _denyHintButtonsFlashing)
                return;

            // ANIMATION
            if (_hintButtonsState >= HintButtonsState.Hint1 && _hint1Animator.gameObject.activeSelf)
            {
                // The restart trigger is cleared first, so a restart left by an earlier
                // BreakHintReminder and not yet consumed does not compete with the new flashing
                // trigger. Inactive buttons are skipped.
                _hint1Animator.ResetTrigger("restart");
                _hint1Animator.SetTrigger("flashing");
            }

            if (_hintButtonsState >= HintButtonsState.Hint2 && _hint2Animator.gameObject.activeSelf)
            {
                _hint2Animator.ResetTrigger("restart");
                _hint2Animator.SetTrigger("flashing");
            }

            // PARTIVLES
            if (_hintButtonsState >= HintButtonsState.Hint1)
            {
                // Particles start whenever at least the first hint is available;
                // HintRemindersPartivlesEmit then decides for each button.
                HintReminderStart();
            }
        }

        /// <summary>
        /// Turns the particles on and schedules HintReminderStopCorr to turn them off after three
        /// seconds.
        /// </summary>
        private void HintReminderStart()
        {
            HintRemindersPartivlesEmit(true);

            // Started and stopped by name, so a new reminder stops the earlier timer.
            StopCoroutine("HintReminderStopCorr");
            StartCoroutine("HintReminderStopCorr");
        }

        /// <summary>
        /// Sends restart to each active hint animator and stops all reminder particles at once. A
        /// pending timer is not stopped, and it later calls HintRemindersPartivlesEmit(false)
        /// again.
        /// </summary>
        private void BreakHintReminder()
        {
            if (_hint1Animator.gameObject.activeSelf)
            {
                _hint1Animator.SetTrigger("restart");
            }

            if (_hint2Animator.gameObject.activeSelf)
            {
                _hint2Animator.SetTrigger("restart");
            }

            HintRemindersPartivlesEmit(false);
        }

        private void HintRemindersPartivlesEmit(bool state)
        {
            // A set emits only when state is true and the hint level reaches its button. With
            // state true and Hint1, set one plays and set two stops; with state false, both stop.
            HintButtonsParticlesPlay(_hint1ButtonParticles, (state && !(_hintButtonsState < HintButtonsState.Hint1)));
            HintButtonsParticlesPlay(_hint2ButtonParticles, (state && !(_hintButtonsState < HintButtonsState.Hint2)));
        }

        private IEnumerator HintReminderStopCorr()
        {
            // Fixed length of a reminder before its particles are switched off.
            yield return new WaitForSeconds(3.0f);

            HintRemindersPartivlesEmit(false);
        }

        private void HintButtonsParticlesPlay(ParticleSystem[] particles, bool state)
        {
            foreach (var particleSystem in particles)
            {
                // The emission flag and Play or Stop are set together for each system; an empty
                // array does nothing.
                particleSystem.enableEmission = state;

                if (state)
                {
                    particleSystem.Play();
                }
                else
                {
                    particleSystem.Stop();
                }
            }
        }

        private void PlayerChangeSplineHandler(Level.Spline fromSpline, Spline toSpline)
        {
            // Only a move between two non-null splines cancels the reminder; a null on either side
            // is ignored.
            if (fromSpline == null || toSpline == null)
            {
                return;
            }

            BreakHintReminder();
        }


        #region Callbacks

        private static void ShowShop()
        {
            // Opens the shop through GameManager, then reports it to analytics with the Plus
            // opener.
            GameManager.instance.ShowShop();
            Monetization.GemShopOpenedBy openedBy = Monetization.GemShopOpenedBy.Plus;
            Monetization.GemsShopOpenedFromGameplay(openedBy);
        }

        private void OnPause()
        {
            GameManager.instance.OnPause();
        }

        private void OnGallery()
        {
            GameManager.instance.OnGallery();
        }

        private void OnHint1()
        {
            // Each hint cancels the reminder after the request has gone to GameManager.
            GameManager.instance.OnSplineHint();
            BreakHintReminder();
        }

        private void OnHint2()
        {
            GameManager.instance.OnTeleportHint();
            BreakHintReminder();

        }

        #endregion

        private void BackButtonHandler()
        {
            Debug.Log("Game back");

            // Back priority: an open popup is handled first, then open tutorial bubbles, which
            // lose their text. Only when neither is open does the game pause.
            if (PopupManager.IsAnyPopupOpened)
            {
                // Closes the Pause popup by type, whichever popup is open, then resumes the game.
                PopupManager.Close(typeof(Pause));
                GameManager.instance.OnResume();
            }
            else
            {

                var bubbles = TutorialManager.instance.OpenedBubbles();

                if (bubbles.Count > 0)
                {
                    foreach (var bubble in bubbles)
                    {
                        bubble.HideText();
                    }
                }
                else
                {
                    OnPause();
                }
            }
        }

        #region Life Cycle

        private void Awake()
        {
            // The title texts start hidden while _titleIsHide stays false, so the first HideUI
            // deactivates them again and sets the flag.
            levelNameText.gameObject.SetActive(false);
            levelInfoText.gameObject.SetActive(false);

            // Hint prices are shown in gems, as Seller reports them.
            hint1Price.text = Seller.GetPrice(Product.Hint1, Currency.Gems);
            hint2Price.text = Seller.GetPrice(Product.Hint2, Currency.Gems);

            GemCounter.AddButtonClickedEvent += ShowShop;

            // REMINDER IMPLEMENTATION

            _hint1Animator = hint1Button.GetComponent<Animator>();
            // ShowHintReminder and BreakHintReminder rely on these cached animators and particle
            // arrays.
            _hint1ButtonParticles = Hint1ReminderParticles.GetComponentsInChildren<ParticleSystem>();

            _hint2Animator = hint2Button.GetComponent<Animator>();
            _hint2ButtonParticles = Hint2ReminderParticles.GetComponentsInChildren<ParticleSystem>();

            // Static events keep a reference to this screen, so each subscription here has a
            // matching removal in Unsubscribe.
            SolutionManager.HintReminderEvent += ShowHintReminder;
            Spline.PlayerChangesSplineEvent += PlayerChangeSplineHandler;

            InputManager.BackButtonPressedEvent += BackButtonHandler;
        }

        /// <summary>
        /// Public so the handlers can be detached before destruction. OnDestroy calls it too, and
        /// removing a handler that is not attached has no effect.
        /// </summary>
        public void Unsubscribe()
        {
            InputManager.BackButtonPressedEvent -= BackButtonHandler;

            GemCounter.AddButtonClickedEvent -= ShowShop;

            SolutionManager.HintReminderEvent -= ShowHintReminder;
            Spline.PlayerChangesSplineEvent -= PlayerChangeSplineHandler;
        }

        private void OnDestroy()
        {
            Unsubscribe();
        }

        private void OnApplicationPause(bool pause)
        {
            // Only the move to background is reported, with the Game screen name.
            if (!pause)
                return;

            General.AppClosed("Game");
        }

        #endregion

        /// <summary>
        /// Set once by HideUI; nothing here resets it.
        /// </summary>
        private bool _titleIsHide = false;
    }
}
