/*
 * Defines the hiding monkey that has to be found three times, plus the animation names it plays.
 * While HIDING or PEEKING, Update switches between the two once timeInState reaches hideTime,
 * sliding 2 units along the monkey's local up axis. Each activation counts a find: below
 * findCountGoal it calls Found and moves to another hide picked through GetHide. At the goal it
 * calls Complete and jumps to the hang position, where LandAtHangPosition resets state and the
 * count. JungleScene supplies GetHide, Found and Complete.
 */
using System;
using UnityEngine;
using Lantevan;

internal class MonkeyAnim {
	
	public static readonly string Idle			= "idle";
	public static readonly string Run			= "run";
	public static readonly string Jump			= "jump";
	public static readonly string Hang			= "hang";
	public static readonly string Swing		= "swing";
	public static readonly string HangToIdle	= "hang-to-idle";
	public static readonly string HangToJump	= "hang-to-jump";
	public static readonly string Hide			= "hide";
	public static readonly string Tapped	= "tapped";
}

public class Monkey : Entity  {

	public AudioClip monkeySFX;
	
	public Func<string, GameObject> GetHide;
	public Action Found;
	public Action Complete;
	
	public Transform hangPosition;

	private Character _activator;
	
	/// <summary>
	/// Values of state. JungleScene.ShowMonkey also writes 0 from outside.
	/// </summary>
	private int IDLE = 0;
	private int HIDING = 1;
	private int PEEKING = 2;
	public float hideTime = 3;
	
	private GameObject hide;
	
	private int findCountGoal = 3;
	private int foundCount = 0;

	//Monkey swings across the levels
	
	public override void Start() {
		
		base.Start();
		//Get Hang Position
		hangPosition = GameObject.Find ("MonkeyHangPosition").transform;
	}
	
	//Runs Right Left
	public void Run (Entity e, System.Object o) {
		// Runs 10 units right over 1.25 seconds. EndAnimation returns to Idle when the run
		// animation ends.
		PlayAnim(MonkeyAnim.Run, true , EndAnimation);
		SetPosition(position+Vector2.right*10, 1.25f);
	}
	
	public void JumpFromIdle (Entity e, System.Object o) {
		Script jumpScript = new Script ()
		.SetBusy(true)
		.PlayAnim(MonkeyAnim.Jump, false)
		.Wait (0)
		.Append(LandAtHangPosition());
		Run (jumpScript);
	}
	
	public Script JumpFromHang() {
		return new Script()
		.PlayAnim(MonkeyAnim.HangToJump, false)
		.Wait (0);
	}
	
	/// <summary>
	/// Starts 5 units above the hang point and drops to 4 units below it over 0.3 seconds while
	/// hanging, then swings. It ends with state IDLE and foundCount 0, so finding starts over.
	/// </summary>
	public Script LandAtHangPosition() {
		return new Script ()
		.SetBusy(true)
		.Position (hangPosition.position.x, hangPosition.position.y+5f)
		.PlayAnim (MonkeyAnim.Hang, false)
		.Run (()=> {
			depth = -1; transform.localScale = new Vector3 (1.5f, 1.5f, 1f);
		})
		.Anim (0.3f)
		.Position(hangPosition.position.x,hangPosition.position.y-4.0f)
		.Wait (0f)
		.PlayAnim(MonkeyAnim.Swing, true)
		.Run (()=>{
			state = IDLE;
			foundCount = 0;
		})
		.SetBusy(false);
	}
	
	public void EndAnimation(string animName) {
		PlayAnim (MonkeyAnim.Idle, false);
	}
	
	
	public override void Update () {
		base.Update ();
		
		if(timeInState >= hideTime){
			if(state == HIDING) {
				Peek();
			}
			else if (state == PEEKING) {
				Hide();	
			}
		}
	}
	
	public void Tapped() {
		Hide(true);
		PlaySound(monkeySFX);
	}
	
	public void Hide(bool tapped = false){
		if(tapped){
			PlayAnim(MonkeyAnim.Tapped, false);
		}else{
			PlayAnim(MonkeyAnim.Hide, false);
		}
		// The offset is 2 units along the local up axis. At z = 0 it is (0, 2), so Hide moves down
		// 2 and Peek moves up 2. At z = 90 it is (-2, 0).
		float degToRad = Mathf.PI / 180;
		Vector2 offset = new Vector2(-Mathf.Sin(transform.eulerAngles.z*degToRad),
										Mathf.Cos(transform.eulerAngles.z*degToRad))*2;
		
		SetPosition(position - offset, 0.2f);
		state = HIDING;
	}
	
	public void Peek(){
		alpha = 1f;
		PlayAnim(MonkeyAnim.Hide, false);
		float degToRad = Mathf.PI / 180;
		Vector2 offset = new Vector2(-Mathf.Sin(transform.eulerAngles.z*degToRad),
										Mathf.Cos(transform.eulerAngles.z*degToRad))*2;
		
		SetPosition(position + offset, 0.2f);
		state = PEEKING;
	}
	
	public void MoveToHide() {
		// The monkey stays invisible at the new hide until Peek sets alpha back to 1.
		alpha = 0.0f;
		
		// Passes the current hide's name so GetHide picks a different one.
		string exception = (hide != null) ? hide.name : string.Empty;
		
		hide = GetHide(exception);
		position = hide.transform.position;
		
		depth = (hide.name == "MonkeyHide (1)") ? 90 : -85;
		
		state = HIDING;
		
		rotation = 0;
		
		PlayAnim(MonkeyAnim.Hide, false);
	}
	
	public override void Activate(Character character) {
		
		base.Activate (character);
		
		// Monkeys switched off by the scene ignore activation after the base call.
		if(!activatable) {
			return;
		}

		Script script = new Script ()
		.SetBusy (true)
		.Run (()=>{
			character.JumpUp ();
		});
		
		// Appended last on every path, so the monkey's busy flag is cleared only after the whole
		// sequence.
		Script completeScript = new Script()
		.SetBusy(false);
		
		if(state == HIDING || state == PEEKING) {
			
			EvdavioWorldApp.audio.Poke();
			foundCount ++;
			if(state == PEEKING) {
				state = PEEKING;
			}
			
			// For example, the third find makes foundCount 3, which reaches the goal of 3, so
			// Complete runs instead of Found.
			if(foundCount >= findCountGoal) {
				
				script.Run (Complete);
				
				Run (
					script
					.Run (Tapped)
					.Wait (0.2f)
					.Append (LandAtHangPosition())
					.Append (completeScript)
				);
				
				foundCount = 0;
				
				
			}
			else {
				
				// Below the goal, Found runs, then after 1 second the tapped animation plays and
				// the monkey moves to a new hide.
				script
				.Run (Found);
				
				script
				.Wait (1)
				.Run (Tapped)
				.Wait (0.2f)
				.Run (MoveToHide)
				.Append (completeScript);
				
				Run (script);
			}
		}else{
			// A monkey that isn't hiding or peeking jumps from the hang and lands again, without
			// counting a find.
			Run (script.Append (JumpFromHang())
					.Append(LandAtHangPosition())
					.Append(completeScript)
					);
		}
	}
}
