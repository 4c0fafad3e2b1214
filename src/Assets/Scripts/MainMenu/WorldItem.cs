/*
 * Builds and drives one world's level map in the main menu. Configure stores the world number,
 * scans the child transforms for level anchors and their path dots, spawns a level prefab under
 * each anchor it finds, then hides the anchors, the dots and the model. UpdateProgress later
 * pushes saved progress into each spawned level item, and ShowLevelItems toggles anchors and dot
 * renderers together. Particle effects are touched only when the hardware level is not LOW.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Platforms.Platforms;


namespace Assets.Scripts.MainMenu
{
    public class WorldItem : CustomBehaviour
    {
        public Transform modelTransfom;
        public AnimationProxy animProxy;

        /// <summary>
        /// Holds the renderers of every dot found for every level, filled by ParseWorld, so
        /// ShowLevelItems can switch them all in one pass.
        /// </summary>
        private List<Renderer> pathDotsRend = new List<Renderer>();

        /// <summary>
        /// Indexed by level number minus one; a slot stays null when the world has no matching
        /// anchor.
        /// </summary>
        private Transform[] levelsTransforms;
        private LevelItem[] _levelItems;
        private int _worldNumber;

        /// <summary>
        /// Anchors are looked up as L01 to L20, so a world holds at most 20 levels.
        /// </summary>
        private const int LEVELS_COUNT = 20;
        /// <summary>
        /// For each level, dots numbered 01 up to 50 are searched, and the search stops at the
        /// first missing number.
        /// </summary>
        private const int MAX_DOTS_COUNT = 50;

        /// <summary>
        /// The private effect methods below index this array directly: 0 and 1 are played as
        /// fireworks, while 2 and 3 are fires that the fireworks stop. It therefore needs at least
        /// four entries when those methods run on a device above LOW.
        /// </summary>
        public GameObject[] particles;

        public LevelItem[] levelItems
        {
            get { return _levelItems; }
        }


        /// <summary>
        /// Must run before UpdateProgress, ShowLevelItems or UnblockLevelItems, since ParseWorld
        /// creates the arrays they read.
        /// </summary>
        public void Configure(int num)
        {
            _worldNumber = num;
            ParseWorld();
            ShowLevelItems(false);
            modelTransfom.gameObject.SetActive(false);
        }

        public void ShowParticles()
        {
            if (Platform.hardwareLevel != HardwareLevel.LOW)
            {
                for (int i = 0; i < particles.Length; i++)
                {
                    particles[i].SetActive(true);
                }
            }
        }

        public void HideParticles()
        {
            if (Platform.hardwareLevel != HardwareLevel.LOW)
            {
                for (int i = 0; i < particles.Length; i++)
                {
                    particles[i].SetActive(false);
                }
            }
        }

        private void ParseWorld()
        {
            // Both arrays are sized to LEVELS_COUNT up front, so an index maps directly to the
            // level number minus one.
            levelsTransforms = new Transform[LEVELS_COUNT];
            _levelItems = new LevelItem[LEVELS_COUNT];

            const string prefabsPath = "Prefabs/MainMenu/";

            var transforms = new List<Transform>();
            // GetComponentsInChildren without includeInactive returns only active objects, so
            // anchors or dots that are inactive at this point are not found.
            transforms.AddRange(gameObject.GetComponentsInChildren<Transform>());

            for (var i = 0; i < LEVELS_COUNT; i++)
            {
                const string levelPrefix = "L";
                // Example: i = 4 gives the name L05.
                string levelItemName = levelPrefix + (i + 1).ToString("D2");
                // List.Find returns the first match, so when names are duplicated the first one in
                // hierarchy order wins.
                Transform item = transforms.Find(x => x.name == levelItemName);

                if (item != null)
                {
                    levelsTransforms[i] = item;
                    string name = "LevelItem_" + (i + 1);
                    Vector3 pos = item.position;

                    // The same Resources prefab, Prefabs/MainMenu/level, is instantiated at each
                    // anchor's world position.
                    var levelItemGo =
                        Instantiate(Resources.Load(prefabsPath + "level"), pos, Quaternion.identity) as GameObject;
                    // Points the item's forward along the anchor's right axis, using the anchor's
                    // forward axis as its up direction.
                    levelItemGo.transform.LookAt(item.position + item.right, item.forward);
                    levelItemGo.transform.parent = item;
                    _levelItems[i] = levelItemGo.GetComponent<LevelItem>();
                    _levelItems[i].name = name;
                    // Setting the parent keeps the world scale by adjusting localScale; resetting
                    // it to one makes the item take on the anchor's scale instead.
                    _levelItems[i].transform.localScale = new Vector3(1, 1, 1);

                    #region Parse path dots

                    var levelDots = new List<Transform>();

                    const string dotPrefix = "DOT_";
                    // Example: level index 2 looks for DOT_03_01, DOT_03_02 and so on.
                    string dotPrefixName = dotPrefix + (i + 1).ToString("D2");

                    for (int j = 0; j < MAX_DOTS_COUNT; j++)
                    {
                        string dotPostfixName = "_" + (j + 1).ToString("D2");
                        Transform dotTransform =
                            transforms.Find(x => x.name == dotPrefixName + dotPostfixName);

                        if (dotTransform != null)
                        {
                            // The dot GameObjects are deactivated here, while ShowLevelItems only
                            // toggles their renderers.
                            dotTransform.gameObject.SetActive(false);
                            levelDots.Add(dotTransform);
                            pathDotsRend.Add(dotTransform.GetComponent<Renderer>());
                        }
                        else
                        {
                            // Numbering must be contiguous: a gap ends the dot list for this
                            // level.
                            break;
                        }
                    }

                    // A level with no dots gets no path set up.
                    if (levelDots.Count > 0)
                    {
                        _levelItems[i].SetupPath(levelDots);
                    }

                    #endregion
                }
            }
        }

        public void UpdateProgress()
        {
            // Each entry's index is used as the level index, so the progress array must not be
            // longer than LEVELS_COUNT.
            var progress = GameProgress.instance.GetWorldProgress(_worldNumber);

            for (int i = 0; i < progress.Length; i++)
            {
                var levelState = progress[i].levelState;
                var starsCount = GameProgress.StarCount(progress[i].score);
                SetLevelState(i, levelState, starsCount);
            }

            var openLevelNumber = GameProgress.instance.GetOpenLevelForWorld(_worldNumber);
            // A negative value means no level is open. Otherwise that level is forced to Opened
            // with zero stars after the loop, overriding whatever state the loop gave it.
            if (openLevelNumber >= 0)
            {
                SetLevelState(openLevelNumber, LevelState.Opened, 0);
            }
        }

        private void SetLevelState(int levelNum, LevelState state, int starsCount)
        {
            // Levels with no anchor have no item and are skipped.
            if (_levelItems[levelNum] != null)
            {
                _levelItems[levelNum].SetLevelState(state, _worldNumber, levelNum);
                _levelItems[levelNum].SetStarsCount(starsCount);

                // Only Skip shows the white info object; Closed hides both, while Opened and
                // Completed show the normal one. Every state labels the item with the one-based
                // level number, so index 0 shows 1.
                switch (state)
                {
                    case LevelState.Closed:
                        _levelItems[levelNum].levelInfo.SetActive(false);
                        _levelItems[levelNum].levelInfoWhite.SetActive(false);
                        _levelItems[levelNum].SetLevelNameGUI((levelNum + 1).ToString());
                        break;
                    case LevelState.Opened:
                        _levelItems[levelNum].levelInfo.SetActive(true);
                        _levelItems[levelNum].levelInfoWhite.SetActive(false);
                        _levelItems[levelNum].SetLevelNameGUI((levelNum + 1).ToString());
                        break;
                    case LevelState.Completed:
                        _levelItems[levelNum].levelInfo.SetActive(true);
                        _levelItems[levelNum].levelInfoWhite.SetActive(false);
                        _levelItems[levelNum].SetLevelNameGUI((levelNum + 1).ToString());
                        break;
                    case LevelState.Skip:
                        _levelItems[levelNum].levelInfo.SetActive(false);
                        _levelItems[levelNum].levelInfoWhite.SetActive(true);
                        _levelItems[levelNum].SetLevelNameGUI((levelNum + 1).ToString());
                        break;
                }
            }
        }

        public void ShowLevelItems(bool state)
        {
            foreach (Transform levelTransform in levelsTransforms)
            {
                if (levelTransform != null)
                {
                    levelTransform.gameObject.SetActive(state);
                }
            }

            // Dots are switched through their renderers, not their GameObjects.
            foreach (Renderer dotRend in pathDotsRend)
            {
                dotRend.enabled = state;
            }
        }

        /// <summary>
        /// Starts the fire at index 2, which FireworksFirst later stops while starting index 0.
        /// </summary>
        private void SetFireFirst()
        {
            if (Platform.hardwareLevel != HardwareLevel.LOW)
                particles[2].GetComponent<ParticleSystem>().Play();
        }

        private void SetFireSecond()
        {
            if (Platform.hardwareLevel != HardwareLevel.LOW)
                particles[3].GetComponent<ParticleSystem>().Play();
        }

        /// <summary>
        /// Plays the firework at index 0, stops the fire at index 2 and plays the matching 3D
        /// sound.
        /// </summary>
        private void FireworksFirst()
        {
            if (Platform.hardwareLevel != HardwareLevel.LOW)
            {
                particles[0].GetComponent<ParticleSystem>().Play();
                particles[2].GetComponent<ParticleSystem>().Stop();
                Sound3DController.instance.PlayFireworkFirst();
            }
        }

        /// <summary>
        /// Plays the firework at index 1, stops the fire at index 3 and plays the second firework
        /// sound.
        /// </summary>
        private void FireworksSecond()
        {
            if (Platform.hardwareLevel != HardwareLevel.LOW)
            {
                particles[1].GetComponent<ParticleSystem>().Play();
                particles[3].GetComponent<ParticleSystem>().Stop();
                Sound3DController.instance.PlayFireworkSecond();
            }
        }

        /// <summary>
        /// Levels without an anchor have a null slot and are skipped.
        /// </summary>
        public void UnblockLevelItems()
        {
            foreach (var level in _levelItems)
            {
                if (level != null)
                {
                    level.Unblock();
                }
            }
        }
    }
}
