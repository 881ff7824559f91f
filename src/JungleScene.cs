/*
 * Runs a scripted jungle level. After the plane lands, Evdavio and George walk out, and activating
 * Pedro starts three missions in turn: find the hiding monkey, bring a parrot onto Pedro's perch,
 * and swing on the vines. After that the children walk back to the plane and it takes off.
 * missionIndex is the state that every input handler and callback checks; it moves forward through
 * the private constants. Awake finds the perches, vines, birds, flowers and monkey hides, and
 * hands them scene methods as delegates so they can report back. The scene busy flag is set while
 * a scripted sequence runs and is cleared at its end.
 */
#pragma warning disable 319
using UnityEngine;
using System;
using Lantevan;

public class JungleScene : SceneBase {

	
	//Story dialogues
	public StoryData landing;
	public StoryData noticePedro;
	public StoryData meetPedro;
	public StoryData jungleCompleteDaddy;
	public StoryData jungleCompleteEvdavio;
	public StoryData jungleCompleteEvdavioAndPedro;
	
	public StoryData pedrosMonkeyMission;
	public StoryData pedrosMonkeyGotOne;
	public StoryData pedrosMonkeyGotTwo;
	public StoryData pedrosMonkeyComplete;
	
	public StoryData pedrosParrotMission;
	public StoryData pedrosParrotDoneOne;
	public StoryData pedrosParrotDoneTwo;
	public StoryData pedrosParrotComplete;
	
	public StoryData pedrosVineMission;
	public StoryData pedrosVineComplete;
	
	//Audio Clips
	public AudioClip planeAudio;
	public AudioClip planeTakeOffAudio;
	public AudioClip sceneAudio;
	public AudioClip uhoMusic;
	public AudioClip aaahAudio;
	public AudioClip vineRustleAudio;

// Private Variable
	//constants
	private const int INTRODUCTION = 0;
	private const int MONKEYMISSION = 1;
	private const int PARROTMISSION = 2;
	private const int VINEMISSION = 3;
	private const int FINISHSCENE = 4;
	private const int WALKTOPLANE = 5;
	private const int BOARDING = 6;
	private const int LEAVING = 7;

	//Characters
	private Character _evdavio;
	private Character _george;
	private Character _pedro;
	private Character _mummy;
	private Character _daddy;
	private Character[] _family;

	//Props
	public Entity plane;

	
	//Character Animations
	private Vector2 evdavioResetPosition = new Vector2(15, 0);
	private Vector2 _evdavioPlanePosition = new Vector2(0, 0);
	private Vector2 _georgePlanePosition = new Vector2(0, 0);

	/// <summary>
	/// Scale captured in Awake. Update wobbles the plane around this value during WALKTOPLANE, so
	/// the wobble never drifts.
	/// </summary>
	private Vector2 _planeBaseScale = new Vector2(0, 0);
	
	//Vines
	private Vine[] _vines;
	/// <summary>
	/// The vine Evdavio is holding, or null. It is set on a mount or a jump and cleared in
	/// DismountVine. ActivateEntity and InputDown use it to choose between mounting, jumping across
	/// and letting go.
	/// </summary>
	private Vine _currentVine;
	private Vine _pedrosVine;
	public Monkey[] _otherMonkeys;
	/// <summary>
	/// Makes VineMounted lower the vines only once per stay on them. DismountVine resets it.
	/// </summary>
	private bool isEvdavioOnVines = false;
	
	//Birds
	private Bird[] _birds;
	private GameObject[] _perches;
	public const string pedroPerchName = "perch on Pedro";
	public const string daddyPerchName = "perch on Daddy";
	public const string planePerchName = "perch on plane";
	public const string introBirdName = "Polly (1)";
	public const string introPerchName = "PerchLocation";
	
	private GameObject pedroPerch;
	private GameObject daddyPerch;
	private GameObject planePerch;
	
	/// <summary>
	/// Counts the perch requests during the parrot mission. BirdMissionUpdate forces Pedro's perch
	/// on the third request, and SetBirdMission resets the count.
	/// </summary>
	private int birdMissionCounter = 0;

	//Flowers
	private Flower[] _flowers;
	
