// Stand-in for Spine's Unity runtime (spine-unity): the skeleton components and the sprite attachment helper.
using UnityEngine;

namespace Spine.Unity {
	public delegate void UpdateBonesDelegate(ISkeletonAnimation animated);
	public interface ISkeletonAnimation {}

	public class SpineSlot : PropertyAttribute {
		public SpineSlot(string startsWith = "", string dataField = "", bool containsBoundingBoxes = false, bool includeNone = true) {}
	}

	[RequireComponent(typeof(MeshRenderer))]
	public class SkeletonRenderer : MonoBehaviour {
		public Skeleton skeleton;
	}

	/// <summary>Set up by the host with Initialize; advances its state each frame, then fires UpdateLocal.</summary>
	public class SkeletonAnimation : SkeletonRenderer, ISkeletonAnimation {
		public Spine.AnimationState state;
		public Skeleton Skeleton { get { return skeleton; } }
		public event UpdateBonesDelegate UpdateLocal;

		public void Initialize(SkeletonData data) {
			skeleton = new Skeleton(data);
			state = new Spine.AnimationState(data) { owner = name };
		}

		internal override void Cloned() { if (skeleton != null) Initialize(skeleton.Data); }

		void Update() {
			if (state == null) return;
			state.Update(Time.deltaTime);
			UpdateLocal?.Invoke(this);
		}
	}
}

namespace Spine.Unity.Modules {
	public static class SpriteAttachmentExtensions {
		// A sprite-sized region (in world units, centred on the sprite's pivot) named after the sprite, put into
		// the slot if the skeleton has it.
		public static RegionAttachment AttachUnitySprite(this Skeleton skeleton, string slotName, Sprite sprite, string shaderName = "Spine/Skeleton", bool applyPMA = true) {
			float u = sprite.pixelsPerUnit, w = sprite.rect.width, h = sprite.rect.height;
			var a = new RegionAttachment(sprite.name) { Width = w / u, Height = h / u,
				RegionOffsetX = (w / 2 - sprite.pivot.x) / u, RegionOffsetY = (h / 2 - sprite.pivot.y) / u };
			a.UpdateOffset();
			var slot = skeleton.FindSlot(slotName);
			if (slot != null) slot.attachment = a;
			return a;
		}
	}
}
