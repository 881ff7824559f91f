/*
 * Runs a desert story scene as a state machine that narration scripts, taps and timed callbacks
 * move forward. Start caches the characters, hides the steam and dust effects, wires animation
 * events and starts the intro. After the plane lands, taps on Emily, then Edmond, then the lizard
 * lead into a rock hide-and-seek mission and then a hot-feet dance, both counted by
 * _missionCounter. Finally a plane tap boards Evdavio and George. The scene's busy flag, Evdavio's
 * busy flag and mainCharacter gate input between steps, and each step unlocks the next tap by
 * setting state.
 */
using UnityEngine;
using Lantevan;
using System.Collections.Generic;

public class DesertScene : SceneBase {

	/// <summary>
	/// Handlers compare state for equality, so each handler that sets a new state is what routes
	/// the next tap to its step.
	/// </summary>
	const int STATE_INTRO = 0;
	const int STATE_LANDING = 1;
	const int STATE_WAIT_FOR_TAP = 2;
	const int STATE_WAIT_FOR_TAP_2 = 3;
	const int STATE_WAIT_FOR_LIZARD_TAP = 4;
	const int STATE_LIZARD_MISSION = 5;
	const int STATE_HOT_FEET_MISSION = 6;
	const int STATE_READY_TO_BOARD = 7;
	const int STATE_BOARDING = 8;
	const int STATE_TAKING_OFF = 9;

	/// <summary>
	/// Written into Character.state by HopOnBackLeg and HopOnFrontLeg to mark which leg a dancer
	/// has raised.
	/// </summary>
	const int BACK_LEG_UP = 1;
	const int FRONT_LEG_UP = 2;

	const bool SKIP = false;
	public Entity _plane;
	public StoryData narrStudying;
	public StoryData narrIntro;
	public StoryData narrLizard;
	public StoryData narrLizardTwo;
	public StoryData narrFrightenOne;
	public StoryData narrFrightenTwo;
	public StoryData narrfindLizard;
	public StoryData narroneLizard;
	public StoryData narrtwoLizards;
	public StoryData narrfoundLizards;
	public StoryData narrgettingHot;
	public StoryData narrdance;
	public StoryData narrdanceOneLeg;
	public StoryData narrdanceOtherLeg;
	public StoryData narrdanceComplete;
	public StoryData narrNoLizards;
	public StoryData narrNoLizardsAlt;
	public AudioClip planeLand;
	public AudioClip planeTakeOff;
	public AudioClip sceneAudio;
	public AudioClip weeAudio;
	public AudioClip lizardAudio;
	public AudioClip rockDropSFX;
	public AudioClip steamSFX;
	public AudioClip danceTune;
	public GameObject _walkToPoint;
	public GameObject _defaultPoint;
	public Transform _camPositionMeeting;
	public Entity _lizard;
	public Entity _spider;

	private float _evdavioOffsetFromEmily = 3.5f;
	/// <summary>
	/// Base point for steam puffs; ManagePuff spreads each puff's x by -0.98 to +0.46 around it.
	/// </summary>
	private Vector3 _steamPosition = new Vector3 (0, 0.21f, 0);

	private Character _evdavio;
	private Character _george;
	private Character _mummy;
	private Character _daddy;
	private Character[] _family;
	private Character _emily;
	private Character _edmond;
	/// <summary>
	/// Captured once in Start, so Update's squash oscillation stays centred on the plane's real
	/// scale instead of compounding each frame.
	/// </summary>
	private Vector2 _planeBaseScale;
	/// <summary>
	/// Incremented once per EnterPlane callback; take-off starts when it equals _family.Length,
	/// which is 2.
	/// </summary>
	private int _pigsBoardedCount;
	/// <summary>
	/// Shared by both missions. During the lizard mission it counts lizards found;
	/// StartHotFeetMission resets it to 0, and from then on it counts dance steps.
	/// </summary>
	public int _missionCounter = 0;
	/// <summary>
	/// Both seat positions are read from where the characters stand when the scene loads, and are
	/// returned again when they board.
	/// </summary>
	private Vector2 _evdavioPlanePosition = new Vector2 (0, 0);
	private Vector2 _georgePlanePosition = new Vector2 (0, 0);
	private List<Entity> _steam = new List<Entity> ();
	public List<Entity> _dustClouds = new List<Entity> ();
	private GameObject[] _rocks;
	public GameObject _lizardAppearRock;
	/// <summary>
	/// The rock the lizard is currently under. GoToRock picks the next rock relative to it, and
	/// ActivateEntity compares tapped rocks against it.
	/// </summary>
	private Entity _currentLizardRock;

