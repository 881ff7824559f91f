/*
 * Sets the entity's depth in LateUpdate from its y position, so lower entities get larger depth
 * values; ForceYForNextUpdate replaces that y for one frame only, and infinity means no override.
 */
using UnityEngine;

namespace Lantevan {
	[RequireComponent(typeof(Entity))]
	class EntityAutoDepthSort : MonoBehaviour {
		public int depthOffset;
		public int depthPerUnit = 100;
		
		Entity _entity;
		float _forceY = float.PositiveInfinity;

		public void Awake() {
			_entity = GetComponent<Entity>();
		}

		public void ForceYForNextUpdate(float y) {
			_forceY = y;
		}

		public void LateUpdate() {
			float y = float.IsInfinity(_forceY) ? _entity.position.y : _forceY;
			_forceY = float.PositiveInfinity;
			_entity.depth = depthOffset - (int)(y * depthPerUnit);
		}
	}
}
