/*
 * Runs a scripted snow level as a small state machine. After the plane intro, tapping Suzy
 * advances through the missions in order: greeting her, following her to the hole, activating the
 * hole to spawn penguins up to eight, nudging penguins into the hole until five remain, and
 * finding the penguin wearing Suzy's hat. The outro follows, and tapping the plane flies Evdavio
 * off and loads the map. The state field decides whether a tap on Suzy starts the next mission,
 * mission activations are handled, or the plane is awaited, while _missionIndex picks the mission.
 * The inherited busy flag is held while stories or walks play and blocks most input.
 */
using System.Collections.Generic;
using Lantevan;
using UnityEngine;

internal class SnowScene : SceneBase
{
	private const float PENGUIN_GRAVITY = 25f;

	/// <summary>
	/// Size of the penguin pool; it is also the count that ends the penguin hunt.
	/// </summary>
	private const int MAX_PENGUINS = 8;

	private const int STATE_PROMPTING_FOR_NEXT_MISSION = 1;

	private const int STATE_MISSION = 2;

	private const int STATE_WAITING_FOR_PLANE_TAP = 3;

	private const int STATE_FINISHED = 4;

	private const int MISSION_GREET_SUZY = 1;

	private const int MISSION_FOLLOW_SUZY = 2;

	private const int MISSION_FIND_PENGUINS = 3;

	private const int MISSION_CULL_PENGUINS = 4;

	private const int MISSION_LOST_ITEM = 5;

	private const int MISSION_COMPLETED_ALL = 6;

	public Entity hole;

	public Character suzy;

	public Character evdavio;

	public EntityAutoDepthSort evdavioDepthSort;

	public GameObject suzyIntroPos;

	public GameObject hat;

	public Entity plane;

	public Entity waterSplash;

	public GameObject cameraFollowObject;

	public StoryData meetingOne;

	public StoryData meetingTwo;

	public StoryData findPenguins;

	public StoryData findMorePenguins;

	public StoryData narrOne;

	public StoryData narrTwo;

	public StoryData narrThree;

	public StoryData narrFour;

	public StoryData narrFive;

	public StoryData narrSix;

	public StoryData narrSeven;

	public StoryData keepGoing;

	public StoryData enoughPenguins;

	public StoryData tooManyPenguins;

	public StoryData aFewMore;

	public StoryData perfectNumberOfPenguins;

	public StoryData PenguinHat;

	public StoryData ending;

	public StoryData byeSuzy;

	public StoryData byeEvdavio;

	public AudioClip popSFX;

	public AudioClip planeLandSFX;

	public AudioClip planeLeaveSFX;

	public AudioClip splashSFX;

	public GameObject _evdavioAtHolePosition;

	private Penguin _spawningPenguin;

	private Penguin[] _penguins;

	/// <summary>
	/// Mission to run or being run; one of the MISSION_ constants.
	/// </summary>
	private int _missionIndex;

	/// <summary>
	/// Penguins nudged so far during the cull mission.
	/// </summary>
	private int _cullCount;

	private Vector2 _suzyStartPosition;

	private Penguin penguinWithHat;

	private Vector2 _planeBaseScale;

	public Sprite hatSprite;

	public List<WearableItemData> suzyClothes;

	private Spine.Skeleton suzySkeleton;

	private Spine.Skeleton penguinSkeleton;

	public override void Awake()
	{
		base.Awake();
		// Penguins are pooled: the ones placed in the scene fill the first slots and the rest are
		// clones of the first, so the scene must contain at least one penguin. Inactive clones are
		// what SpawnPenguin activates.
		_penguins = new Penguin[MAX_PENGUINS];
		Penguin[] scenePenguins = Object.FindObjectsOfType<Penguin>();
		scenePenguins.CopyTo(_penguins, 0);
		for (int i = scenePenguins.Length; i < MAX_PENGUINS; i++)
		{
			Penguin penguin = (Penguin)_penguins[0].Clone();
			penguin.index = i;
			penguin.gameObject.SetActive(false);
			_penguins[i] = penguin;
		}
		for (int j = 0; j < scenePenguins.Length; j++)
		{
			scenePenguins[j].index = j;
			scenePenguins[j].Wander();
		}
		// Suzy walks back to this spot in the follow mission after the intro moves her.
		_suzyStartPosition = suzy.position;
		// Kept so the waiting-for-plane wobble in Update oscillates around the original scale.
		_planeBaseScale = plane.scale;
	}