	#region Built-Ins
	public override void Start () {
		base.Start();
		SCENE_CHARACTER_SCALE = 0.35f;
		_planeBaseScale = _plane.scale;
		_evdavio = SetEvdavio (GetCharacter ("evdavio"));
		mainCharacter = _evdavio;
		_george = GetCharacter ("george");
		_mummy = GetCharacter ("mummy");
		_daddy = GetCharacter ("daddy");
		_family = new []{ _evdavio, _george };
		_emily = GetCharacter ("emily");
		_edmond = GetCharacter ("edmond");
		_evdavioPlanePosition = _evdavio.position;
		_georgePlanePosition = _george.position;
		// Smoke-tagged objects become reusable steam puffs: transparent, untappable and parked at
		// (1000,1000) until PuffOfSteam moves them.
		foreach (GameObject g in GameObject.FindGameObjectsWithTag("Smoke"))
		{
			Entity e = g.GetComponent<Entity>();
			_steam.Add(e);
			e.alpha = 0;
			e.inputEnabled = false;
			e.SetPosition(1000, 1000);
		}
		foreach (Entity e in _dustClouds)
		{
			e.alpha = 0;
			// Each dust cloud gets its own random starting scale between 0.5 and 2.
			e.SetScale (UnityEngine.Random.Range(0.5f, 2f));
		}
		camera2d.bounds = new Rect (-54.2f, -3.9f, 65.1f, 17f);
		// These animation event names map to scene handlers; "landed" ends the landing and starts
		// the intro narration.
		Listen ("landed", EndLanding);
		Listen ("EvdavioJump", EvdavioJump);
		Listen ("EmilyJump", EmilyJump);
		Listen ("EmilyIdle", EmilyIdle);
		Listen ("EdmondJump", EdmondJump);
		// GoToRock and ActivateEntity index into this array, so it must be filled before the intro
		// can place or hide the lizard.
		_rocks = GameObject.FindGameObjectsWithTag ("Rock");
		Introduction ();
	}
	public override void Update () {
		base.Update ();
		if(state == STATE_READY_TO_BOARD)
		{
			// osc swings between -0.01 and 0.01 and is subtracted from x but added to y. For
			// example, osc = 0.01 gives (base.x - 0.01, base.y + 0.01), a squash and stretch that
			// marks the plane as tappable.
			float osc = Math.Osc (-0.01f, 0.01f, Time.time);
			_plane.scale = new Vector2 ( _planeBaseScale.x - osc, _planeBaseScale.y + osc);
		}
	}
	#endregion

	#region Input
	protected override void InputDown(InputState input) {
		base.InputDown(input);
		if(input.entity != null)
		{
			Entity e = input.entity;
			if(e == _evdavio && !_evdavio.busy)
			{
				// Evdavio taps are ignored while she is busy, which keeps one dance step from
				// overlapping the next.
				if(state == STATE_HOT_FEET_MISSION)
				{
					UpdateHotFeetMission();
					return;
				}
			}
			// These checks are independent ifs, so only the one whose entity and state both match
			// acts.
			if(e == _lizard && state == STATE_WAIT_FOR_LIZARD_TAP)
			{
				LizardTapped();
			}
			if(e == _plane && state == STATE_READY_TO_BOARD)
			{
				ExitScene();
			}
			if(e == _edmond && state == STATE_WAIT_FOR_TAP_2)
			{
				LizardIntro2();
			}
		}
	}

	protected override void ActivateEntity (Entity e, Character c) {
		base.ActivateEntity (e, c);
		// IndexOf gives -1 when the tapped entity is not a rock, which skips the rock branch
		// below.
		int rockIndex = System.Array.IndexOf (_rocks, e.gameObject);
		if(e == _emily)
		{
			// Tapping Emily only starts the lizard talk in STATE_WAIT_FOR_TAP. During either
			// mission she ignores taps, and in every other state she laughs.
			if(state == STATE_WAIT_FOR_TAP)
				LizardIntro ();
			else if(state != STATE_LIZARD_MISSION && state != STATE_HOT_FEET_MISSION)
				CharacterLaugh(e as Character);
		}
		if (rockIndex != -1)
		{
			LiftRock (e);
			// Only the lizard's current rock counts, and only during the lizard mission. Any other
			// rock, or any rock in another state, shows the spider and a no-lizard line instead.
			if (e == _currentLizardRock && state == STATE_LIZARD_MISSION)
			{
				_evdavio.PlayAnim (CharacterAnim.LookDownHappily);
				WaitAndRun (UpdateLizardMission, 0.5f);
			}
			else
			{
				// Scene input stays blocked until the no-lizard narration finishes; the random
				// roll picks narrNoLizards about 60% of the time.
				busy = true;
				_evdavio.PlayAnim (CharacterAnim.LookDownGlumly);
				_spider.SetPosition (e.x, e.y);
				_spider.PlayAnim (SpiderAnim.RUN, true);
				Script s = new Script ().RunWaitable (() => {
					if (UnityEngine.Random.Range (0f,1f) < 0.6f)
					{
						return PresentStoryPromise (narrNoLizards);
					}
					return PresentStoryPromise (narrNoLizardsAlt);
				}).Wait (0f).Run (() => {
					busy = false;
				});
				Run (s);
			}
		}
	}
	#endregion Input

