/*
 * Runs a flower through bud, growing, grown and exploding states. Pollinated starts growth from a
 * bud, and Update scales the petals each frame until they reach full size; ResetToFlower then lays
 * them out afresh. Tapping the flower or a petal when grown bursts it: the petals slide and fade
 * for three seconds, then it resets to a bud.
 */
using UnityEngine;
using System;
using Generate = Lantevan.Generate;
using System.Collections.Generic;
using Math = Lantevan.Math;
using Lantevan;


public class Flower : Entity 
{
	private Character _activator;


	public GameObject bud;
	public Func<string, GameObject> GetFlower;

	private string flap = "flap";
	private int BUD = 0;
	private int GROWING = 1;
	private float growAmount = 0f;
	private int GROWN = 2;
	private int EXPLODING = 3;
	/// <summary>
	/// Added once per frame while growing, so full size takes about 1 / 0.0015 ≈ 667 frames.
	/// </summary>
	private float growStep = 0.0015f;
	private Vector3 petalScale = new Vector3(1, 1, 1);

	public int orderInLayer;
	public AudioClip puffSFX;

	public List<Petal> _petals;
	#region  Inherited methods

	public override void Start()
	{
		base.Start();
		state = BUD;
		activateRange = 0f;
		
		ResetToFlower();

	}

	public  void ResetToBud()
	{
		Reset();
		growAmount = 0f;
		foreach( Petal p in _petals)
		{
			p.transform.localScale = Vector3.zero;
		}
	}

	public  void ResetToFlower()
	{
		Reset();
		state = GROWN;
		activatable = true;
		PetalsActive(true);
	}

	private void PetalsActive(bool arePetalsActive)
	{
		foreach(var p in _petals){
			if (p == null)
			{
				Debug.Break();
			}
			p.activatable = arePetalsActive;
			
			p.activateRange = (arePetalsActive) ? 0.1f: 0f;
			p.alpha = 1f;
		}
	}

	public  void Reset()
	{
		int p = 0;
		// Petals fan out from -30 degrees, each next one 50 lower: -30, -80, -130 and so on. The
		// Rose child is left out of the list and drawn one order above the petals.
		float trueAngle = -30;
		state = BUD;
		_petals.Clear();

		foreach (Transform t in transform)
		{
			t.localRotation = Quaternion.identity;

			

			t.position = transform.position;
			
			t.eulerAngles = new Vector3(0,0,trueAngle);
			t.Translate(0,0,0);

			if (t.name == "Rose")
			{
				t.gameObject.GetComponent<Renderer>().sortingOrder = orderInLayer + 1;
			}
			else
			{
				// The list is rebuilt from the children on each reset.
				_petals.Add(t.gameObject.GetComponent<Petal>());
				// Taps on a petal go through PetalActivated to Activate.
				_petals[p].Tapped = PetalActivated;
				_petals[p].depth = orderInLayer;
				PetalsActive(false);
				trueAngle = trueAngle - 50;
				p++;
			}
		}
	}

	#endregion

	
public override void InputDown(InputState input)
{
	Debug.Log(input.entity);
}
	public override void Update()
	{
		base.Update();
		
		if (state == GROWING)
		{
			Grow();
		}
		else if (state == GROWN)
		{
			return;
		}
		else if (state == EXPLODING)
		{
			Explode ();
		}
    }

	public void Grow()
	{
		state = GROWING;

		growAmount = growAmount + growStep;

			if (growAmount >= 1)
			{
				ResetToFlower();
			}


		foreach (Petal p in _petals)
		{
				p.transform.localScale = petalScale * growAmount;
		}
		
	}

	public void Explode()
	{
		if (timeInState >= 3)
		{
			ResetToBud();
		}

		foreach (Petal p in _petals)
		{
			if (p.transform.name == "Rose"){
				continue;
			}
			p.transform.Translate(-0.04f,0,0);
			// Alpha loses 0.02 per frame, reaching zero after 50 frames.
			p.alpha = p.alpha - 0.02f;

            
		}
	}

	public void Pollinated()
	{
		if (state == BUD)
		{
			Grow();
		}
	}

	public void PetalActivated(Character character)
	{
		Activate (character);
	}

public override void Activate (Character character)
{
	// Only a grown flower bursts, and petal activation is switched off so the burst cannot be
	// retriggered.
	if (state != GROWN) { return; }

	base.Activate(character);

	character.JumpUp();
	PlaySound(puffSFX);
	state = EXPLODING;

	PetalsActive(false);
}
} 