	public override void Start()
	{
		base.Start();
		SCENE_CHARACTER_SCALE = 0.3f;
		suzySkeleton = suzy.gameObject.GetComponent<Spine.Unity.SkeletonRenderer>().skeleton;
		evdavio = SetEvdavio(mainCharacter);
		// Clearing mainCharacter after SetEvdavio means GetWorldDepthOfCharacter returns 0 for Evdavio
		// from here on.
		mainCharacter = null;
		// Parked far off-screen until Splash moves it into view.
		waterSplash.SetPosition(1000f, 1000f);
		hole.SetScale(1.3f, 1f);
		PlayIntro();
	}

	public void PlayIntro()
	{
		busy = true;
		suzy.position = suzyIntroPos.transform.position;
		camera2d.SetFollowTarget(plane.transform, 0.1f);
		camera2d.SetZoom(0.8f, 0f);
		PlaySound(planeLandSFX);
		plane.PlayAnim("plane landing");
		// The timed intro lets the plane land, has Evdavio get out, zooms the camera in, then
		// walks her up to Suzy and clears busy.
		Run(new Script().Wait(5f).Run(delegate()
		{
			ExitVehicle(evdavio, 0f);
			camera2d.SetZoom(1f, 0.5f);
			camera2d.SetFollowTarget(cameraFollowObject.transform, 0.1f);
		}).Wait(0.3f)
			.Run(delegate()
			{
				evdavioDepthSort.enabled = true;
			})
			.Wait(1.2f)
			.Anim(2f, Ease.Out)
			.CamZoom(1.1f)
			.EndAnim()
			.Run(delegate()
			{
				evdavio.WalkTo(suzyIntroPos.transform.position + Vector3.left * 2f, -1f, 0.2f, delegate
				{
					busy = false;
					CharacterSnort(evdavio);
				});
			}));
		// Runs straight away while the intro script is still playing; the busy flag keeps taps on
		// Suzy ignored until Evdavio finishes walking.
		PromptForMission(MISSION_GREET_SUZY);
	}

	private void PromptForMission(int missionIndex)
	{
		_missionIndex = missionIndex;
		state = STATE_PROMPTING_FOR_NEXT_MISSION;
		suzy.PlayAnim(CharacterAnim.Attention);
	}

	protected override void InputDown(InputState input)
	{
		base.InputDown(input);
		Entity entity = input.entity;
		// Penguins squawk when tapped only while neither the scene nor that penguin is busy.
		if (!busy && input.entity is Penguin && !input.entity.busy)
		{
			(input.entity as Penguin).Squawk();
		}
		if (state == STATE_WAITING_FOR_PLANE_TAP && entity == plane)
		{
			TappedOnPlane();
		}
		// Everything below handles taps on Suzy, which count only while she is prompting for a
		// mission and nothing is busy.
		if (state != STATE_PROMPTING_FOR_NEXT_MISSION || entity != suzy || suzy.busy || busy)
		{
			return;
		}
		suzy.PlayAnim(CharacterAnim.Idle);
		if (_missionIndex == MISSION_GREET_SUZY)
		{
			busy = true;
			camera2d.SetZoom(2f, 1f);
			// DeferWait and WaitAll hold the script until the meeting story finishes, and only
			// then is the follow mission queued and input released.
			Script script = new Script().RunWaitable(() => PresentStoryPromise(meetingOne)).DeferWait().WaitAll()
				.Run(delegate()
				{
					suzy.PlayAnim(CharacterAnim.Attention);
					_missionIndex = MISSION_FOLLOW_SUZY;
					busy = false;
					CharacterSnort(evdavio);
				});
			Run(script);
		}
		else if (_missionIndex == MISSION_FOLLOW_SUZY)
		{
			busy = true;
			Script script = new Script().RunWaitable(() => PresentStoryPromise(meetingTwo)).Wait(0f).Run(delegate()
			{
				camera2d.SetFollowTarget(cameraFollowObject.transform, 0.2f);
				// Suzy and Evdavio walk at the same time, Suzy back to her start spot and Evdavio
				// to the hole. Suzy's arrival prompts the penguin hunt, and Evdavio's arrival
				// clears busy.
				suzy.WalkTo(_suzyStartPosition, -1f, 0f, delegate(Character c)
				{
					PromptForMission(MISSION_FIND_PENGUINS);
					suzy.Face(evdavio.x);
				});
				evdavio.WalkTo(_evdavioAtHolePosition.transform.position, -1f, 0.1f, delegate
				{
					busy = false;
					CharacterSnort(evdavio);
				});
			});
			Run(script);
		}
		else if (_missionIndex == MISSION_FIND_PENGUINS)
		{
			StartPenguinHunt();
		}
		else if (_missionIndex == MISSION_CULL_PENGUINS)
		{
			StartPenguinCull();
		}
		else if (_missionIndex == MISSION_LOST_ITEM)
		{
			StartItemSearch();
		}
	}