	#region Missions

	/// <summary>
	/// Picks the progress line from the current state and _missionCounter. It returns null in any
	/// other state, and also turns Emily and Evdavio to face each other as a side effect.
	/// </summary>
	StoryData MissionReminderStory () {
		_emily.Face (_evdavio.x);
		_evdavio.Face (_emily.x);
		if(state == STATE_LIZARD_MISSION)
		{
			if(_missionCounter == 0)
			{
				return narroneLizard;
			}
			else if(_missionCounter == 1)
			{
				return narrtwoLizards;
			}
			else if(_missionCounter >= 2)
			{
				return narrfoundLizards;
			}
		}
		else if(state == STATE_HOT_FEET_MISSION)
		{
			if(_missionCounter == 0)
			{
				return narrdanceOneLeg;
			}
			else if(_missionCounter == 1)
			{
				return narrdanceOtherLeg;
			}
			else if(_missionCounter >= 2)
			{
				return narrdanceComplete;
			}
		}
		return null;
	}

	/// <summary>
	/// Each correct rock tap lands here. The lizard flees to x = 15 and Evdavio walks back beside
	/// Emily while the progress line plays. One second later the lizard either hides under a new
	/// rock or the dance begins. Traced from 0: the first find plays narroneLizard and sets the
	/// counter to 1, the second plays narrtwoLizards and sets it to 2, and the third plays
	/// narrfoundLizards and starts StartHotFeetMission.
	/// </summary>
	void UpdateLizardMission () {
		busy = true;
		LizardScarper (_lizard, 15f);
		// Chosen before the callback increments _missionCounter, so the line matches the find just
		// made.
		StoryData progressInformation = MissionReminderStory ();
		// Evdavio stands _evdavioOffsetFromEmily (3.5) units left of _defaultPoint, where Emily waits
		// during the missions.
		Vector2 evdavioTargetPosition =  (Vector2)_defaultPoint.transform.position + Vector2.left * _evdavioOffsetFromEmily;
		_evdavio.WalkTo (evdavioTargetPosition, 6, 0.2f, (character) => {
			_evdavio.Face (_emily.x);
		});
		Script s = new Script().RunWaitable (() => PresentStoryPromise (progressInformation)).DeferWait ();
		s.WaitAll ().Wait (1f).Run(() => {
			
			if (_missionCounter >= 2)
			{
				StartHotFeetMission ();
			}
			else
			{
				LizardHide (_lizard);
				busy = false;
				CharacterSnort (_evdavio);
				_missionCounter ++;
			}
		});
		Run (s);
	}

	void StartHotFeetMission () {
		// Rocks are made untappable so rock taps no longer lift rocks or show the spider during
		// the dance.
		RocksActivatable (false);
		// The counter is reused for dance steps, so it must start at 0 here for
		// UpdateHotFeetMission's first branch to run.
		_missionCounter = 0;
		// Clearing mainCharacter stops taps from moving Evdavio around while the dance mission runs.
		mainCharacter = null;
		Vector2 evdavioTargetPosition =  (Vector2)_defaultPoint.transform.position + Vector2.left * _evdavioOffsetFromEmily;
		_evdavio.WalkTo (evdavioTargetPosition, 6, 0.2f, (character) => {
			_evdavio.Face (_emily.x);
		});
		busy = true;
		// State must be HOT_FEET before input is re-enabled, so InputDown routes Evdavio taps to
		// UpdateHotFeetMission.
		state = STATE_HOT_FEET_MISSION;
		Script s = new Script ().RunWaitable (() => PresentStoryPromise (narrgettingHot)).Wait(0f).Run(() => {
			_emily.Face (_evdavio.x);
			_evdavio.Face (_emily.x);
			LizardDance (_emily, CharacterAnim.LizardDanceOne);
			PlaySound (danceTune, 1f);
		}).Wait (4f).WaitAll().Run (() => {
			CharacterSnort (_evdavio);
			WaitAndRun (() => {
				busy = false;
				_evdavio.PlayAnim (CharacterAnim.Attention, true);
			}, 0.8f);
		});
		Run (s);
	}

