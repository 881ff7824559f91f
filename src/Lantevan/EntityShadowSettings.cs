using UnityEngine;
using System;

namespace Lantevan {
	/// <summary>
	/// How Scene.DrawEntityShadow draws an entity's shadow; a negative falloff or squash means the
	/// ShadowRenderer's default.
	/// </summary>
	[Serializable]
	public class EntityShadowSettings {
		public bool enabled;
		/// <summary>
		/// Follows the entity, offset turned with its rotation, instead of lying on the floor.
		/// </summary>
		public bool fixedDistance;
		public float size;
		public float falloff = -1;
		public float squash = -1;
		public Vector2 offset;
	}
}