	private void Splash(Vector2 pos)
	{
		waterSplash.SetPosition(pos);
		waterSplash.PlayAnim("splat", false, delegate
		{
			waterSplash.SetPosition(1000f, 1000f);
		});
		PlaySound(splashSFX, 1.5f);
	}

	protected override void ActivateEntity(Entity entity, Character character)
	{
		base.ActivateEntity(entity, character);
		if (state != STATE_MISSION)
		{
			return;
		}
		if (_missionIndex == MISSION_FIND_PENGUINS)
		{
			// A new penguin spawns only once the previous one has landed, because Update clears
			// _spawningPenguin when its jump ends.
			if (entity != hole || _spawningPenguin != null)
			{
				return;
			}
			camera2d.SetZoom(1f, 1f);
			SpawnPenguin(hole);
			Splash(hole.position);
			int activePenguinCount = GetActivePenguinCount();
			// The count includes the one just spawned. The second penguin gets a blocking story,
			// counts three to seven get narration only, and reaching eight ends the hunt.
			if (activePenguinCount == 2)
			{
				busy = true;
				Run(new Script().RunWaitable(() => PresentStoryPromise(findMorePenguins)).Wait(0f).Run(delegate()
				{
					busy = false;
					CharacterSnort(evdavio);
				}));
			}
			else if (activePenguinCount == 3)
			{
				PresentStoryPromise(narrTwo);
			}
			else if (activePenguinCount == 4)
			{
				PresentStoryPromise(narrThree);
			}
			else if (activePenguinCount == 5)
			{
				PresentStoryPromise(narrFour);
			}
			else if (activePenguinCount == 6)
			{
				PresentStoryPromise(narrFive);
			}
			else if (activePenguinCount == 7)
			{
				PresentStoryPromise(narrSix);
			}
			else if (activePenguinCount >= MAX_PENGUINS)
			{
				EndPenguinHunt();
			}
		}
		else if (_missionIndex == MISSION_CULL_PENGUINS)
		{
			Penguin penguin = entity as Penguin;
			// The test passes while the count is 0, 1 or 2, so at most three penguins are nudged.
			// From eight that leaves five, which is where Update ends the cull.
			if (penguin != null && _cullCount <= 2)
			{
				_cullCount++;
				if (_cullCount == 1)
				{
					PresentStoryPromise(narrOne);
				}
				else if (_cullCount == 2)
				{
					PresentStoryPromise(narrTwo);
				}
				// Nudge pushes the penguin toward the hole; Update makes it fall once it gets
				// within 2 units.
				EvdavioWorldApp.audio.Poke();
				penguin.Nudge(hole.position);
			}
		}
		else if (_missionIndex == MISSION_LOST_ITEM && entity == penguinWithHat)
		{
			EvdavioWorldApp.audio.Poke();
			PlayOutro();
		}
	}

	private void SwapHats()
	{
		PlaySound(popSFX);
		suzy.Wear(suzyClothes);
		// The penguin's hat goes back to Suzy via her clothes list, and the penguin returns to
		// idle.
		penguinWithHat.WearHat(null);
		penguinWithHat.state = Penguin.STATE_IDLE;
		penguinWithHat.Squawk();
	}

	private int GetActivePenguinCount()
	{
		int count = 0;
		foreach (Penguin penguin in _penguins)
		{
			if (penguin.gameObject.activeSelf)
			{
				count++;
			}
		}
		return count;
	}

	private void StartPenguinHunt()
	{
		// Frames the hole area for the hunt; PlayOutro uses the same framing.
		camera2d.SetPosition(6.5f, -1.14f, 1f);
		camera2d.SetZoom(2.5f, 1f);
		busy = true;
		Run(new Script().RunWaitable(() => PresentStoryPromise(findPenguins)).Wait(0f).Run(delegate()
		{
			CharacterSnort(evdavio);
			state = STATE_MISSION;
			busy = false;
		}));
	}

	private void EndPenguinHunt()
	{
		busy = true;
		Run(new Script().RunWaitable(() => PresentStoryPromise(narrSeven)).Wait(0f).RunWaitable(() => PresentStoryPromise(enoughPenguins))
			.Wait(0f)
			.Run(delegate()
			{
				CharacterSnort(evdavio);
				PromptForMission(MISSION_CULL_PENGUINS);
				busy = false;
			}));
	}

