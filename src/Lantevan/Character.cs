using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Spine;
using Spine.Unity;
using Spine.Unity.Modules;
using System;

namespace Lantevan {
	public class Character : Entity {
		bool _isWalking = false;
		Action<Character> _waypointOnComplete;
		float _waypointTravelSpeed;
		float _waypointDeadzone;

		public bool autoWalk = true;
		/// <summary>
		/// An infinite x marks that there is no waypoint; walking and completion checks test for
		/// it.
		/// </summary>
		Vector2 _waypoint = new Vector2(float.PositiveInfinity, 0);

		public float defaultWalkSpeed = 10;

		bool wearingShoes = false;

		public WearableItemData seatbelt;

		public List<WearableItemData> defaultWornItems;
		List<WearableItemData> _wornItems = new List<WearableItemData>();
		public List<WearableItemData> wornItems {
			get { return _wornItems; }
		}

		Bone backFoot;
		Bone frontFoot;
		
		public override void Start () {
			base.Start ();

			//Set initial worn items
			Wear(defaultWornItems, true);

			SetWearingShoes(wearingShoes);
		}

		public void SetWearingShoes(bool value){
			if(value){
				var skeletonAnim = GetComponent<SkeletonAnimation>();
				if (skeletonAnim == null){
					return;
				}
				wearingShoes = true;

				Skeleton skeleton = skeletonAnim.Skeleton;
				backFoot = skeleton.FindBone("back foot");
				frontFoot = skeleton.FindBone("front foot");
				// While shoes are worn both foot bones are forced to -90 degrees on each local
				// skeleton update; the handler is removed first so it is added only once.
				skeletonAnim.UpdateLocal -= UpdateFeet;
				skeletonAnim.UpdateLocal += UpdateFeet;
			}else{
				wearingShoes = false;
				var skeletonAnim = GetComponent<SkeletonAnimation>();
				// Assumes a SkeletonAnimation is present when removing shoes.
				skeletonAnim.UpdateLocal -= UpdateFeet;
			}
		}

		public bool IsWearingShoes(){
			return wearingShoes;
		}

		public override void Update ()
		{
			base.Update ();

			//Waypoint complete?
			if (_waypointOnComplete != null && float.IsInfinity(_waypoint.x)) {
				var onComplete = _waypointOnComplete;
				_waypointOnComplete = null;

				onComplete(this);
			}
		}

		void UpdateFeet(Spine.Unity.ISkeletonAnimation s){
			backFoot.Rotation = -90f; 
			frontFoot.Rotation = -90f; 
		}


		protected override void ApplyVelocity (Vector2 value) {
			//Walk toward waypoint?
			var grounded = _grounded || !gravity;
			var goalReached = false;
			// Walking toward a waypoint only happens when grounded or when gravity is off.
			var walking = !float.IsInfinity(_waypoint.x) && grounded;
			var precheckToWaypoint = new Vector2();

			if (walking) {
				goalReached = WalkTowards(_waypoint, _waypointTravelSpeed, _waypointDeadzone);

				if (!goalReached)
					precheckToWaypoint = _waypoint - worldPosition;
			}

			base.ApplyVelocity(velocity);

			//Walking and goal not reached? check if we've stepped past it
			if (walking) {
				if (!goalReached) {
					var toWaypoint = _waypoint - worldPosition;
					// A sign change of the offset to the waypoint between before and after the
					// move means the step overshot it; with gravity only x must cross.
					goalReached = ((precheckToWaypoint.x < 0) != (toWaypoint.x < 0)) && (gravity || (precheckToWaypoint.y < 0) != (toWaypoint.y < 0));
					
					//Move to waypoint
					if (goalReached) {
						// Snap onto the waypoint after an overshoot, keeping current height under
						// gravity.
						worldPosition = new Vector2(_waypoint.x, gravity ? worldPosition.y : _waypoint.y);
					}
				}

				//Clear goal once reached
				if (goalReached) {
					_waypoint.x = float.PositiveInfinity;
					// Keeps vertical velocity under gravity so a jump or fall continues when the
					// goal is reached.
					SetVelocity(0, gravity ? velocity.y : 0);
				}
			}


			//Check if we should play walk or idle animations on the ground
			if (grounded && autoWalk) {
				//Set direction and play
				if (velocity.x != 0) {
					flipX = velocity.x > 0;
					if (!_isWalking) {
						PlayAnim(CharacterAnim.Run, true);
						_isWalking = true;
					}
				} else {
					//Return to idle animation (if currently playing a walk)
					if (_isWalking) {
						if (currentAnimation == CharacterAnim.Run)
							PlayAnim(CharacterAnim.Idle, true);
						
						_isWalking = false;
					}
				}
			}
		}

