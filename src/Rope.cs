/*
 * Stretches and turns this object every frame so it spans the line between two points, each fixed
 * to a named bone on a Spine skeleton with an offset. Bones are looked up by name and retried each
 * frame until both are found.
 */
using UnityEngine;


class Rope : MonoBehaviour
{
	public Spine.Unity.SkeletonRenderer startSkeleton;
	public string startBoneName;
	public Vector2 startBoneOffset;
	private Spine.Bone _startBone;

	public Spine.Unity.SkeletonRenderer endSkeleton;
	public string endBoneName;
	public Vector2 endBoneOffset;
	private Spine.Bone _endBone;

	protected void Start()
	{
	}

	protected void LateUpdate()
	{
		if ( _startBone == null )
		{
			_startBone = startSkeleton.skeleton.FindBone (startBoneName);
		}

		if ( _endBone == null )
		{
			_endBone = endSkeleton.skeleton.FindBone( endBoneName);
		}

		if ( _startBone != null && _endBone != null )
		{
			Vector2 start = startSkeleton.transform.TransformPoint( new Vector2( _startBone.WorldX, _startBone.WorldY ) + startBoneOffset);
			Vector2 end = endSkeleton.transform.TransformPoint( new Vector2 (_endBone.WorldX, _endBone.WorldY ) + endBoneOffset );

			float distance = Vector2.Distance( start, end );
			// For example, a start of (0, 0) and an end of (3, 4) give an x scale of 5, a rotation
			// of about 53.13 degrees and a position of (1.5, 2).
			float rotation = Mathf.Atan2( end.y - start.y, end.x - start.x);
			transform.localScale = new Vector2 ( distance, transform.localScale.y);
			transform.eulerAngles = new Vector3 ( 0f, 0f, rotation * Mathf.Rad2Deg );
			transform.position = Vector2.Lerp( start, end, 0.5f );
		}
	}
}