	private void StartPenguinCull()
	{
		state = STATE_MISSION;
		busy = true;
		Run(new Script().RunWaitable(() => PresentStoryPromise(tooManyPenguins)).Wait(0f).Run(delegate()
		{
			CharacterSnort(evdavio);
			state = STATE_MISSION;
			busy = false;
		}));
	}

	/// <summary>
	/// Called every frame once five or fewer penguins remain, so the busy check makes the story and
	/// the lost-item prompt start only once.
	/// </summary>
	private void EndPenguinCull()
	{
		if (!busy)
		{
			busy = true;
			Run(new Script().RunWaitable(() => PresentStoryPromise(perfectNumberOfPenguins)).Wait(0f).Run(delegate()
			{
				CharacterSnort(evdavio);
				PromptForMission(MISSION_LOST_ITEM);
				evdavio.Face(suzy.x);
				busy = false;
			}));
		}
	}

	private void StartItemSearch()
	{
		busy = true;
		// The hat penguin comes from the pool like any other. By now five penguins are active, so
		// a free slot exists.
		penguinWithHat = SpawnPenguin(hole);
		penguinWithHat.WearHat(suzyClothes[0].sprite);
		evdavio.WalkTo(_evdavioAtHolePosition.transform.position, 0f, 0.1f, null);
		Run(new Script().RunWaitable(() => PresentStoryPromise(PenguinHat)).Wait(0f).Run(delegate()
		{
			evdavio.Face(suzy.x);
			CharacterSnort(evdavio);
			state = STATE_MISSION;
			busy = false;
		}));
	}

	private Penguin SpawnPenguin(Entity origin)
	{
		// The first inactive pool slot is used, and the random fallback runs only when every
		// penguin is already active.
		foreach (Penguin penguin in _penguins)
		{
			if (!penguin.gameObject.activeSelf)
			{
				_spawningPenguin = penguin;
				break;
			}
		}
		if (_spawningPenguin == null)
		{
			_spawningPenguin = _penguins[Random.Range(0, _penguins.Length)];
		}
		_spawningPenguin.gameObject.SetActive(true);
		_spawningPenguin.position = origin.position + new Vector2(0f, -2f);
		_spawningPenguin.activatable = true;
		int index = _spawningPenguin.index;
		int rowCount = 4;
		// Penguins land in rows below the hole and alternate left and right. For index 5: row = 2
		// % 4 = 2, landing y = hole.y - 2/4 × 4 = hole.y - 2, xSpeed = -4, and because the row is
		// even, -6.
		int row = Mathf.FloorToInt(index / 2) % rowCount;
		float y = hole.position.y - (float)row / rowCount * 4f;
		float xSpeed = 4 * ((index % 2 == 0) ? 1 : -1);
		if (row % 2 == 0)
		{
			xSpeed *= 1.5f;
		}
		// Drawn one depth above Evdavio while jumping, and the shadow stays off until it lands.
		_spawningPenguin.Jump(new Vector2(xSpeed, 12f), y, evdavio.depth + 1);
		_spawningPenguin.shadow.enabled = false;
		return _spawningPenguin;
	}

	private void DespawnPenguin(Penguin penguin, Entity destination)
	{
		penguin.gameObject.SetActive(false);
	}

	protected override int GetWorldDepthOfCharacter(Character c)
	{
		if (c == mainCharacter)
		{
			return 10;
		}
		return 0;
	}