	/// <summary>
	/// Each Evdavio tap runs one dance step: back leg, then front leg, then back leg again. The step
	/// ends by readying the plane for boarding.
	/// </summary>
	void UpdateHotFeetMission () {
		busy = true;
		_evdavio.busy = true;
		Debug.Log ("hot feet" + _missionCounter);
		// Steps 0 and 1 advance the counter only in the 0.8 s callback that also clears both busy
		// flags. Until then, Evdavio taps are ignored by InputDown. MissionReminderStory runs
		// inside the lambda before that increment, so the steps play narrdanceOneLeg,
		// narrdanceOtherLeg and narrdanceComplete in turn.
		if (_missionCounter == 0) {
			HopOnBackLeg (_emily);
			HopOnBackLeg (_evdavio);
			PlaySound (danceTune, 1f);
			Run (new Script ().Wait(5f).Run(PuffOfSteam).RunWaitable (() => PresentStoryPromise (MissionReminderStory())).WaitAll().Run(() => {
				CharacterSnort (_evdavio);
				WaitAndRun (() => {
					_evdavio.PlayAnim (CharacterAnim.Attention, true);
					busy = false;
					_evdavio.busy = false;
					_missionCounter ++;
				}, 0.8f);
			}));

		}
		else if(_missionCounter == 1)
		{
			busy = true;
			_evdavio.busy = true;
			HopOnFrontLeg (_emily);
			HopOnFrontLeg (_evdavio);
			PlaySound (danceTune, 1f);
			Run (new Script ().Wait(5f).Run(PuffOfSteam).RunWaitable (() => PresentStoryPromise (MissionReminderStory())).WaitAll().Run(() => {
				CharacterSnort (_evdavio);
				WaitAndRun (() => {
					_evdavio.PlayAnim (CharacterAnim.Attention, true);
					busy = false;
					_evdavio.busy = false;
					_missionCounter ++;
				}, 0.8f);
			}));
		}
		else if(_missionCounter == 2)
		{
			busy = true;
			_evdavio.busy = true;
			HopOnBackLeg (_emily);
			HopOnBackLeg (_evdavio);
			PlaySound (danceTune, 1f);
			// The plane can be activated from here, but InputDown only boards it once state is
			// STATE_READY_TO_BOARD.
			_plane.activatable = true;
			Script s = new Script ().Wait(5f).Run(PuffOfSteam).Run(() => {
				CharacterLaugh (_evdavio);
			}).Wait(2f).RunWaitable (() => PresentStoryPromise (MissionReminderStory())).Wait(0.0f).WaitAll().Run(() => {
				busy = false;
				_evdavio.busy = false;
				// Evdavio walks to 3.4 units right of the plane, ready for boarding.
				_evdavio.WalkTo( _plane.transform.position + new Vector3 (3.4f, 0, 0), 12, 0.2f);
				// Leaving STATE_HOT_FEET_MISSION stops further Evdavio taps from reaching
				// UpdateHotFeetMission, since step 2 never increments the counter.
				state = STATE_READY_TO_BOARD;
				camera2d.SetPosition (-7.86f, _mummy.y, 0.5f);
				camera2d.SetZoom (0.8f, 1f);
				mainCharacter = null;
			});
			Run (s);
		}
	}

	void PuffOfSteam () {
		PlaySound (steamSFX, 1f);
		foreach (Entity e in _steam) {
			ManagePuff (e);
		}
	}

	void ManagePuff (Entity puff) {
		// The start position is reset on every puff, so the same puffs can rise again on later
		// dance steps.
		puff.SetPosition (_steamPosition.x + UnityEngine.Random.Range (-0.98f, 0.46f), _steamPosition.y);
		puff.alpha = 1;
		puff.SetPosition (puff.x, puff.y + UnityEngine.Random.Range (1.0f, 2.0f), 2f, Ease.Out, 0f, () => {
			// When the rise ends, the puff is parked off-screen again for reuse.
			puff.SetPosition (new Vector2 (1000,1000));
		});
		puff.SetAlpha (0f, 2f);
		puff.SetRotation (UnityEngine.Random.Range (-3.14f, 3.14f), 2f);
	}

