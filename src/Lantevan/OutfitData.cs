/*
 * Asset data for one outfit: the wearable items it is made of and its icon.
 */
using System;
using UnityEngine;

namespace Lantevan {
	[Serializable]
	public class OutfitData : ScriptableObject {
		public WearableItemData[] items;
		public Sprite icon;
	}
}
