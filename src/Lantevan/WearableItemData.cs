/*
 * An outfit item stored as a ScriptableObject with sprite, slot name, rotation and offset; Create
 * builds an instance whose rotation and offset default to zero.
 */
using System;
using UnityEngine;

namespace Lantevan {
	[Serializable]
	public class WearableItemData : ScriptableObject {
		
		public Sprite sprite;
		public string slot;
		public float rotation;
		public Vector2 offset;

        public static WearableItemData Create(Sprite sprite, string slot, float rotation = 0, Vector2 offset = default(Vector2)) {
			WearableItemData item = ScriptableObject.CreateInstance<WearableItemData>();
			item.sprite = sprite;
			item.slot = slot;
			item.offset = offset;
			item.rotation = rotation;
			return item;
		}

	}
}