	private void PlayOutro()
	{
		busy = true;
		_missionIndex = MISSION_COMPLETED_ALL;
		// Neither length is read afterward in this method.
		float byeSuzyLength = byeSuzy.narration.length;
		float byeEvdavioLength = byeEvdavio.narration.length;
		// Walks the hat penguin to Suzy, swaps the hat, plays the ending and goodbye stories in
		// turn, zooms out, then sends Evdavio to the plane and waits for a tap on it.
		Run(new Script().Run(delegate()
		{
			camera2d.SetPosition(6.5f, -1.14f, 0.2f);
			camera2d.SetZoom(2.5f, 0.2f);
		}).Wait(0.2f)
			.Run(delegate()
			{
				penguinWithHat.SetPosition(suzy.position + new Vector2(-2f, -3f));
				penguinWithHat.state = Penguin.STATE_WANDERING;
				penguinWithHat.flipX = true;
				penguinWithHat.PlayAnim("waddle", true);
				penguinWithHat.SetPosition(suzy.position + new Vector2(-1f, -1f), 1f);
			})
			.Wait(1f)
			.Run(delegate()
			{
				SwapHats();
				penguinWithHat.state = Penguin.STATE_WANDERING;
				penguinWithHat.flipX = false;
				penguinWithHat.PlayAnim("waddle", true);
				penguinWithHat.SetPosition(suzy.position + new Vector2(-2f, -4f), 1f);
			})
			.RunWaitable(() => PresentStoryPromise(ending))
			.Wait(0f)
			.RunWaitable(delegate()
			{
				evdavio.PlayAnim(CharacterAnim.Talk, false);
				return PresentStoryPromise(byeSuzy);
			})
			.Wait(0f)
			.RunWaitable(delegate()
			{
				suzy.PlayAnim(CharacterAnim.Talk, false);
				return PresentStoryPromise(byeEvdavio);
			})
			.Wait(0f)
			.Anim(1.5f, Ease.InOut)
			.CamZoom(0.8f)
			.EndAnim()
			.Run(delegate()
			{
				camera2d.SetFollowTarget(evdavio.transform, 0.2f);
				mainCharacter = null;
				// Evdavio is set to depth sorting off only on arrival, so she is drawn correctly
				// against the plane when boarding.
				evdavio.WalkTo(plane.position, -1f, 2f, delegate
				{
					evdavioDepthSort.enabled = false;
					state = STATE_WAITING_FOR_PLANE_TAP;
					busy = false;
				});
			}));
	}

	private void TappedOnPlane()
	{
		busy = true;
		state = STATE_FINISHED;
		// Takeoff runs one second after boarding, so the board animation has time to play.
		BoardVehicle(evdavio, plane, null, false);
		WaitAndRun(TakeOff, 1f);
	}

	protected override int GetVehicleDepthOfCharacter(Character c, Entity vehicle = null)
	{
		if (c == evdavio)
		{
			return -15;
		}
		return 0;
	}

	protected override Vector2 GetVehiclePositionOfCharacter(Character c, Entity vehicle = null)
	{
		if (c == evdavio)
		{
			return new Vector2(-1.46f, 0.63f);
		}
		return new Vector2(0f, 0f);
	}

	private void TakeOff()
	{
		PlaySound(planeLeaveSFX);
		plane.PlayAnim("plane leave");
		WaitAndRun(delegate
		{
			// Penguins fall over 5 seconds into takeoff, and the map scene fades in 2 seconds
			// later.
			AllPenguinsFallOver();
		}, 5f);
		WaitAndRun(delegate
		{
			FadeToScene("map");
		}, 7f);
	}

	private void AllPenguinsFallOver()
	{
		foreach (Penguin penguin in _penguins)
		{
			penguin.flipX = false;
			penguin.FallOver();
		}
	}

	public override void Update()
	{
		base.Update();
		// A spawned penguin starts wandering once its jump lands, and clearing the field lets the
		// hole spawn the next penguin.
		if (_spawningPenguin != null && !_spawningPenguin.isJumping)
		{
			_spawningPenguin.Wander();
			_spawningPenguin = null;
		}
		if (state == STATE_WAITING_FOR_PLANE_TAP)
		{
			// Width and height move in opposite directions by up to 0.01, giving the plane a
			// slight squash-and-stretch pulse while it waits to be tapped.
			float scaleOsc = Math.Osc(-0.01f, 0.01f, Time.time);
			plane.scale = new Vector2(_planeBaseScale.x - scaleOsc, _planeBaseScale.y + scaleOsc);
		}
		// The hole checks below run only while the cull mission is active.
		if (state != STATE_MISSION || _missionIndex != MISSION_CULL_PENGUINS)
		{
			return;
		}
		for (int i = 0; i < _penguins.Length; i++)
		{
			Penguin penguin = _penguins[i];
			if (!penguin.gameObject.activeSelf)
			{
				continue;
			}
			if (!penguin.isFalling)
			{
				if (penguin.DistanceTo(hole.position) < 2f)
				{
					// Falling penguins are drawn above Evdavio, the splash plays 0.6 s later, and
					// once a penguin has dropped 2 units below the hole it is returned to the
					// pool.
					penguin.Fall(evdavio.depth + 1);
					WaitAndRun(delegate
					{
						Splash(hole.position);
					}, 0.6f);
				}
			}
			else if (penguin.position.y < hole.position.y - 2f)
			{
				DespawnPenguin(penguin, hole);
			}
		}
		// The cull ends at five or fewer active penguins; EndPenguinCull's busy check stops the
		// story from starting again each frame.
		if (GetActivePenguinCount() <= 5)
		{
			EndPenguinCull();
		}
	}
}
