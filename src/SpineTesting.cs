/*
 * Swaps a sprite onto a named Spine skeleton slot and plays a jump animation, for trying outfit
 * changes in isolation.
 */
using Spine;
using Spine.Unity;
using Spine.Unity.Modules;
using UnityEngine;

public class SpineTesting : MonoBehaviour
{
    public Sprite bodysprite;
    [SpineSlot("body", "", false)]
    public string bodySlot;
    Skeleton skeleton;

    void Start()
    {
        skeleton = this.GetComponent<SkeletonRenderer>().skeleton;
    }

    /// <summary>
    /// Needs Start to have cached the skeleton. Sets the new attachment's rotation (default -90
    /// degrees), recomputes its offset, then plays "jump" once on track 0.
    /// </summary>
    public void ChangeOutfit(string slot, Sprite sprite, float rotation = -90f)
    {
        var attachPoint = skeleton.AttachUnitySprite(slot, sprite, "Spine/Skeleton", true);
        attachPoint.Rotation = rotation;
        attachPoint.UpdateOffset();

        var stateComponent = this.GetComponent<SkeletonAnimation>();
        stateComponent.state.SetAnimation(0, "jump", false);
    }

    void Update()
    {
    }
}