	private int missionIndex = 0;
	/// <summary>
	/// Set when a pedrosMission script finishes and cleared after each mission's end sequence.
	/// BirdLandedOnPedro ignores landings that happen while it is false.
	/// </summary>
	private bool isMissionIntroFinished = false;
	
	//Monkey Hiding Mission
	private int _missionCount = 0;
	private Monkey _monkey;
	private GameObject[] _monkeyHides;
	private bool isGoingToResetPosition;
	
	//Parrot
	private Bird parrot;
	
	/// <summary>
	/// Wires the scene objects before Start runs. Pedro's perch and the plane perch start inactive,
	/// so GetPerch skips them until BirdMissionUpdate or EndMissionSequence turns them on.
	/// </summary>
	public override void Awake() {
		base.Awake ();

		SCENE_CHARACTER_SCALE = 1f;	
		busy = true;

		_evdavio = GetCharacter("evdavio");
		SetEvdavio(_evdavio);
		mainCharacter = _evdavio;
		
		_george = GetCharacter("george");
		_mummy = GetCharacter("mummy");
		_daddy = GetCharacter("daddy");
		_pedro = GetCharacter("pedro");
		
		_planeBaseScale = plane.scale;
		
		_evdavioPlanePosition = _evdavio.position;
		_georgePlanePosition = _george.position;

		
		//Get the Bird Perch Locations
		_perches = GameObject.FindGameObjectsWithTag("Perch");
		
		pedroPerch = GetNamedObject(pedroPerchName,_perches);
		daddyPerch = GetNamedObject(daddyPerchName,_perches);
		
		pedroPerch.SetActive(false);
		
		planePerch = GetNamedObject(planePerchName, _perches);
		planePerch.SetActive(false);

		_birds = FindObjectsOfType<Bird> ();
		GameObject[] tempbirds = GameObject.FindGameObjectsWithTag("Bird");

		//Get Vine Locations
		_vines = FindObjectsOfType<Vine> ();
		// Keeps the vine whose parent object is named PedrosVine for Pedro's entrance in
		// LeavePlane. Every vine reports its mounts to VineMounted.
		foreach (Vine vine in _vines) {
			if((vine.transform.parent.gameObject).name == "PedrosVine")
				_pedrosVine = vine;
			vine.VineMounted = VineMounted;
		}

		// Each bird asks the scene for perches and reports its mission progress back through these
		// delegates.
		foreach (Bird bird in _birds) {
			
			bird.GetPerch = GetPerch;
			bird.Complete = BirdLandedOnPedro;
			bird.BirdMissionUpdate = BirdMissionUpdate;
		}
		
		//Flowers

		_flowers = FindObjectsOfType<Flower> ();
		
		foreach (Butterfly butterfly in FindObjectsOfType<Butterfly>()) {
			butterfly.GetFlower = GetFlower;
			butterfly.Pollinate = PollinateFlower;
		}
		
		_monkeyHides = GameObject.FindGameObjectsWithTag("MonkeyHide");
		
		// Only the hiding monkey can be activated, within the range set here. The other monkeys
		// are switched off and only peek after the first mission.
		_monkey = GameObject.Find("HidingMonkey").GetComponent<Monkey>();
		_monkey.GetHide = GetHide;
		_monkey.Found = UpdateMonkeyMission;
		_monkey.Complete = EndMission;
		_monkey.activatable = true;
		_monkey.activateRange = 3.5f;
		
		foreach(Monkey m in _otherMonkeys){
			m.activatable = false;
		}
	}
	
	
	/// <summary>
	/// Plays the plane sound and waits for plane_crash, which runs the slow landing sequence.
	/// George stays busy, so Update does not make him follow, until that sequence frees him.
	/// </summary>
	public override void Start () {
		
		base.Start ();
		
		Entity[] entities = FindObjectsOfType<Entity>();

		PlaySound(planeAudio, 1.0f);
		
		_family = new Character[4] { _daddy, _mummy, _evdavio, _george };

		_george.busy = true;
		
		Listen("plane_crash", LeavePlaneSlow);

		Listen("pecking", Pecking);
		Listen("stopped pecking", StoppedPecking);
	}
	
	private void LeavePlaneSlow(Entity e, System.Object data){
		LeavePlane(e, data, false);
	}
	
