/*
 * Moves a butterfly between flowers: Fly takes the next flower from GetFlower, and Update steers
 * toward it until it is within 0.1 units, then lands and hands the flower to Pollinate.
 */
using UnityEngine;
using System;
using Lantevan;


public class Butterfly : Entity 
{ 
	

	private Character _activator;
	private string flap = "flap";
	int LANDED = 0;
	int FLYING = 1;

	public Flower flower;
	public Func<string,Flower> GetFlower;
	public Action<Flower> Pollinate;

#region  Inherited methods

	public override void Start()
	{
		base.Start();
		state = LANDED;
		activatable = true;
		activateRange = 0.3f;
		Listen("startle", Fly);

		flower = GetFlower(string.Empty);
		// Flying straight away sends the butterfly from its first flower toward a second one.
		Fly(null,null);
		depth = 101;
	}

	#endregion

	#region Member calls
	public void Fly(Entity e, object o) 
	{
		flower.gameObject.SetActive(true);
		Flower next = GetFlower(string.Empty);
		// With no free flower the butterfly stays on the one it has.
		if (next == null)
		{
			return;
		}
		flower = next;

		state = FLYING;
	}
	#endregion
	public override void Update()
	{
		base.Update();
		if (UnityEngine.Random.Range(0f,1f) < 0.05)
		{
			PlayAnim(flap);
		}

		if (state == LANDED)
		{
			
			return;
		}
		

		if (Vector2.Distance(position, (Vector2)flower.transform.position) < 0.1f)
		{
			state = LANDED;
			// Landing fixes rotation at π/2 rather than keeping the steering angle.
			rotation = Mathf.PI/2;
			Pollinate(flower);
			return;
		}

		

		MoveTowards(flower.transform.position,8f);
		RotateTowards(flower.transform.position,10);
	
	}

public override void Activate (Character character)
{
	base.Activate(character);

	character.JumpUp();

	Fly(character,null);
}
} 
