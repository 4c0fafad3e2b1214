/*
 * Runs the level-complete screen. Opened reads the star count, the time and fold scores and the
 * fade length from its arguments, then picks a rank title from the stars and starts FadeIn. When
 * the fade ends, WinPopup shows the rank and the share button and starts two coroutine chains.
 * MegaShow plays the star clips while CalculationScores counts fold points and then time points
 * into the total; Rainbow flies the rainbow and ends in Fireworks. Restart, NextLevel and Back all
 * run BreakShow first. BreakShow stops every coroutine and writes the final totals at once.
 * SetRainbow must be called before the fade ends.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Analytics.Events;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Common.Game;
using Assets.Scripts.Common.PSDK;
using Assets.Scripts.Gui.Popups.Common;
using Assets.Scripts.Tutorial.Common;
using UnityEngine;

namespace Assets.Scripts.Gui.Popups
{
    public class Awards : Popup
    {
        public MeshRenderer FadeRenderer;

        public GameObject FlyObject;
        public GameObject FireworksPrefab;

        public AnimationProxy StarsAnimation;

        public AnimationProxy FlyAnimation;

        public Eon.Gui.Button ShareButton;
        public Eon.Gui.Button RewardedButton;

        /// <summary>
        /// Rank and its three back meshes always receive the same rank title together in WinPopup.
        /// </summary>
        public TextMesh Rank;
        public TextMesh RankBackF;
        public TextMesh RankBackS;
        public TextMesh RankBackT;


        public TextMesh ScoresTitle;
        public TextMesh ScoresTitleBack;

        /// <summary>
        /// During counting, ScoresValue shows the points still to be moved for the current stage,
        /// while TotalScoresValue shows the running sum already moved.
        /// </summary>
        public TextMesh ScoresValue;
        public TextMesh ScoresValueBack;

        public TextMesh TotalScoresValue;
        public TextMesh TotalScoresValueBack;

        public TextMesh ShareTitle;
        public Texture2D ShareImage;

        /// <summary>
        /// Set only through SetRainbow; Rainbow dereferences it without a null check, so it must be
        /// assigned before the fade completes.
        /// </summary>
        private ParticleSystem _rainbow;
        private int _stars;
        private int _timeScores;
        private int _foldScores;
        private int _scores;

        private string _titleRank;
        private string _titleStage1;
        private string _titleStage2;
        private string _titleTotalScore;

        private float _fadeTime;
        /// <summary>
        /// Stays null until Fireworks spawns the prefab, which is why BreakShow checks it before
        /// stopping the particles.
        /// </summary>
        private ParticleSystem _fireworksInstance;

        public override void Opened(Dictionary<string, object> args)
        {
            // Stars, TimeScore and FoldScore must be boxed ints and FadeTime a boxed float. A
            // missing key throws KeyNotFoundException, and an unbox to the wrong type throws
            // InvalidCastException.
            _stars = (int) args["Stars"];
            _timeScores = (int) args["TimeScore"];
            _foldScores = (int) args["FoldScore"];
            _fadeTime = (float) args["FadeTime"];
            // Final total that BreakShow shows when the animation is cut short, e.g. 1200 time
            // points plus 800 fold points gives 2000.
            _scores = _timeScores + _foldScores;
            _titleStage1 = LocaleManager.GetText("awards_stage1");
            _titleStage2 = LocaleManager.GetText("awards_stage2");
            _titleTotalScore = LocaleManager.GetText("awards_titleTotalScore");
            ShareTitle.text = LocaleManager.GetText("awards_share");

            UpdateRewardedVisibility();

            // Only 2 and 3 stars have their own titles; 0, 1 or any other count falls back to the
            // notbad title.
            switch (_stars)
            {
                case 2:
                    _titleRank = LocaleManager.GetText("awards_title_good");
                    break;
                case 3:
                    _titleRank = LocaleManager.GetText("awards_title_excellent");
                    break;
                default:
                    _titleRank = LocaleManager.GetText("awards_title_notbad");
                    break;
            }

            // The stars stay hidden during the fade and are shown by WinPopup.
            StarsAnimation.gameObject.SetActive(false);
            // FadeIn drives the whole sequence, because WinPopup is called only at its end.
            StartCoroutine(FadeIn(_fadeTime));
            // The score texts stay hidden until CalculationScores turns them on.
            ShowTextMesh(false);
        }

        private void ShowTextMesh(bool state)
        {
            ScoresValue.gameObject.SetActive(state);
            ScoresValueBack.gameObject.SetActive(state);
            ScoresTitle.gameObject.SetActive(state);
            ScoresTitleBack.gameObject.SetActive(state);
            TotalScoresValue.gameObject.SetActive(state);
            TotalScoresValueBack.gameObject.SetActive(state);
        }

        private void WinPopup()
        {
            SoundManager.QuieterMusic();
            SoundManager.PlaySound("world_complete");
            Rank.text = _titleRank;
            RankBackF.text = _titleRank;
            RankBackS.text = _titleRank;
            RankBackT.text = _titleRank;
            StarsAnimation.gameObject.SetActive(true);
            SocialStatusControl();
            StartCoroutine(MegaShow());
            Rainbow();
        }

        private void UpdateRewardedVisibility()
        {
            // Called on open and again from both callbacks of ShowRewarded, so the button follows
            // the current ad readiness.
            RewardedButton.SetEnable(Assets.Scripts.Common.PSDK.Rewarded.IsReady(true), false);
        }

        private void SocialStatusControl()
        {
            // With no connection the share button is hidden; otherwise it is shown again.
            if (!Utils.HasInternet(false))
                RemoveShareButton();
            else
                InsertShareButton();
        }

        private void RemoveShareButton()
        {
            ShareButton.gameObject.SetActive(false);
        }

        private void InsertShareButton()
        {
            ShareButton.gameObject.SetActive(true);
        }

        private IEnumerator FadeIn(float fullTime)
        {
            var alpha = 0f;
            var elapsTime = 0f;

            // Alpha is set before each yield and recomputed after, so the first frame is fully
            // clear. With fullTime 0.5 and 0.1 s frames, alpha goes 0, 0.2, 0.4, and so on. A
            // fullTime of 0 or less skips the loop entirely.
            while (elapsTime < fullTime)
            {
                FadeRenderer.material.SetColor("_Color", new Color(0, 0, 0, alpha));
                yield return null;
                elapsTime += Time.deltaTime;
                alpha = elapsTime/fullTime;
            }
            // Forced to 1 because the loop exits on the time test and its last alpha is usually
            // below 1.
            FadeRenderer.material.SetColor("_Color", new Color(0, 0, 0, 1f));
            // If BreakShow's StopAllCoroutines runs before this point, WinPopup is never reached.
            WinPopup();
        }

        public void SetRainbow(ParticleSystem rainbow)
        {
            _rainbow = rainbow;
        }

        public void Rainbow()
        {
            // The rainbow is reparented to FlyObject with a zero local offset, so it moves with
            // the Award_fly animation.
            _rainbow.transform.parent = FlyObject.transform;
            _rainbow.transform.localPosition = Vector3.zero;
            StartCoroutine(StartFlyRainbow(_rainbow));
        }

        private void BreakShow()
        {
            // This stops every coroutine started on this behaviour: FadeIn, MegaShow,
            // CalculationScores, StartFlyRainbow and Fireworks.
            StopAllCoroutines();
            SoundManager.StopSound(this, "score_count", true);
            // Both value and total jump to the full sum, whatever stage the counting had reached.
            ScoresValue.text = _scores.ToString();
            ScoresValueBack.text = _scores.ToString();

            ScoresTitle.text = string.Empty;
            ScoresTitleBack.text = string.Empty;

            TotalScoresValue.text = ScoresValue.text;
            TotalScoresValueBack.text = ScoresValueBack.text;

            // Fireworks may not have started yet, e.g. when the player leaves during the fade or
            // the fly animation.
            if (_fireworksInstance == null)
                return;

            _fireworksInstance.Stop();
            _fireworksInstance.Clear();
        }

        private IEnumerator MegaShow()
        {
            // The show clip must finish and then 0.5 s must pass before counting and the per-star
            // clips begin.
            StarsAnimation.playClip("award_show", false);
            while (StarsAnimation.isPlaying)
                yield return null;
            yield return new WaitForSeconds(0.5f);
            // Started as its own coroutine, so score counting runs alongside the per-star clips
            // instead of after them.
            StartCoroutine(CalculationScores());
            // Plays award_sheep_01 up to award_sheep_0N in turn, e.g. 01, 02 and 03 for 3 stars,
            // with the slot sound after each clip ends. Zero stars plays none.
            for (var i = 0; i < _stars; i++)
            {
                StarsAnimation.playClip(string.Format("award_sheep_0{0}", i + 1), false);
                while (StarsAnimation.isPlaying)
                    yield return null;
                SoundManager.PlaySound("sheep_slot");
            }
        }

        private IEnumerator CalculationScores()
        {
            // Fold points (stage 2 title) are counted first, then time points (stage 1 title).
            ShowTextMesh(true);
            ScoresTitle.text = _titleStage2;
            ScoresTitleBack.text = _titleStage2;
            ScoresValue.text = _foldScores.ToString();
            ScoresValueBack.text = _foldScores.ToString();
            yield return new WaitForSeconds(0.3f);
            SoundManager.PlaySound(this, "score_count", true);
            bool exit = false;
            int scorePuzzles = 0;
            while (!exit)
            {
                // GetScores gives about 500 points per second, clamped to what remains. At 0.016 s
                // per frame that is 8 points, so 1000 fold points take about 125 frames. A zero
                // fold score clamps to 0 and ends on the first pass.
                var scorePerframe = GetScores(Time.deltaTime);
                scorePerframe = scorePerframe <= (_foldScores - scorePuzzles)
                    ? scorePerframe
                    : _foldScores - scorePuzzles;
                scorePuzzles += (int) scorePerframe;
                // The stage value counts down while the total counts up by the same amount.
                ScoresValue.text = (_foldScores - scorePuzzles).ToString();
                ScoresValueBack.text = (_foldScores - scorePuzzles).ToString();
                TotalScoresValue.text = scorePuzzles.ToString();
                TotalScoresValueBack.text = scorePuzzles.ToString();
                // The loop yields only while points remain, so the final values are written in the
                // same frame the loop ends.
                if (scorePuzzles != _foldScores)
                    yield return null;
                else
                    exit = true;
            }
            SoundManager.StopSound(this, "score_count", true);
            yield return new WaitForSeconds(0.3f);

            // The second stage counts time points, and the total continues from the fold points
            // already moved.
            var scoreTime = 0;
            exit = false;

            ScoresTitle.text = _titleStage1;
            ScoresTitleBack.text = _titleStage1;
            ScoresValue.text = _timeScores.ToString();
            ScoresValueBack.text = _timeScores.ToString();

            yield return new WaitForSeconds(0.3f);
            SoundManager.PlaySound(this, "score_count", true);

            while (!exit)
            {
                var scorePerframe = GetScores(Time.deltaTime);

                scorePerframe = scorePerframe <= (_timeScores - scoreTime)
                    ? scorePerframe
                    : _timeScores - scoreTime;
                scoreTime += (int) scorePerframe;
                ScoresValue.text = (_timeScores - scoreTime).ToString();
                ScoresValueBack.text = (_timeScores - scoreTime).ToString();
                TotalScoresValue.text = (scorePuzzles + scoreTime).ToString();
                TotalScoresValueBack.text = (scorePuzzles + scoreTime).ToString();
                if (scoreTime != _timeScores)
                    yield return null;
                else
                    exit = true;
            }

            yield return new WaitForSeconds(0.3f);

            // Now Remove second value
            ScoresTitle.text = _titleTotalScore;
            ScoresTitleBack.text = _titleTotalScore;

            // The title is centred and moved to (0, -50, 9) so it reads as the label of the
            // remaining total.
            ScoresTitle.anchor = TextAnchor.MiddleCenter;
            ScoresTitleBack.anchor = TextAnchor.MiddleCenter;

            ScoresTitle.transform.localPosition = new Vector3(0, -50, 9);

            // Only the title and the total stay visible after counting.
            ScoresValue.gameObject.SetActive(false);
            ScoresValueBack.gameObject.SetActive(false);
            SoundManager.StopSound(this, "score_count", true);
        }

        private IEnumerator StartFlyRainbow(ParticleSystem rainbow)
        {
            // The rainbow and all its children are moved into the layer named GUI so it draws with
            // the popup.
            Layers.SetLayerRecursively(rainbow.gameObject, LayerMask.NameToLayer("GUI"));
            FlyAnimation.playClip("Award_fly", false);

            while (FlyAnimation.isPlaying)
                yield return null;

            // Emission stops once the fly clip ends, and then the fireworks start.
            rainbow.Stop();

            StartCoroutine(Fireworks());
        }

        private IEnumerator Fireworks()
        {
            // The prefab needs a ParticleSystem on its root, because GetComponent on the instance
            // is used directly.
            var firework = Instantiate(FireworksPrefab) as GameObject;
            _fireworksInstance = firework.GetComponent<ParticleSystem>();
            _fireworksInstance.Play();
            // elpTime accumulates across all the waits below, so the five firework sounds play at
            // about 0, 0.7, 1, 2 and 2.5 s after spawn.
            var elpTime = 0.0f;

            SoundManager.PlaySound("firework");

            while (elpTime < 0.7f)
            {
                yield return null;
                elpTime += Time.deltaTime;
            }

            SoundManager.PlaySound("firework");

            while (elpTime < 1f)
            {
                yield return null;
                elpTime += Time.deltaTime;
            }

            SoundManager.PlaySound("firework");

            while (elpTime < 2f)
            {
                yield return null;
                elpTime += Time.deltaTime;
            }

            SoundManager.PlaySound("firework");

            while (elpTime < 2.5f)
            {
                yield return null;
                elpTime += Time.deltaTime;
            }

            SoundManager.PlaySound("firework");
        }

        private static int GetScores(float time)
        {
            // 500 points per second, truncated: 0.016 s gives 8 and 0.033 s gives 16. Frames
            // shorter than 0.002 s give 0.
            return (int) (500*time);
        }

        private void Share()
        {
            // LevelShare runs before the connectivity check, so it happens even when sharing is
            // then skipped.
            Sharing.LevelShare();
            if (!Utils.HasInternet(true))
                return;
            var title = LocaleManager.GetText("awards_fb_title");
            var message = LocaleManager.GetText("awards_fb_message");
            // The share text is the localized message followed by a fixed link on a new line.
            var link = string.Format("{0}\n{1}", message, "http://www.game.example");
            UM_ShareUtility.ShareMedia(title, link, ShareImage);
        }

        private void Restart()
        {
            // Restart asks the game to restart before closing, while NextLevel closes first and
            // then advances.
            BreakShow();
            TutorialCamera.instance.Active(false);
            GameManager.instance.OnRestart();
            Close();
        }

        private void NextLevel()
        {
            BreakShow();
            TutorialCamera.instance.Active(false);
            Close();
            GameManager.instance.OnNextLevel();
        }

        /// <summary>
        /// The hardware back button acts as NextLevel here.
        /// </summary>
        protected override void Back()
        {
            Debug.Log("Award back pressed!!!!");
            NextLevel();
        }

        private void ShowRewarded()
        {
            // The same refresh runs in both callbacks, so the button state is re-read however the
            // ad ends.
            Assets.Scripts.Common.PSDK.Rewarded.Show(true, false,
                finished => { UpdateRewardedVisibility(); },
                UpdateRewardedVisibility);
        }
    }
}
