/*
 * Unifies character sizes across TextMeshScaler objects in the scene. It reruns whenever Seller
 * reports updated purchases or prices, since either can change text. Scalers are grouped by
 * SizeGroup. Group 0 means each scaler keeps its own optimal size, while every other group shrinks
 * all members to the group's smallest optimal size so their texts match.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Common.Shop;
using UnityEngine;

public class TextMeshScallerManager : Singleton<TextMeshScallerManager>
{
    private Dictionary<int, List<TextMeshScaler>> groupedScallers;

    private void Awake()
    {
        // The handlers are attached in Awake and removed in OnDestroy, so Seller holds no handlers
        // of a destroyed manager.
        Seller.PurchasesUpdated += UpdateTextSizeMulti;
        Seller.PriceUpdated += UpdateTextSizeMulti;
    }

    private void OnDestroy()
    {
        Seller.PriceUpdated -= UpdateTextSizeMulti;
        Seller.PurchasesUpdated -= UpdateTextSizeMulti;
    }

    public void UpdateTextSizeMulti()
    {
        // The grouping is rebuilt from a fresh scene search on each call, so scalers created or
        // destroyed since the last call are counted correctly.
        groupedScallers = new Dictionary<int, List<TextMeshScaler>>();
        var scallers = new List<TextMeshScaler>(FindObjectsOfType<TextMeshScaler>());

        foreach (var scaller in scallers)
        {
            int sizeGroup = scaller.SizeGroup;

            if (!groupedScallers.ContainsKey(sizeGroup))
                groupedScallers.Add(sizeGroup, new List<TextMeshScaler>());

            List<TextMeshScaler> currentList = groupedScallers[sizeGroup];
            currentList.Add(scaller);
        }

        foreach (var pair in groupedScallers)
        {
            int sizeGroup = pair.Key;
            List<TextMeshScaler> group = pair.Value;

            if (sizeGroup == 0)
            {
                foreach (var scaller in group)
                    scaller.CharSize = scaller.OptimalCharSize;
            }
            else
            {
                // For example, optimal sizes 0.8 and 1.0 in group 2 both become 0.8. A group
                // always has at least one member, so Min never sees an empty list.
                float minCharSize = group.Min(x => x.OptimalCharSize);
                foreach (var scaller in group)
                    scaller.CharSize = minCharSize;
            }
        }
    }
}
