using Assets.Scripts.Gui.Screens;
using Eon.Gui;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    public class ScreenTests : WorldTest
    {
        public override void Dispose()
        {
            Views.EndScene();
            base.Dispose();
        }

        /// <summary>
        /// Built inactive so the scaler starts only after its text, renderer, rect width and size
        /// group are set.
        /// </summary>
        private static TextMeshScaler Scaler(string text, float rectWidth, int group)
        {
            var go = new GameObject(text);
            go.SetActive(false);
            go.AddComponent<TextMesh>().text = text;
            go.AddComponent<MeshRenderer>();
            var scaler = go.AddComponent<TextMeshScaler>();
            go.GetComponent<RectTransform>().rect = new Rect(0f, 0f, rectWidth, 1f);
            scaler.SizeGroup = group;
            go.SetActive(true);
            return scaler;
        }

        [Fact]
        public void TextSizes_FitTheirRects_AGroupTakesItsSmallestSize()
        {
            var manager = new GameObject("Gui").AddComponent<TextMeshScallerManager>();
            // Ten characters half a unit wide at size 1: 5 units, in rects 2 and 4 units wide.
            var narrow = Scaler("0123456789", 2f, 1);
            var wide = Scaler("0123456789", 4f, 1);
            var alone = Scaler("0123456789", 4f, 0);
            var fits = Scaler("0123", 4f, 0);

            // A single pass of the manager sizes every scaler.
            manager.UpdateTextSizeMulti();

            // Shrunk in steps of 0.015 until the text fits its rect, and no step further.
            Assert.InRange(narrow.GetComponent<MeshRenderer>().bounds.size.x, 2f - 0.08f, 2f);
            // wide would fit at a larger size, but it shares narrow's smaller size because both
            // are in group 1.
            Assert.Equal(narrow.CharSize, wide.CharSize);
            // alone sits in group 0, yet it shrinks on its own and does not follow fits, which
            // shares that group number.
            Assert.InRange(alone.GetComponent<MeshRenderer>().bounds.size.x, 4f - 0.08f, 4f);
            // Four half-unit characters make 2 units, which already fit in 4, so the size stays 1.
            Assert.Equal(1f, fits.CharSize);
        }

        /// <summary>An orthographic GUI camera, half a view 5 units high (and 5 * 1280 / 720 wide).</summary>
        private static void GuiCamera()
        {
            var camera = new GameObject("GuiCamera");
            camera.SetActive(false);
            var cam = camera.AddComponent<Camera>();
            cam.orthographic = true;
            cam.orthographicSize = 5f;
            // The holder is added before activation so that it marks a configured orthographic
            // camera.
            camera.AddComponent<GuiCameraHolder>();
            camera.SetActive(true);
        }

        [Theory]
        [InlineData(Side.TopRight, 0f, 1f, 1f)]
        [InlineData(Side.BottomLeft, 0.25f, -0.5f, -1f)]
        [InlineData(Side.Center, 0f, 0f, 0f)]
        public void Button_AnchorsToTheGuiCamerasEdge(Side side, float offsetX, float expectedX, float expectedY)
        {
            GuiCamera();
            var button = Views.Button(null, "Button");
            // Expected positions are in half-view units. BottomLeft with an x offset of 0.25 lands
            // at -0.5, a quarter of the full width in from the left edge.
            button.anchor = new AnchorSetup { side = side, relativeOffset = new Vector2(offsetX, 0f) };

            // One frame lets the button place itself against the camera.
            Engine.Step();

            // Half the view is 5 units high and 5 * 1280 / 720 units wide.
            var halfWidth = 5f * 1280f / 720f;
            Assert.Equal(expectedX * halfWidth, button.transform.position.x, 3);
            Assert.Equal(expectedY * 5f, button.transform.position.y, 3);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Dummy_FollowsTheGuiCamerasEdgeEachFrame_KeepingItsHeightIfAsked(bool useSetupHeight)
        {
            GuiCamera();
            var dummy = new GameObject("Dummy").AddComponent<AnchhoredDummy>();
            dummy.anchor = new AnchorSetup { side = Side.TopRight };
            dummy.useSetupHeight = useSetupHeight;
            // The starting height of 2 is kept only when useSetupHeight is set; otherwise the
            // dummy moves to the top edge at 5.
            dummy.transform.position = new Vector3(0f, 2f, 0f);

            Engine.Step();

            // x always follows the right edge, whatever the height setting.
            Assert.Equal(5f * 1280f / 720f, dummy.transform.position.x, 3);
            Assert.Equal(useSetupHeight ? 2f : 5f, dummy.transform.position.y, 3);
        }

        /// <summary>The level scene's screen before a level (and so its tutorial manager) is there.</summary>
        [Fact]
        public void GameScreen_HidesAndShowsItsUI_WithoutATutorialManager()
        {
            var go = new GameObject("GameScreen");
            go.SetActive(false);
            var screen = go.AddComponent<GameScreen>();
            // FillViews gives the screen its pause button and gem counter; no TutorialManager
            // exists in this scene.
            LevelBuilder.FillViews(screen, go.transform);
            go.SetActive(true);

            screen.HideUI();

            Assert.False(screen.pauseButton.gameObject.activeSelf);

            screen.ShowUI();

            Assert.True(screen.pauseButton.gameObject.activeSelf);
            Assert.True(screen.GemCounter.gameObject.activeSelf);
        }
    }
}