	void SandCloud () {
		// Clouds start 0.2 s apart; with three clouds the delays are 0, 0.2 and 0.4 s.
		float offset = 0f;
		foreach (Entity cloud in _dustClouds) {
			EmitSandCloud (cloud, offset);
			offset += 0.2f;
		}
	}

	void EmitSandCloud (Entity dustCloud, float waitTime) {
		WaitAndRun (() => {
			dustCloud.alpha = 1;
			dustCloud.SetPosition (dustCloud.x, dustCloud.y + UnityEngine.Random.Range (1.0f, 5.0f), 2f, Ease.Out, 0f, () => {
				dustCloud.SetPosition (new Vector2 (1000,1000));
				// Each cloud is deactivated after its single rise, so the sand burst plays once,
				// for the landing.
				dustCloud.gameObject.SetActive (false);
				dustCloud.enabled = false;
			});
			dustCloud.SetAlpha (0f, 2f);
			dustCloud.SetScale (UnityEngine.Random.Range (1.5f, 2f), 2f);
			dustCloud.SetRotation (UnityEngine.Random.Range (-6f, 6f), 2f);
		}, waitTime);
	}
	#endregion Missions

	#region Exit
	void ExitScene () {
		// The state changes first, so a second plane tap no longer matches STATE_READY_TO_BOARD
		// and cannot start another boarding.
		state = STATE_BOARDING;
		BoardVehicle (_george, _plane, EnterPlane, false);
		BoardVehicle (_evdavio, _plane, EnterPlane, false);
		RocksActivatable (false);
	}
	#endregion Exit

	#region Introduction
	/// <summary>
	/// The scene opens zoomed in on the lizard, with narration and a few small moves. It then plays
	/// the plane sound, scares the lizard off to x = 15 and calls PlaneLands 1.5 s later.
	/// </summary>
	void Introduction () {
		busy = true;
		float duration = narrStudying.narration.length;
		camera2d.SetZoom (4.5f, 0.0f);
		camera2d.SetPosition (_lizard.x, _lizard.y);
		Script s = new Script ().Wait(1f).RunWaitable (() => {
			camera2d.SetZoom (2f, 1f, Ease.InOut);
			return PresentStoryPromise (narrStudying);
		}).DeferWait ().Wait (2f).Run (() => {
			_emily.WalkTo (_emily.position + Vector2.left * 0.8f, 2, 0f);
			_lizard.SetPosition (_lizard.x - 0.05f, _lizard.y, 0.2f);
		}).Wait (1f).Run (() => {
			_lizard.PlayAnim ("blink");
			_lizard.SetPosition (_lizard.x + 0.05f, _lizard.y, 0.2f);
			_edmond.WalkTo (_edmond.position + Vector2.right, 2, 0f);
		}).Wait (1f).Run (() => {
			_emily.WalkTo (_emily.position + Vector2.left * 0.8f, 2, 0f);
		}).WaitAll().Run (() => {
			PlaySound (planeLand);
			LizardScarper (_lizard, 15f);
		}).Wait (1.5f).Run (PlaneLands);
		Run (s);
	}

	void PlaneLands () {
		state = STATE_LANDING;
		// During the landing the camera follows Mummy, with zoom reset to 0.8 and a shake.
		camera2d.SetFollowTarget (_mummy.transform, 0, float.PositiveInfinity);
		camera2d.SetZoom (0.8f, 0f);
		camera2d.Shake (0.2f, 4f);
		_plane.PlayAnim ("desert-landing");
		// The dust burst is timed to 1.8 s into the landing animation.
		WaitAndRun (SandCloud, 1.8f);
	}

	void EndLanding (Entity e, object o) {
		PresentStoryPromise (narrIntro, ExitPlane);
	}

	/// <summary>
	/// Takes a StoryData so it can be passed as the intro narration's completion callback.
	/// </summary>
	void ExitPlane (StoryData story = null) {
		Run (new Script ().Run (() => {
			ExitVehicle (_evdavio);
			ExitVehicle (_george);
			camera2d.SetFollowTarget (_evdavio.transform, 0.2f, float.PositiveInfinity);
		}).Wait (1.5f).Run (EndIntroduction));
	}