	private void LeavePlaneQuick(Entity e, System.Object data){
		LeavePlane(e, data, true);
	}
	
	//There are two different ways the Plane can leave. Either quick or slow
	private void LeavePlane(Entity e, System.Object data, bool quick = false, bool lipSync = true) {
		camera2d.Shake(0.1f, 0.2f);
		
		Script script = new Script ()
			.SetBusy (true)
			.Run (() => {
				ExitVehicle(_evdavio,0.0f);
				// George gets out half a second after Evdavio.
				WaitAndRun(()=>{ExitVehicle(_george,0.0f);},0.5f);
			})
			.Wait (1.5f)
			.Run (() => {
				_evdavio.WalkTo (new Vector2 (-8.5f, 0.0f), 10f, 0.3f);
				_george.WalkTo(new Vector2 (-12.5f, 0.0f), 10f, 0.3f);
			}).Wait(1.5f)
			.RunWaitable(()=>PresentStoryPromise(landing)).Wait(0f)
				.Wait(0.2f)
			.Run(EvdavioLaugh).Wait(0.6f)
			.Run(()=>{
				GameObject perchLocation = GameObject.Find (introPerchName);
			
				if(perchLocation == null) {
					// Leaves only this step; the script still goes on to the next wait.
					return;
				}	

				Bird introBird = null;
			
				foreach(Bird bird in _birds) {
					if(bird.name == introBirdName) {
						introBird = bird;
						break;
					}
				}
			
				introBird.FlyToPerch(perchLocation);
			
			}).Wait(0.4f);	
		if(!quick) {
			script
			.Target(_pedro)
			.Run(()=>{
				_pedrosVine.Mount(_pedro);
				// Lifts Evdavio above her usual world depth of 10 while Pedro swings in.
				_evdavio.depth = 11;
			})
			.CamFollow(0.8f)
			.Wait(0.8f)
				.PlaySound(aaahAudio, 1.0f,false)
				.Wait(1.7f)
				.Run(()=>{
					// Pedro drops off his vine here, and the Anim block after it moves him 5 units
					// down before he goes idle and the vine is removed.
					_pedrosVine.Dismount(_pedro,false);
					_pedro.busy = false;
				})
			.Anim(0.3f)
				.Move(0f, -5.0f)
				.Wait(0.7f)
			.Run(()=>{
				_pedro.PlayAnim(CharacterAnim.Idle);
				_pedrosVine.RaiseAndRemove();
			})
			.Wait(1.0f)
				.PlaySound(sceneAudio, 0.35f, true)
			.Target(_evdavio)
			.CamFollow(0.3f)
			.Wait(0.5f);
		}

		script
		.Run(()=>{
			// From here Update keeps George following Evdavio.
			_george.busy = false;
			_pedro.Move(-0.75f,0f);
			// Evdavio stops 6 units left of Pedro; ArrivedNextToPedro then plays the noticePedro
			// dialogue.
			_evdavio.WalkTo (_pedro.position+Vector2.left*6, 10f, 0.3f, ArrivedNextToPedro);

		})
		.Wait(0.5f)
		;
		
			
		Run(script);
	}
	
	/// <summary>
	/// Closes the intro. After noticePedro, Pedro plays Attention and the busy flag set in Awake is
	/// cleared, so the next activation of Pedro can start the first mission.
	/// </summary>
	private void ArrivedNextToPedro(Character c) {
		
		_evdavio.PlayAnim(CharacterAnim.Jump);
		
		Script script = new Script ()
		.RunWaitable(()=>PresentStoryPromise(noticePedro))
		.DeferWait(0f);
		
		script.WaitAll().Run(() =>{
			_pedro.PlayAnim(CharacterAnim.Attention, true);
			EvdavioSnort();
			busy = false;				
		});
		Run (script);
	}
	
	/// <summary>
	/// Handlers for the pecking events. Pecking sets both parents to Neutral and plays the uh-oh
	/// music; StoppedPecking returns them to Idle and makes them jump.
	/// </summary>
	private void Pecking(Entity e, System.Object data) {
		_daddy.PlayAnim(CharacterAnim.Neutral);
		_mummy.PlayAnim(CharacterAnim.Neutral);
		_evdavio.PlaySound(uhoMusic);	
	}
	
