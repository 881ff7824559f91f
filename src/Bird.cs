/*
 * Drives a bird that sits on a perch object, hiding that perch while it occupies it and snapping
 * to it each frame unless busy. Startle, activation or a mission update swaps perches and plays a
 * scripted flight, with GetPerch and BirdMissionUpdate choosing the targets. Loop flies one circle
 * in a second and then calls its callback. The busy flag, set while squawking or flying, is what
 * keeps Update from pulling the bird back onto its perch.
 */
using UnityEngine;
using System;
using Generate = Lantevan.Generate;
using Math = Lantevan.Math;
using Lantevan;

class BirdAnim
{
	public static readonly string Idle = "idle";
	public static readonly string Flap = "flap";
	public static readonly string Squawk = "squawk";
	public static readonly string Blink = "blink";
	public static readonly string Peck = "peck";
	public static readonly string Fly = "fly";
}

public class Bird : Entity 
{ 
	public AudioClip squawkSFX;
	public AudioClip flapSFX;
	public AudioClip peckSFX;

	public GameObject perch;
	public bool perchingBird = true;
	
	public Func<string, GameObject> GetPerch;
	public Func<string, GameObject> BirdMissionUpdate;
	public Action Complete;
	public Action finishedLoop;

	private Character _activator;
	private Vector2 _loopCentre;

	public const int IDLE = 0;
	public const int IN_MISSION = 1;
	public const int LOOPING = 2;

#region  Inherited methods

	public override void Start()
	{
		base.Start();
		activatable = true;
		activateRange = 0.3f;
		Listen("startle", Startle);
		Listen ("talk", Squawk);

		if (perchingBird == true)
		{
			// With no perch assigned in the editor, GetPerch is asked with an empty name, so that
			// delegate must be set before Start runs.
			perch= (perch == null) ? GetPerch(string.Empty) : perch;
			if (perch != null) {
				perch.SetActive(false);
			}
			depth= -10;
		}
	}

#endregion

#region Member calls
	public void InMission(bool value)
	{
		state = value ?  IN_MISSION : IDLE;
	}


	public void Squawk(Entity e, object o)
	{
		busy = true;
		PlayAnim(BirdAnim.Squawk, false,EndAnimation);
		SquawkNoise();
	}

	public void SquawkNoise()
	{
		if (squawkSFX != null)
		{
			PlaySound(squawkSFX);
		}
	}

	public void Loop(Action finishedLoop = null)
	{
		state = LOOPING;
		PlaySound(flapSFX);
		// The centre sits 1.5 below the bird, equal to the loop radius, so at time zero the offset
		// (sin 0, cos 0) × 1.5 = (0, 1.5) leaves the bird exactly where it started.
		_loopCentre = new Vector2 (x,y - 1.5f);	
		this.finishedLoop = finishedLoop;
	}

	protected override void AnimComplete(string anim)
	{
		base.AnimComplete(anim);
		if (anim == BirdAnim.Peck)
		{
			PlaySound(peckSFX);
		}
	}

#endregion

#region Events
	public void Startle(Entity e, object o)
	{
		string startingPerch = (perch != null) ? perch.name : null;
		FlyToPerch(GetPerch(startingPerch));		
	}

	public void FlyToPerch(GameObject newPerch)
	{	if (!perchingBird) return;

		// Busy stays set until the final landing step, so Update does not drag the bird onto the
		// new perch mid-flight.
		busy = true;
		GameObject oldPerch = perch;
		perch = newPerch;
		perch.SetActive(false);
		if (oldPerch != null)
		{
			oldPerch.SetActive(true);
			if (oldPerch.name == "perch on Daddy")
				Broadcast("stopped pecking");
		}

		FaceTowards(perch.transform.position.x);
		var flyScript = new Script().SetBusy(true)
		.PlayAnim(BirdAnim.Flap).PlaySound(flapSFX).Anim(1.5f).Position(perch.transform.position.x, perch.transform.position.y)
		.Wait(0.75f).Run(() => {
			// Depth is switched halfway through the 1.5 s flight, picking the layer the bird lands
			// in by the perch's name.
			if (perch.name.Contains("PerchLocation"))depth = -10;
			if (perch.name == "perch on plane") depth = 10;
			if (perch.name == "perch on Daddy")depth = -1;
		})
		.Wait(0.75f).PlayAnim(BirdAnim.Idle).SetBusy(false)
		.Run(() => 
		{
			if (perch.name == "perch on Daddy") {
				PlayAnim(BirdAnim.Squawk);
				PlaySound(squawkSFX);
				Broadcast("pecking");
				depth = -1;
			}
			if (perch.name == "perch on Pedro")
			{Complete();}
			busy = false;
		});
		Run(flyScript);
	}

	public void FaceTowards(float x)
	{
		flipX = position.x > x;
	}

	public void EndAnimation(string animName)
	{
		busy = false;
	}
#endregion



	public override void Update()
	{
		base.Update();

		if (perchingBird == true)
		{
			if (perch != null && !busy)
			{
				transform.position = perch.transform.position;
			}

			if (perch != null && perch.name == "perch on Daddy")
			{
				if (!busy && UnityEngine.Random.Range(0f,1f) <= 0.005f)
				{
					Squawk(this,null);
				}   
			}
		}

		// AI behaviour
		if (_activator != null && !busy)
		{
			FaceTowards(_activator.position.x);
		}

		if (state == LOOPING)
		{
			float tS = 1.0f;
			if (timeInState > tS) {
				if (finishedLoop != null) finishedLoop();
				state = IDLE;
			}
			else {
				// One full turn per tS seconds, and d mirrors x so a flipped bird circles the
				// other way. At timeInState 0.25 the angle is π/2, giving x = ±1.5 and y = 0,
				// level with the centre.
				float a = 6.28318530718f / tS;
				float r = 1.5f;
				float d = (flipX ? -1 : 1);
				float x = Mathf.Sin( timeInState  * a * d)* r;
				float y = Mathf.Cos( timeInState  * a )* r;
				base.SetPosition(new Vector2(_loopCentre.x + x, _loopCentre.y + y));
				SetRotation(timeInState * a * -d);
			}
		}
	}

	public override void Activate (Character character)
	{
		base.Activate(character);

		character.JumpUp();

		if (state == IN_MISSION)
		{
			EvdavioWorldApp.audio.Poke();
			// A null answer means there is no mission perch, and the bird just startles to
			// whatever GetPerch picks.
			GameObject gotoPerch = BirdMissionUpdate(null);
			if (gotoPerch != null){
				FlyToPerch(gotoPerch);
			}
			else {
				Startle (character, null);
			}
		}
		else {
			Startle(character, null);	
		}
	}
} 
