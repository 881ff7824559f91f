/*
 * Animates a car from its speed field: wheels spin, the body bobs, and a looping engine sound
 * plays only while speed is positive. A tap turns it over when broken, boards when ready, and
 * otherwise beeps; Jump and Land make a short hop.
 */
using Lantevan;
using UnityEngine;
using System;
using Math = Lantevan.Math;

public class Car : Entity
{
	public GameObject[] wheels = new GameObject[4];
	public float speed = 0f;
	public float bodyBobRange = 0.015f;

	public GameObject body;
	public AudioClip beepBeepSFX;
	public AudioClip turnoverSFX;
	public AudioClip bonnetOpenSFX;
	public AudioClip engineSFX;
	public bool isBroken = false;
	public bool isReadyToBoard = false;
	public Action Board;
	public GameObject bonnet;
	AudioSource _audioSource;

	Vector2 _bodyStartPosition;

	public override void Start()
	{
		base.Start();

		OpenBonnet(false, true);

		if  (body != null)
		{
			_bodyStartPosition = ObjGetPosition(body);
		}

		foreach (GameObject g in wheels)
		{
			if (g != null) {
				ObjSetRotation(g, UnityEngine.Random.Range(0, 6.28318530718f));
			}
		}

		if(engineSFX != null){
			_audioSource = GetComponent<AudioSource>();

			if (_audioSource != null)
			{
				_audioSource.loop = true;
				_audioSource.volume = 0.2f;
				_audioSource.clip = engineSFX;
			}
		}
	}

	public override void Update()
	{
		base.Update();

		// Audio changes only when the playing state and speed > 0 disagree, so Play is not
		// restarted every frame.
		if ((_audioSource != null) && (speed>0 != _audioSource.isPlaying))
		{
			if (_audioSource.isPlaying)
			{
				_audioSource.Stop();
			}
			else
			{
				_audioSource.Play();
			}
		}


		foreach (GameObject g in wheels)
		{
			if (g != null) {
				ObjRotate(g, - speed * Time.deltaTime);
			}
		}

		if (body != null)
		{
			// The bob is added to the saved start position rather than accumulated, so the body
			// cannot drift.
			ObjSetPosition(body,_bodyStartPosition + new Vector2(0, Math.Osc(-bodyBobRange, bodyBobRange, Time.time*speed*0.5f)) );
		}
	}

	public override void InputDown(InputState input)
	{
		base.InputDown(input);

		// Being broken takes precedence over being ready to board.
		if (isBroken)
		{
			Turnover();
		}
		else if (isReadyToBoard)
		{
			Board();
		}
		else
		{
			Beep();
		}
	}

	public void Beep()
	{
		if (beepBeepSFX != null)
		{
			PlaySound(beepBeepSFX);
		}
	}

	public void Jump()
	{
		if (busy) {
			return;
		}
		
		Debug.Log("Jump");
		busy = true;
		// Rises 0.5 over 0.3 s; busy blocks a second jump until Land finishes.
		SetPosition(x, y + 0.5f, 0.3f, Ease.Out, 0f, Land);
	}
	
	void Land()
	{
		Debug.Log("Land");
		// Land always returns to y = -1.1, whatever height the jump began at.
		SetPosition(x, -1f - 0.1f, 0.3f, Ease.In, 0f, () =>
		{
			busy = false;
		});
	}

	public void OpenBonnet(bool value, bool silent = false)
	{
		if(bonnet == null) { return; }

		if (bonnetOpenSFX != null && silent == false)
		{
			PlaySound(bonnetOpenSFX);
		}

		bonnet.SetActive(value);
	}

	public void Turnover()
	{
		Debug.Log("Try to restart!");
		
		if (turnoverSFX != null)
		{
			PlaySound(turnoverSFX);
		}
	}

}