	private void StoppedPecking(Entity e, System.Object data) {
		_daddy.PlayAnim(CharacterAnim.Idle);
		_mummy.PlayAnim(CharacterAnim.Idle);
		_daddy.PlayAnim(CharacterAnim.Jump);
		_mummy.PlayAnim(CharacterAnim.Jump);
	}
	
	public override void Update() {
		//Call our parent
		base.Update ();

		//When the Scene is in busy mode and George is not Busy and the Evdavio's not busy. George will follow.
		if(_george != null)
			if(!_george.busy && (missionIndex != BOARDING && missionIndex != LEAVING)) {
				FollowOtherCharacter(_george,_evdavio,8,5,4);
			}
		
		if(missionIndex == WALKTOPLANE) {
			//Plane Wobble
			float oscAmount = Lantevan.Math.Osc(-0.01F,0.01f,Time.time);
			plane.scale = new Vector2(_planeBaseScale.x - oscAmount,_planeBaseScale.y + oscAmount);
		}
	}
	
	/// <summary>
	/// Routes an activation by its target. Pedro plays the current mission's intro or finishes the
	/// scene. A vine is mounted if Evdavio holds none. Any other entity that Evdavio activates
	/// makes her let go of her vine.
	/// </summary>
	protected override void ActivateEntity(Entity entity, Character character) {
		
		
		base.ActivateEntity (entity, character);
		
		// IndexOf gives -1 when the entity is not a vine.
		int vineIndex = Array.IndexOf<Entity>(_vines,entity);
		
		if(entity == _pedro) {
			
			// missionIndex moves to MONKEYMISSION before pedrosMission runs, so the meetPedro
			// intro already hides the monkey. Later activations during the monkey mission replay
			// pedrosMonkeyMission and hide it again.
			if(missionIndex == INTRODUCTION) {
				missionIndex = MONKEYMISSION;
				Run (pedrosMission(meetPedro, _monkey.MoveToHide, null));
			}
			else if(missionIndex == MONKEYMISSION ) {
				Run (pedrosMission(pedrosMonkeyMission, _monkey.MoveToHide, null));
			} 
			else if(missionIndex == PARROTMISSION ) {
				// Once the intro ends, a talk broadcast goes out from Pedro and every bird enters
				// mission mode. SetBirdMission also resets birdMissionCounter.
				Run (pedrosMission(pedrosParrotMission,null, ()=>{
					Broadcast ("talk", null, _pedro, 20f);
					SetBirdMission(true);			
				}));
			} 
			else if(missionIndex == VINEMISSION ) {
				Run (pedrosMission(pedrosVineMission,null, DropVines));
			}
			else if(missionIndex == FINISHSCENE) {
				FinishScene();
			}
		}
		else if(vineIndex != -1) {
			// Evdavio holds only one vine at a time. A tap on a second vine while swinging is
			// handled in InputDown as a jump.
			if(_currentVine == null) {
				// The character stays busy while swinging. InputDown reads Evdavio's busy flag to
				// decide whether tapping her lets go.
				character.busy = true;
				_vines[vineIndex].Mount(character);
				_currentVine = _vines[vineIndex];
			}
		}
		else if(character == _evdavio){//By Default Evdavio's Vine is the one she's trying to dismount
			_currentVine = GetVineHoldingCharacter(_evdavio);
			if(_currentVine != null){
				DismountVine ();
			}
		}
	}

	
	/// <summary>
	/// Returns the first vine that reports holding the character, or null if no vine does.
	/// </summary>
	public Vine GetVineHoldingCharacter(Character character) {
	
		foreach(Vine vine in _vines) {
			if(vine.isHoldingCharacter(character)) {
				return vine;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Tap handling. A tap on another vine jumps across. A tap on the plane during WALKTOPLANE
	/// starts boarding. Any other tap while swinging, including one on Evdavio, lets go.
	/// </summary>
	protected override void InputDown (InputState input) {
		
		base.InputDown(input);
		
		int vineIndex = Array.IndexOf<Entity>(_vines,input.entity);
		
		// A tap on a different vine while holding one makes Evdavio jump across. The return skips
		// the dismount checks below.
		if(input.entity != null && 
			input.entity.activatable && 
			vineIndex != -1 && 
			_currentVine != _vines[vineIndex] && 
			_currentVine != null) 
		{
			//If Evdavio is already holding another Vine she jumps across
			JumpFromAToB(_evdavio,_currentVine,_vines[vineIndex]);
			return;
		}
		
		else if(input.entity == plane && 
			missionIndex == WALKTOPLANE) 
		{
			TappedOnPlane();
		}
		
		//If Evdavio is Swinging and you tap her then she lets go
		if(input.entity == _evdavio){
			if(_evdavio.busy && _currentVine != null){
				DismountVine();
			}
		}
		//If any other entity is touched and a vine key isn't pressed and evdavio is swinging on a vine, then dismount
		else if(input.entity != null) {
			// Tapping anything except the vine Evdavio is holding makes her let go.
			if(vineIndex == -1 || (vineIndex != -1 && _vines[vineIndex] != _currentVine)) {
				if(_currentVine != null) {
				
					DismountVine();
				}
			}
		}
	}
	
	private void JumpFromAToB(Character character, Vine A, Vine B) {
		
		// The jump only happens when the two vine pivots are at most 10 units apart. With pivots
		// at x 0 and x 12, nothing happens and Evdavio keeps hanging on A.
		if(Vector3.Distance(A.pivotParent.transform.position, B.pivotParent.transform.position) > 10) {
			return;
		}

		A.LetGo(character);
		
		// Snorts on about 30% of jumps.
		if(UnityEngine.Random.Range(0.0f,1.0f) < 0.3f) {
			PlaySound(EvdavioWorldApp.audio.snortClip);
		}
		
		// flipX becomes true when vine B is to the right of vine A, so Evdavio faces the way she
		// jumps.
		character.flipX = (A.GetActivatePosition().x > B.GetActivatePosition().x) ? false : true;
		B.Grab(character);
		_currentVine = B;
		PlaySound(vineRustleAudio);
	}

	/// <summary>
	/// Needs _currentVine to be set. In VINEMISSION the first time Evdavio lets go ends the mission.
	/// </summary>
	private void DismountVine () {
		_currentVine.Dismount (_evdavio);
		PlaySound(vineRustleAudio);
		_currentVine = null;
		_evdavio.busy = false;
		isEvdavioOnVines = false;
		// All vines go back up after each let-go, so the next mount lowers them again through
		// VineMounted.
		RaiseVines ();
		
		// During the vine mission, the first let-go leads through EndMission to FinishScene.
		if(missionIndex == VINEMISSION) {
			//Vines Mission is complete
			EndMission();
		}
	}
	
	/// <summary>
	/// Only Evdavio's first mount lowers all the vines. isEvdavioOnVines stops this repeating until she
	/// dismounts.
	/// </summary>
	private void VineMounted(Character character){
		if(!isEvdavioOnVines && character == _evdavio){
			PlaySound(vineRustleAudio);
			DropVines();
			isEvdavioOnVines = true;
		}
	}
	
	/// <summary>
	/// Lowers every vine that is still raised; RaiseVines below does the reverse.
	/// </summary>
	private void DropVines () {
		
		PlaySound(vineRustleAudio);
		foreach (Vine vine in _vines) {
			if (vine.isLowered)
				continue;
			vine.Lower ();
		}
	}
	
	private void RaiseVines () {
		PlaySound(vineRustleAudio);
		foreach (Vine vine in _vines) {
			if (!vine.isLowered)
				continue;
			vine.Raise ();
		}
	}


	/// <summary>
	/// Sends birds that aren't busy to random perches while Pedro's, Daddy's and the plane perches
	/// are switched off, so GetPerch(null) cannot pick them. It then restores each perch's earlier
	/// active state. With justProblemPerches, only birds sitting on one of those three perches
	/// move.
	/// </summary>
	public void SafeBirdScare(bool justProblemPerches = false) {
		
		//Save the state of the Perches
		bool pedroPerchState = pedroPerch.activeSelf;
		bool daddyPerchState = daddyPerch.activeSelf;
		bool planePerchState = planePerch.activeSelf;
		
		//Deactivate the perches to prevenot the birds from landing on top of the character
		pedroPerch.SetActive(false);
		daddyPerch.SetActive(false);
		planePerch.SetActive(false);
		
		//Moves the Birds to a random perch. As long as it is not the character
		foreach(Bird b in _birds) {
			if(b.busy)
				continue;
				
			if(!justProblemPerches || (justProblemPerches && 
				(b.perch == pedroPerch 	|| b.perch == planePerch || b.perch == daddyPerch))) {
				//Fly To a random perch except Pedro's
				b.FlyToPerch(GetPerch(null));
			}	
		}

		pedroPerch.SetActive(pedroPerchState);
		daddyPerch.SetActive(daddyPerchState);
		planePerch.SetActive(planePerchState);
	}
	
	//Script that makes the pedro action Happen
	public Script pedrosMission(StoryData dialogue, Action action, Action onComplete){
		
		_pedro.PlayAnim(CharacterAnim.Jump);
		_evdavio.PlayAnim(CharacterAnim.Idle);
		
		busy = true;
		
		SafeBirdScare(true);
		Script missionIntro =  new Script()
			.RunWaitable(()=>PresentStoryPromise(dialogue))
			.DeferWait(0f)
			.Anim(0.8f)
			.CamPosition(_evdavio.position+new Vector2(1f,0f))
			.CamZoom(1.5f)
			.WaitAll();
		
		if(missionIndex != INTRODUCTION)
		{
			missionIntro
			.Anim(0.8f)
			.Run (action)
			.CamPosition(_evdavio.position)
			.CamZoom(1f)
			.Wait(1f)
			.Target(_evdavio)
			.CamFollow(1.0f)
			.Wait(0.5f);
		}
		else
		{
			missionIntro.Wait(1.0f);
		}
		
		missionIntro
		.Run (()=>{busy = false;
						isMissionIntroFinished = true;
					})
		.Run(onComplete);
		
		return missionIntro;
	}
	
	
	/// <summary>
	/// Linear search that returns the first object with a matching name, or null.
	/// </summary>
	public GameObject GetNamedObject(string name, GameObject[] array) {
		foreach(GameObject g in array) {
			if(g.name == name){
				return g;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Checks up to 10 random picks for an active perch not named exception, and returns
	/// _perches[0] if all of them miss. For example, with 1 of 5 perches usable, all 10 picks miss
	/// about 11% of the time, since 0.8 to the tenth power is about 0.107.
	/// </summary>
	public GameObject GetPerch(string exception) {
		
		GameObject perch = _perches[UnityEngine.Random.Range(0,_perches.Length)];
		for(int i = 0; i < 10; ++i) {
		
			bool notException = perch.name != exception;
			if(perch.activeSelf && notException) {
				return perch;
			}
			perch = _perches[UnityEngine.Random.Range(0,_perches.Length)];
		}
		return _perches[0];
	}
	
	
	/// <summary>
	/// Tries up to 10 random flowers and returns the first active one, or null if all 10 picks are
	/// inactive.
	/// </summary>
	public Flower GetFlower(string s) {
		Flower flower = _flowers[UnityEngine.Random.Range(0,_flowers.Length)];
		for(int i = 0; i < 10; ++i) {
			if(flower.gameObject.activeSelf) {
				return flower;
			}
			flower = _flowers[UnityEngine.Random.Range(0,_flowers.Length)];
		}
		return null;
	}

	/// <summary>
	/// Tries up to 20 random hides that are active and not named excluding, or returns null.
	/// Monkey.MoveToHide passes its current hide, so the monkey moves somewhere new.
	/// </summary>
	public GameObject GetHide(string excluding) {
		GameObject hide = _monkeyHides[UnityEngine.Random.Range(0,_monkeyHides.Length)];
		for(int i = 0; i < 20; ++i) {
			if(hide.activeSelf && hide.name != excluding) {
				return hide;
			}
			hide = _monkeyHides[UnityEngine.Random.Range(0,_monkeyHides.Length)];
		}
		return null;
	}
	
	/// <summary>
	/// Called by the monkey on each find below its goal of three, so in practice only the finds
	/// counted 0 and 1 play dialogue. The third find calls Complete instead.
	/// </summary>
	public void UpdateMonkeyMission() {
		
		if(busy) {
			return;
		}
		
		switch(_missionCount)
		{
			case 0:
				PresentStory(pedrosMonkeyGotOne);
				break;
			case 1:
				PresentStory(pedrosMonkeyGotTwo);
				break;
			default:
				break;
		}
		
		_missionCount++;
	}
	
	/// <summary>
	/// Shared ending for all three missions, reached from the monkey's Complete, BirdLandedOnPedro
	/// and DismountVine.
	/// </summary>
	public void EndMission() {
		_missionCount = 0;
		
		SelectMissionEndSequence();
	}
	
	public void EvdavioReachesResetPoint(Character character) {
		_evdavio.Face(_pedro.position.x);
		isGoingToResetPosition = false;
		SelectMissionEndSequence();
	}
	
	/// <summary>
	/// Picks the end sequence for the mission just finished; EndMissionSequence then advances
	/// missionIndex. After the monkey mission, the other monkeys get a hideTime of 9 and start
	/// peeking. The default case plays pedrosMonkeyComplete and moves to MONKEYMISSION.
	/// </summary>
	public void SelectMissionEndSequence() {
		
		switch(missionIndex) 
		{
			case MONKEYMISSION:
				Run (EndMissionSequence(pedrosMonkeyComplete, PARROTMISSION, _pedro));
				foreach(Monkey m in _otherMonkeys) {
					m.hideTime = 9f;
					ShowMonkey(m);
				}
				break;
			case PARROTMISSION:
				Run (EndMissionSequence(pedrosParrotComplete, VINEMISSION, _pedro));
				break;
			case VINEMISSION:
				FinishScene();
				break;
			default:
				Run (EndMissionSequence(pedrosMonkeyComplete, MONKEYMISSION, _pedro));
				break;
		}
	}

    /// <summary>
    /// After a random delay of 0 to 2 seconds the monkey peeks. hideTime + 1 seconds later, 10 with
    /// the 9 set above, its state is set to 0, which is IDLE in Monkey, so Monkey.Update stops its
    /// peek and hide cycle.
    /// </summary>
    public void ShowMonkey(Monkey m) {
   
    WaitAndRun(()=> {
   
    m.Peek();
			WaitAndRun(()=> {m.state = 0;},m.hideTime+1);
			},UnityEngine.Random.Range(0.0f,2.0f));
	}
	
	public void EvdavioSnort() {
		CharacterSnort(_evdavio);
	}
	
	public void EvdavioLaugh() {
		CharacterLaugh(_evdavio);
	}
	
	//End of Mission Sequence
	public Script EndMissionSequence(StoryData story, int nextMission, Entity target) {
		
		planePerch.SetActive(true);
		
		missionIndex = nextMission;
		_evdavio.Face(_pedro.x);
		
		
		Script endSequence = new Script ()
		.Run(()=>{busy = true;})
		.RunWaitable(()=>
			_evdavio.WalkToPromise (_pedro.position+Vector2.left*6, 10f, 0.3f))
		.DeferWait (0f)
		.Target(target)
		.CamFollow(1f)
		.Wait(0.5f)
		.RunWaitable(()=>PresentStoryPromise(story))
		.DeferWait(0f)
		.WaitAll()
		.Target(_evdavio)
		.CamFollow(1f)
		.Run (()=>EvdavioArrivesNextToPedro (_evdavio));
		return endSequence;
	}
	
	//Runs At the END OF EVERY MISSION
	//Evdavio Laughs
	private void EvdavioArrivesNextToPedro(Character c) {
		
		Script script = new Script();
		
		// In FINISHSCENE, busy stays set here, because the steps FinishScene appends clear it
		// later.
		if(missionIndex != FINISHSCENE) {
			script
			.Run(EvdavioLaugh)
			.Wait (1f)
			.Run(EvdavioSnort)
			.Wait (1f)
			.Run(()=>{isMissionIntroFinished = false;busy = false;SafeBirdScare(true);_pedro.PlayAnim(CharacterAnim.Attention,true);});
		}
		else {
			script.Run(()=>{SafeBirdScare(true);});
		}
		
		Run(script);
		
	}
	
	public void BirdLandedOnPedro() {
		
		//If this is the Appropriate Mission the Bird Landed, AND The Mission intro is finished
		if(missionIndex != PARROTMISSION || !isMissionIntroFinished) {
			return;
		}
		
		foreach(Bird b in _birds) {
			b.InMission(false);
		}
		
		EndMission();
	}
		
	public void SetBirdMission(bool value) {
		birdMissionCounter = 0;
		foreach(Bird b in _birds) {
			b.InMission(value);
		}
	}
	
	/// <summary>
	/// Birds in mission mode call this for their next perch. The chase ends on the third call, or
	/// when the random pick is Pedro's perch: mission mode is switched off and Pedro's perch is
	/// activated and returned. For example, the calls return a random perch, a random perch, then
	/// pedroPerch.
	/// </summary>
	public GameObject BirdMissionUpdate(string o) {
		birdMissionCounter++;
		
		GameObject perch = GetPerch(null);
		
		if(birdMissionCounter >= 3 || perch == pedroPerch) {
			busy = true;
			_evdavio.Face(_pedro.x);
			
			SetBirdMission(false);
			pedroPerch.SetActive(true);
			
			return pedroPerch;
		}
		
		return perch;
	}
	
	public void PollinateFlower(Flower flower) {
		flower.Pollinated();
	}
	
	//End of Mission #3
	public void FinishScene() {
		missionIndex = FINISHSCENE;
		busy = true;
		Script endSceneScript = EndMissionSequence(pedrosVineComplete,FINISHSCENE, _evdavio);
		endSceneScript
		.Wait(1f)
		.RunWaitable(()=>PresentStoryPromise(jungleCompleteDaddy))
		.Target(_daddy)
		.Run (()=>{
			_daddy.PlayAnim(CharacterAnim.Jump);
			_evdavio.WalkTo(plane.worldPosition + new Vector2(7,0), 12f, 0.2f);
		})
		.CamFollow(0.2f)
		.WaitAll()
		.Run(()=>{busy = false; missionIndex = WALKTOPLANE;})
		;
		Run(endSceneScript);
	}
	
	private void TappedOnPlane() {
		
		busy = true;
		// Clearing mainCharacter and moving to BOARDING stops George following. Evdavio's arrival
		// then continues in ArrivedAtPlane.
		mainCharacter = null;
		missionIndex = BOARDING;
		
		_evdavio.WalkTo (plane.worldPosition, 12f, 0.2f, ArrivedAtPlane);
		_george.WalkTo(plane.worldPosition+new Vector2(4,0), 12f, 0.2f);
	}
	
	/// <summary>
	/// After the final dialogue and a wave, Evdavio boards. George boards 1 second later, and his
	/// boarding callback starts the takeoff.
	/// </summary>
	private void ArrivedAtPlane (Character c) {
		Script finalPopUpScript = new Script ()
			.RunWaitable(()=>PresentStoryPromise(jungleCompleteEvdavioAndPedro))
			.DeferWait(0f)
				.Target(_evdavio)
				.Run (()=>{_evdavio.Face(_pedro.x);
							_evdavio.PlayAnim(CharacterAnim.Wave);})
			.Wait(2f)
			.WaitAll()
			.Run(() => {
			
				missionIndex = BOARDING;
				BoardVehicle(_evdavio, plane, null, false);
				WaitAndRun(()=>BoardVehicle(_george, plane, LastPigEnteredPlane, false),1f);
			
			})
		;
	    Run (finalPopUpScript);
	}

	
	protected override int GetWorldDepthOfCharacter(Character c) {
	
		// Fixed depths for George and Evdavio: 9 and 10.
		if(c == _george) {
			return 9;
		}
		else if(c == _evdavio) {
			return 10;
		}
		
		// Any other character gets depth 0.
		return 0;
	}
	
	/// <summary>
	/// LEAVING also stops George following. The script plays the takeoff sound, the plane's Exit
	/// animation, then fades to the map.
	/// </summary>
	protected void LastPigEnteredPlane(Character c, Entity v){
		missionIndex = LEAVING;
		Run (new Script()
			.PlaySound(planeTakeOffAudio)
			.Wait(2f)
			.Target(plane)
			.PlayAnim("Exit")
			.Wait(2f)
			.Run(FadeToMap));
	}
}