		/// <summary>
		/// Walks towards the specified point and velocity.
		/// </summary>
		/// <returns><c>true</c>, if close enough to point, <c>false</c> otherwise.</returns>
		/// <param name="point">Point.</param>
		/// <param name="speed">Speed.</param>
		/// <param name="deadZone">Dead zone.</param>
		public bool WalkTowards(Vector2 point, float speed, float deadZone) {
			//Only walk if on the ground
			if (_grounded || !gravity) {
				float x = point.x - worldPosition.x;
				// Colliding characters only steer horizontally.
				float y = collides ? 0 : (point.y - worldPosition.y);
				float d2 = (x * x + y * y);

				//Enough to be considered "on point" ?
				if (d2 > deadZone * deadZone) {
					SetVelocity(x, y);
					velocity.Normalize();
					velocity *= speed;
					return false;
				}
				else {
					//Prevent us falling through the floor even if jumping with a goal at the same height
					SetVelocity(0, gravity ? velocity.y : 0);

					return true;
				}
			}
			
			return false;
		}

		public virtual void WalkTo(Vector2 point, float speed = 0, float deadZone = 0, Action<Character> onComplete = null) {
			if (speed <= 0)
				speed = defaultWalkSpeed;
			
			if (deadZone <= 0)
				deadZone = 0.2f;
			
			_waypoint = point;
			_waypointTravelSpeed = speed;
			_waypointDeadzone = deadZone;
			
			_waypointOnComplete = onComplete;
		}

		public virtual Promise<Character> WalkToPromise(Vector2 point, float speed = 0, float deadZone = 0) {
			var promise = new Promise<Character>();

			WalkTo(point, speed, deadZone, (c) => { promise.Resolve(c);});

			return promise;
		}

		public virtual void StopWalking() {
			_waypoint.x = float.PositiveInfinity;
			SetVelocity(0, 0);
		}

		public void Face(float x){
			// flipX true means facing right, matching velocity.x > 0 in ApplyVelocity.
			if ((position.x < x && !flipX) || (position.x > x && flipX)){
				Turn ();			
			}
		}

		public void Turn(){
			flipX = !flipX;
		}

		public void EndAnimation(string animName){
			busy = false;
		}
		
		public void RemoveSeatbelt() {
			RemoveAttachmentFromSlot("on body");
		}

		public void RemoveAttachmentFromSlot(string slotName) {
			var renderer = GetComponent<SkeletonRenderer>();
			//Wait for renderer and skeleton to exist
			if (renderer == null || renderer.skeleton == null) {
				return;
			}

			var slot = renderer.skeleton.FindSlot(slotName);
			
			if (slot != null) {
				slot.attachment = null;
			}
		}

		void ResetAppearance() {
			var renderer = GetComponent<SkeletonRenderer>();
			//Wait for renderer and skeleton to exist
			if (renderer == null || renderer.skeleton == null) {
				return;
			}

			var skin = renderer.skeleton.skin;
			//Don't have a skin set??
			if (skin == null)
				return;

			// Restores each worn slot to the skin's first attachment for that slot, or clears it,
			// then forgets all worn items.
			var attachments = new List<Attachment> ();
			foreach (var item in _wornItems) {
				attachments.Clear ();
				var slot = renderer.skeleton.FindSlot (item.slot);
				if (slot != null) {
					skin.FindAttachmentsForSlot (slot.data.Index, attachments);
					slot.attachment = attachments.Count > 0 ? attachments [0] : null;
				}
			}

			_wornItems.Clear ();
		}

		public void Wear(WearableItemData item) {
			if (item == null)
				return;

			var renderer = GetComponent<SkeletonRenderer>();
			//Wait for renderer and skeleton to exist
			if (renderer == null || renderer.skeleton == null) {
				return;
			}

			//Wear in the skeleton
			var sprite = item.sprite;
			if (sprite != null) {
				//Remove existing item from that slot and add new one
				_wornItems.RemoveAll((existing) => { return existing.slot == item.slot; });
				if (_wornItems.IndexOf(item) == -1) //Just don't add it twice
					_wornItems.Add(item);

				var attachment = renderer.skeleton.AttachUnitySprite(item.slot, sprite, "Spine/Skeleton");
				// Item rotation is offset by -90 degrees; item offset is in sprite pixels,
				// converted to world units here.
				attachment.Rotation = item.rotation - 90;

				attachment.RegionOffsetX += item.offset.x / sprite.pixelsPerUnit;
				attachment.RegionOffsetY += item.offset.y / sprite.pixelsPerUnit;
				attachment.UpdateOffset();

				// Any slot name containing "foot" turns on the shoe foot pose.
				if(item.slot.Contains("foot")){
					SetWearingShoes(true);
				}

			}
		}
		
		public void Wear(IEnumerable<WearableItemData> items, bool append = false) {
			//Reset unless appending
			if (!append) {
				ResetAppearance();
			}
			
			if (items == null)
				return;
			
			foreach (var item in items) {
				Wear(item);
			}
		}
		public void WearSeatBelt(){
			if (seatbelt == null)
				return;
			
			Wear(seatbelt);
		}


		public void JumpUp(){
			if (busy)
				return;

			PlayAnim(CharacterAnim.JumpReachFail);
			
		}
	}
}