	void EndIntroduction () {
		busy = false;
		// Scene input returns here, but Evdavio stays busy until LizardIntro clears it, so she
		// cannot be walked off before meeting Emily.
		_evdavio.busy = true; // Make Sure Evdavio stops responding to input...for a bit
		camera2d.SetZoom (1.5f, 1f);
		camera2d.SetPosition (_camPositionMeeting.position, 2.5f);
		Vector2 evdavioTargetPosition = _walkToPoint.transform.position;
		_evdavio.WalkTo (evdavioTargetPosition, 6, 0.0f, (character) => {
			CharacterSnort (_evdavio);
		});
		_george.WalkTo (evdavioTargetPosition + Vector2.left * 1.5f, 6, 0.2f);
		// Positions are set relative to _walkToPoint: George 1.5 to the left, Emily 2 to the right
		// and Edmond 5 to the right.
		Vector2 emilyTargetPosition = (Vector2)_walkToPoint.transform.position  + Vector2.right * 2f;
		_emily.WalkTo (emilyTargetPosition, 6, 0.2f, (character) => {
			_emily.PlayAnim (CharacterAnim.Attention, true);
		});
		_emily.PlayAnim (CharacterAnim.Attention, true);
		Vector2 edmondTargetPosition = (Vector2)_walkToPoint.transform.position  + Vector2.right * 5f;
		_edmond.WalkTo (edmondTargetPosition, 6, 0.2f, (character) => {
			_edmond.Face (_evdavio.x);
		});
		// Setting this state makes an Emily tap start LizardIntro.
		state = STATE_WAIT_FOR_TAP;
	}
	#endregion Introduction

	#region Lizard
	/// <summary>
	/// Clears the Evdavio busy flag set in EndIntroduction. After narrLizard, it moves to
	/// STATE_WAIT_FOR_TAP_2 so that an Edmond tap continues the talk.
	/// </summary>
	void LizardIntro () {
		busy = true;
		_evdavio.busy = false;
		_evdavio.Face (_emily.x);
		_emily.Face (_evdavio.x);
		_edmond.Face (_evdavio.x);
		_emily.PlayAnim (CharacterAnim.Idle, true);
		Script s = new Script ().RunWaitable (() => PresentStoryPromise (narrLizard)).DeferWait ().WaitAll().Run (() => {
			busy = false;
			state = STATE_WAIT_FOR_TAP_2;
			_edmond.PlayAnim (CharacterAnim.Attention, true);
		});
		Run (s);
	}

	void LizardIntro2 () {
		busy = true;
		_edmond.PlayAnim (CharacterAnim.Jump);
		Script s = new Script ().RunWaitable (() => PresentStoryPromise (narrLizardTwo)).DeferWait ().WaitAll().Run (LizardAppears);
		Run (s);
	}

	void LizardAppears () {
		busy = true;
		Run (new Script ().RunWaitable ( () => {
			// The lizard is placed at _lizardAppearRock's index in _rocks. Its depth is then set 2
			// above that rock and it is nudged up 0.5, so it peeks out in front.
			GoToRock (_lizard, System.Array.IndexOf (_rocks, _lizardAppearRock));
			_lizard.depth = _currentLizardRock.depth + 2;
			_lizard.Move (0, 0.5f);
			_lizard.PlayAnim ("idle", true);
			camera2d.SetZoom (2.5f);
			camera2d.SetPosition (4.15f, -1.4f);
			_emily.Face(_lizard.x);
			return PresentStoryPromise (narrFrightenOne);
		}).DeferWait().WaitAll().Run (() => {
			state = STATE_WAIT_FOR_LIZARD_TAP;
			_lizard.PlayAnim ("attention", true);
			// Clearing mainCharacter stops taps on the lizard from also walking Evdavio.
			mainCharacter = null;
			busy = false;
		}));
	}
	/// <summary>
	/// Evdavio gets control back, the camera briefly cuts to Daddy, and the lizard flees. After
	/// narrfindLizard it hides under a new rock, and Emily and Edmond walk to their mission spots
	/// with gravity and collisions off.
	/// </summary>
	void LizardTapped () {
		busy = true;
		_emily.Face (_evdavio.x);
		mainCharacter = _evdavio;
		Script s = new Script ().RunWaitable ( () => PresentStoryPromise (narrFrightenTwo)).DeferWait ().Target (_daddy).Run (() => {
			camera2d.SetZoom (1);
			camera2d.SetPosition (-9.02f, 1.2f);
		}).WaitAll().Target (_lizard).CamFollow ().Run (() => {
			camera2d.SetZoom (1.5f);
			camera2d.SetPosition (_camPositionMeeting.position);
			_lizard.SetPosition (_lizard.x, _lizard.y - 0.7f);
			LizardScarper (_lizard, 15f);
		}).Wait(2f).WaitAll().RunWaitable (() => PresentStoryPromise (narrfindLizard)).Run (()=> {
		}).Wait(0f).Run (() => {
			LizardHide (_lizard);
			_emily.gravity = false;
			_emily.collides = false;
			_edmond.gravity = false;
			_edmond.collides = false;
			Vector2 evdavioTargetPosition =  (Vector2)_defaultPoint.transform.position + Vector2.left * _evdavioOffsetFromEmily;
			_evdavio.WalkTo (evdavioTargetPosition, 6, 0.2f, (character) => {
				busy = false;
				CharacterSnort (_evdavio);
			});
			_emily.WalkTo (_defaultPoint.transform.position, 6, 0.2f, (character) => {
				_emily.busy = false;
				_emily.Face (0f);
			});
			_edmond.WalkTo (_defaultPoint.transform.position + new Vector3 (6,0,0), 6, 0.2f, (character) => {
				_edmond.busy = false;
				_edmond.Face (0f);
			});
			camera2d.SetPosition (5.5f, 0f, 1f);
			// From here, only a tap on _currentLizardRock counts as finding the lizard.
			state = STATE_LIZARD_MISSION;
		});
		Run (s);
	}
	#endregion

