/*
 * Swaps day/night materials on MaterialHolder components and makes the holders around an item
 * blink. AddMeterialHolder creates the list on first use; ChangeMaterial passes the level mode to
 * each added holder in the order they were added.
 */
using System.Collections.Generic;
using Assets.Scripts.Level.Objects;

namespace Assets.Scripts.Level
{
    public class LevelRenderer : CustomBehaviour
    {
        public List<MaterialHolder> MaterialHolders;

        public void AddMeterialHolder(MaterialHolder materialHolder)
        {
            if (MaterialHolders == null)
            {
                MaterialHolders = new List<MaterialHolder>();
            }
            MaterialHolders.Add(materialHolder);
        }

        public void ChangeMaterial(LevelMode levelMode)
        {
            foreach (var materialHolder in MaterialHolders)
            {
                materialHolder.SetMaterial(levelMode);
            }
        }

        public static void BlinkPaperpart(InteractiveItem item)
        {
            // The search starts at the item's parent, so siblings of the item and their children
            // blink too; a holder already blinking ignores the call.
            var materialHolders = item.transform.parent.gameObject.GetComponentsInChildren<MaterialHolder>();
            foreach (var materialHolder in materialHolders)
            {
                materialHolder.Blink();
            }
        }
    }
}
