/*
 * Popup listing per-chapter scores for one world at a time. Opened clones a record template under
 * each anchor, keeps each clone's score and chapter text meshes, hides the template and fills the
 * table. The next and previous buttons step the world index, wrapping over three worlds, and
 * refill the table from the saved world progress.
 */
using System.Collections.Generic;
using Assets.Scripts.Common.Etc;
using UnityEngine;
using Assets.Scripts.Gui.Popups.Common;

namespace Assets.Scripts.Gui.Popups
{
    /// <summary>
    /// Popup with scoring infotmation about all levels and worlds.
    /// </summary>
    public class Scoring : Popup
    {
        public TextMesh HeaderTextMesh;

        public GameObject SingleRecord;
        public Transform[] RecordsPositions;

        private TextMesh[] ChaptersTextMeshes;
        private TextMesh[] ScoreTextMeshes;

        private TextMeshScaler headerTextMeshScaler;

        /// <summary>
        /// Current world index, 0 on a new instance, changed only by SwitchWorld.
        /// </summary>
        private int _curWorld;

        public override void Opened(Dictionary<string, object> args)
        {
            headerTextMeshScaler = HeaderTextMesh.GetComponent<TextMeshScaler>();

            // UpdateAppearance writes all 20 slots and reads 20 world records, so RecordsPositions
            // is expected to hold 20 anchors.
            const int recordCount = 20;
            ScoreTextMeshes = new TextMesh[recordCount];
            ChaptersTextMeshes = new TextMesh[recordCount];

            for (int i = 0; i < RecordsPositions.Length; i++)
            {
                var record = Instantiate(SingleRecord, RecordsPositions[i].position, Quaternion.identity) as GameObject;
                record.name = string.Format("Record{0}", i + 1);
                // Each clone is parented to its anchor and zeroed locally so it sits exactly on
                // it.
                record.transform.parent = RecordsPositions[i];
                record.transform.localPosition = Vector3.zero;

                ScoreTextMeshes[i] = record.transform.FindChild("Score").GetComponent<TextMesh>();
                ChaptersTextMeshes[i] = record.transform.FindChild("Desc").GetComponent<TextMesh>();
            }

            // The template is hidden only after cloning, so the clones stay active.
            SingleRecord.SetActive(false);

            UpdateAppearance();
        }

        private void OnNext()
        {
            SwitchWorld(true);
        }

        private void OnPrev()
        {
            SwitchWorld(false);
        }

        private void SwitchWorld(bool isForward)
        {
            // Wraps both ways: forward from world 2 goes to 0, and back from 0 goes to 2.
            const int worldCount = 3;
            if (isForward)
            {
                if (_curWorld < worldCount - 1)
                {
                    _curWorld++;
                }
                else
                {
                    _curWorld = 0;
                }
            }
            else
            {
                if (_curWorld > 0)
                {
                    _curWorld--;
                }
                else
                {
                    _curWorld = worldCount - 1;
                }
            }

            UpdateAppearance();
        }

        private void UpdateAppearance()
        {
            var worldKey = string.Format("world_name{0}", _curWorld + 1);
            var worldName = LocaleManager.GetText(worldKey);
            var worldText = LocaleManager.GetText("world");
            HeaderTextMesh.text = string.Format("{0} {1}", worldName, worldText);

            var chaperText = LocaleManager.GetText("pause_chapter");
            for (int i = 0; i < ChaptersTextMeshes.Length; i++)
            {
                ChaptersTextMeshes[i].text = string.Format("{0} {1}", chaperText, i + 1);
            }

            var worldRecords = NonScriptableSingleton<GameProgress>.instance.GetWorldProgress(_curWorld);
            for (int i = 0; i < ScoreTextMeshes.Length; i++)
            {
                var score = worldRecords[i].score;
                // A score of 0 or less is shown as "---".
                ScoreTextMeshes[i].text = score > 0 ? score.ToString() : "---";
            }

            // The header character size is reset to the scaler's optimal size after each text
            // change.
            headerTextMeshScaler.CharSize = headerTextMeshScaler.OptimalCharSize;
        }
    }
}