	/// <summary>
	/// Runs once per BoardVehicle call from ExitScene, one for each family member.
	/// </summary>
	void EnterPlane (Character c, Entity plane) {
		_pigsBoardedCount++;
		// Take-off waits until every member of _family has boarded, so both the Evdavio and George
		// BoardVehicle callbacks must arrive.
		if (_pigsBoardedCount == _family.Length) {
			state = STATE_TAKING_OFF;
			PlaySound (planeTakeOff, 1f);
			_plane.PlayAnim ("desert-take-off");
			WaitAndRun (LeaveScene, 4f);
		}
	}

	#region Lizard Hide and Seek
	/// <summary>
	/// GoToRock with -1 moves the lizard to a rock other than its current one. Its depth is then
	/// set one below that rock so it is drawn behind it.
	/// </summary>
	void LizardHide (Entity lizard) {
		GoToRock (_lizard, -1);
		_lizard.PlayAnim (CharacterAnim.Idle);
		_lizard.depth = _currentLizardRock.depth - 1;
	}
	void LizardScarper (Entity lizard, float toXPos) {
		PlaySound (lizardAudio, 1f);
		// The lizard hops 0.6 up and back with the startle animation, then runs. After 0.6 s it
		// faces the target and slides there over 3 s; for example, from x = 4.15 toward 15, flipX
		// becomes true.
		Run (new Script ().Target (_lizard).Anim (0.3f, Ease.Out).Position (_lizard.x, _lizard.y + 0.6f).PlayAnim ("startle", false).Wait (0f).Anim (0.3f, Ease.Out).Position (_lizard.x, _lizard.y).Wait (0f).PlayAnim ("run", true));
		WaitAndRun (() => {
			lizard.flipX = toXPos > lizard.x;
			lizard.SetPosition (toXPos, lizard.y, 3f);
		}, 0.6f);
	}
	/// <summary>
	/// With a current rock and index -1, it picks at an offset of 1 to Length-3 from the current
	/// rock, wrapping with modulo. For example, with 5 rocks and the current one at 1, Range(2, 4)
	/// gives rock 2 or 3, never the current rock. With no current rock, an index is used directly.
	/// Otherwise Range's exclusive max gives 0 to Length-2.
	/// </summary>
	void GoToRock (Entity lizard, int index = -1) {
		GameObject rock = null;
		if (_currentLizardRock != null)
		{
			if(index == -1 || index >= _rocks.Length)
			{
				index = System.Array.IndexOf (_rocks, _currentLizardRock.gameObject);
				rock = _rocks [(UnityEngine.Random.Range(index + 1, _rocks.Length -2 + index)) % _rocks.Length];
			}
		}
		else if(index != -1)
		{
			rock = _rocks [index];
		}
		else
		{
			rock = _rocks [(UnityEngine.Random.Range(0, _rocks.Length - 1))];
		}
		// rock stays null if a current rock exists and a valid index was passed, so GetComponent
		// would then be called on null.
		_currentLizardRock = rock.GetComponent<Entity> ();
		lizard.SetPosition (_currentLizardRock.transform.position);
		lizard.depth = _currentLizardRock.depth - 1;
	}
	void LiftRock (Entity rock) {
		// The rock rises 0.8 over 0.5 s and stays busy while raised. DropRock runs after 1 s, and
		// its sound and busy reset come 0.4 s into the 0.5 s fall.
		rock.SetPosition (rock.x, rock.y + 0.8f, 0.5f, Ease.InOut);
		rock.busy = true;
		WaitAndRun (() => {
			DropRock (rock);
		}, 1);
	}
	void DropRock (Entity rock) {
		rock.SetPosition (rock.x, rock.y - 0.8f, 0.5f, Ease.In);
		WaitAndRun (() => {
			PlaySound (rockDropSFX, 0.3f);
			rock.busy = false;
		}, 0.4f);
	}
	#endregion Lizard Hide and Seek

