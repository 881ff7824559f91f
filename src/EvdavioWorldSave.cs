/*
 * Keeps per-world progress: the last destination, a narration switch, a list of distinct visited
 * locations, and an outfit made of WearableItemData copies that this object creates and destroys
 * itself.
 */
using System;
using System.Collections.Generic;
using Lantevan;
using UnityEngine;

public class EvdavioWorldSave
{
    public string lastDestinationId;
    public bool narrationEnabled = true;

    List<string> _visitedLocations = new List<string>();

    public int visitedLocationsCount { get { return _visitedLocations.Count; } }

    public void AddVisitedLocation(string location)
    {
        // Duplicates are ignored, so visitedLocationsCount counts distinct locations.
        if (_visitedLocations.IndexOf(location) == -1)
        {
            _visitedLocations.Add(location);
        }
    }

    List<WearableItemData> _evdavioOutfit = new List<WearableItemData>();

    public List<WearableItemData> evdavioOutfit
    {
        get { return _evdavioOutfit; }
        // Reconciles by name, e.g. [Hat, Scarf] set to [Scarf, Boots] destroys Hat, keeps the
        // existing Scarf in place and appends a fresh Boots clone.
        set {
            List<int> sharedItemsIndices = new List<int>();
            // Walks backwards so RemoveAt never shifts an index still to be visited.
            for (int i = _evdavioOutfit.Count - 1; i > -1; i--)
            {
                WearableItemData existing = _evdavioOutfit[i];
                int matchingValueIndex = value.FindIndex((WearableItemData item) => {
                    return item.name == existing.name;
                });

                // remove item if not found in new outfit
                if (matchingValueIndex == -1)
                {
                    _evdavioOutfit.RemoveAt(i);
                    UnityEngine.Object.Destroy(existing);
                } else {
                    sharedItemsIndices.Add(matchingValueIndex);   
                } 
            }

            for (int i = 0; i < value.Count; i++) {
                if (sharedItemsIndices.IndexOf(i) == -1)
                {
                    WearableItemData clone = UnityEngine.Object.Instantiate(value[i]);
                    // Instantiate renames the copy, and matching relies on names, so the source
                    // name is restored.
                    clone.name = value[i].name;
                    _evdavioOutfit.Add(clone);
                }
            }
        }
    }
}