	void LizardDance (Character c, string version) {
		// Any other animation name falls back to dance one. The character's busy flag is cleared
		// in the callback passed to PlayAnim, at the end of the animation.
		if(version != CharacterAnim.LizardDanceOne && version != CharacterAnim.LizardDanceTwo)
			version = CharacterAnim.LizardDanceOne;
		c.PlayAnim (version, false, (animName) => {
			c.busy = false;
		});
	}

	void HopOnBackLeg (Character c) {
		c.busy = true;
		c.state = BACK_LEG_UP;
		LizardDance (c, CharacterAnim.LizardDanceOne);
	}

	void HopOnFrontLeg (Character c) {
		c.busy = true;
		c.state = FRONT_LEG_UP;
		LizardDance (c, CharacterAnim.LizardDanceTwo);
	}

	/// <summary>
	/// Sets every tagged rock's activatable flag, which turns rock tapping on or off as a group.
	/// </summary>
	void RocksActivatable (bool activatable) {
		foreach (GameObject rock in _rocks) {
			rock.GetComponent<Entity>().activatable = activatable;
		}
	}

	#region SceneBase Overrides
	/// <summary>
	/// Seats inside the plane. Evdavio and George go back to where they stood when the scene began,
	/// taken in Start; other characters get the origin.
	/// </summary>
	protected override Vector2 GetVehiclePositionOfCharacter (Character c, Entity vehicle = null) {
		if (c == _daddy) {
			// Each Vector3 here is converted to the Vector2 return type, so the 0.2 z value is
			// dropped.
			return new Vector3 (-4.64f, -0.475f, 0.2f);
		}
		else if (c == _mummy) {
			return new Vector3 (-2.56f, -0.235f, 0.2f);
		}
		else if (c == _evdavio) {
			return new Vector3 (_evdavioPlanePosition.x, _evdavioPlanePosition.y);
		}
		else if (c == _george) {
			return new Vector3 (_georgePlanePosition.x, _georgePlanePosition.y);
		}
		return new Vector3 (0f, 0f, 0f);
	}

	/// <summary>
	/// Draw depths inside the plane: the parents at -11 and -12, and Evdavio and George further
	/// back at -21 and -22. Any other character gets 0.
	/// </summary>
	protected override int GetVehicleDepthOfCharacter (Character c, Entity vehicle = null) {
		if (c == _daddy) {
			return -11;
		}
		else if (c == _mummy) {
			return -12;
		}
		else if (c == _evdavio) {
			return -21;
		}
		else if (c == _george) {
			return -22;
		}
		return 0;
	}

	/// <summary>
	/// Depth order on the ground from back to front: Daddy -3, Mummy -2, George 0, Evdavio 1. Any
	/// other character also gets 0.
	/// </summary>
	protected override int GetWorldDepthOfCharacter (Character c) {
		if (c == _daddy) {
			return -3;
		}
		else if (c == _mummy) {
			return -2;
		}
		else if (c == _george) {
			return 0;
		}
		else if (c == _evdavio) {
			return 1;
		}
		return 0;
	}
	#endregion SceneBase Overrides

	/// <summary>
	/// Handlers for the animation events registered in Start; each plays a single animation on a
	/// fixed character.
	/// </summary>
	void EdmondJump (Entity e, object o) {
		_edmond.PlayAnim (CharacterAnim.Jump);
	}

	void EmilyJump (Entity e, object o) {
		_emily.PlayAnim (CharacterAnim.Jump);
	}

	void EmilyIdle (Entity e, object o) {
		_emily.PlayAnim (CharacterAnim.Idle);
	}

	void EvdavioJump (Entity e, object o) {
		_evdavio.PlayAnim (CharacterAnim.Jump);
	}

	/// <summary>
	/// Called 4 s after take-off starts; it returns to the map scene.
	/// </summary>
	void LeaveScene () {
		FadeToScene ("map");
	}
}
