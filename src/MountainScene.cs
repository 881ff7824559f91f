/*
 * Runs the mountain-top episode as a linear state machine. The state moves from climbing through
 * landing, greeting, echo, bird watching and boarding to take-off. InputDown turns taps on the
 * climber, the family, Danny and the birds into scripted camera moves, narration and state
 * changes. Update animates the ambient parts every frame: trees, clouds, birds, rocks, sun
 * darkening and Danny's wobble. Update also watches the boarding count to start the take-off and
 * leave the scene. Many steps set the scene-wide busy flag and clear it once their script
 * finishes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Lantevan;
using Math = Lantevan.Math;

public class MountainScene : SceneBase
{
	// constants
	private const int STATE_CLIMBING = 0;
	private const int STATE_LANDING = 1;
	private const int STATE_WAIT_FOR_DANNY_TAP = 2;
	private const int STATE_GREETING = 3;
	private const int STATE_ANNOYING = 4;
	private const int STATE_BALANCE = 5;
	private const int STATE_ECHO = 6;
	private const int STATE_BIRD_WATCHING = 7;
	private const int STATE_TIME_TO_GO_HOME = 8;
	private const int STATE_PLANE_PUSH = 9;
	private const int STATE_READY_TO_BOARD = 10;
	private const int STATE_BOARDING = 11;
	private const int STATE_TAKING_OFF = 12;

	// externals
	public Entity _plane;
	public StoryData narrEnjoying;
	public StoryData narrLanded;
	public StoryData narrVeryHigh;
	public StoryData narrDance;
	public StoryData narrEchoIntro;
	public StoryData narrEvdavioEcho;
	public StoryData narrEchoTwo;
	public StoryData narrEchoThree;
	public StoryData narrBirdIntro;
	public StoryData narrBirdOne;
	public StoryData narrBirdTwo;
	public StoryData narrBirdThree;
	public StoryData narrPlane;
	public StoryData narrDaddySaysGo;
	public StoryData narrBye;

	// audio
	public AudioClip planeLand;
	public AudioClip planeTakeOff;
	public AudioClip sceneAudio;
	public AudioClip icePickAudio;

	// objects
	public GameObject _walkToPoint;
	public GameObject cloudRoot;
	public List<Entity> draggableClouds;
	public Image darkenSceneOverlay;
	public GameObject sun;
	public GameObject[] _rocks;
	public GameObject[] _hikePositions;

	// private
	private int hikePositionIndex = 0;
	private Character _daddyDog;
	private Character _danny;
	private Character _evdavio;
	private Character _george;
	private Character _mummy;
	private Character _daddy;
	private Character[] _family;
	public Character mountainEvdavio01;
	public Character mountainEvdavio02;
	/// <summary>
	/// Starts empty so the cloud loop in Update does nothing when cloudRoot is not assigned.
	/// </summary>
	private GameObject[] _clouds = new GameObject[0];
	private GameObject[] _treePivots;
	private GameObject[] _perches;
	private Bird _bird;
	private Bird[] _birds;

	/// <summary>
	/// Counts taps within the current phase. Bird watching uses 0, 1 and 2 to choose narration, and
	/// IntroduceBirdWatching resets it to zero.
	/// </summary>
	private int stateIndex = 0;
	private Vector2 _planeBaseScale;

	/// <summary>
	/// Incremented by PigEnteredPlane. Update starts the take-off once it reaches the family size
	/// of four.
	/// </summary>
	private int _pigsBoardedCount = 0;
	private GameObject _dannyPivot;

	public override void Start()
	{
		base.Start();

		state = STATE_CLIMBING;

		audio.Play( sceneAudio, 0.25f, true, false );

		SCENE_CHARACTER_SCALE = 0.18f;

		_planeBaseScale = _plane.scale;

		// SetEvdavio's return value is kept, so _evdavio is the character that SetEvdavio returns.
		_evdavio = SetEvdavio( GetCharacter( "evdavio" ) );
		_george = GetCharacter( "george" );
		_mummy = GetCharacter( "mummy" );
		_daddy = GetCharacter( "daddy" );
		_daddyDog = GetCharacter( "daddydog" );
		_danny = GetCharacter( "danny" );

		_daddyDog.PlayAnim( CharacterAnim.Climb, true );

		_family = new Character[]
		{
			_evdavio,
			_daddy,
			_mummy,
			_george
		};

		if ( cloudRoot != null )
		{
			// Each direct child of cloudRoot becomes a drifting cloud that Update moves and wraps.
			_clouds = new GameObject[cloudRoot.transform.childCount];
			for ( int i = 0; i < cloudRoot.transform.childCount; i++ )
			{
				_clouds[i] = cloudRoot.transform.GetChild( i ).gameObject;
			}
		}

		_treePivots = GameObject.FindGameObjectsWithTag( "TreePivot" );
		_perches = GameObject.FindGameObjectsWithTag( "Perch" );

		_dannyPivot = GameObject.Find("DannyPivot");

		_daddyDog.PlayAnim("climbing-attention", true);

		camera2d.SetZoom(0.4f);
		// The camera snaps to 2 units below the climber, then eases to 1 below over 2 seconds,
		// which gives a short upward pan on entry.
		camera2d.SetPosition(_daddyDog.x, _daddyDog.y - 2);
		camera2d.SetPosition(_daddyDog.x, _daddyDog.y - 1, 2f, Ease.InOut);

		_birds = FindObjectsOfType<Bird>();

		// Birds take their perch choice from GetPerch and are not activatable. They still react to
		// taps through InputDown during bird watching.
		foreach ( Bird bird in _birds )
		{
			bird.GetPerch = GetPerch;
			bird.depth = 40;
			bird.activatable = false;
			bird.activateRange = 0f;
		}
	}

	private void Introduction()
	{
		// The scene is held busy from here until ReachedSummit clears it after the landing
		// sequence.
		busy = true;

		float t = narrEnjoying.narration.length;

		_daddyDog.PlayAnim( CharacterAnim.Climb, false );
		Script script = new Script()
			.RunWaitable( () =>
			{
				camera2d.SetPosition( _daddyDog.x, _daddyDog.y + 1f, 0.5f, Ease.InOut );
				camera2d.SetZoom( 1.5f, 0.5f );
				return PresentStoryPromise( narrEnjoying );
			} )
			.DeferWait()
			.WaitAll()
			.Run( PlaneLands );

		Run( script );
	}

	private void HitRock( int hikeIndex = -1, Action onComplete = null )
	{
		// Overlapping hits are ignored. The busy flag is cleared again inside the delayed effect
		// once the rocks are thrown.
		if ( _daddyDog.busy )
		{
			// guard
			return;
		}
		
		_daddyDog.busy = true;
	
		// An index outside the hike positions becomes -1. In that case the climber only plays the
		// hit animation in place instead of moving up.
		if ( hikeIndex == -1 || hikeIndex >= _hikePositions.Length)
		{
			hikeIndex = -1;
			_daddyDog.PlayAnim( "hit-rock" );
		}
		else
		{
			_danny.PlayAnim( CharacterAnim.Jump, false );
			_daddyDog.PlayAnim( "climbing2" );

			// wait and reposition
			WaitAndRun( () => _daddyDog.SetPosition( _hikePositions[hikeIndex].transform.position.x,
				_hikePositions[hikeIndex].transform.position.y, 0.4f ), 0.3f );
		}

		// wait and do visual effects
			WaitAndRun( () =>
			{
				PlaySound( icePickAudio );

				// The hit at index 2, which is the third tap, starts the introduction and so the
				// plane landing. This happens only while the scene is still climbing.
				if ( hikeIndex >= 2 && state == STATE_CLIMBING )
				{
					Introduction();
				}

				foreach ( GameObject rock in _rocks )
				{
					rock.SetActive( true );
					// Each rock restarts just up and left of the climber with a random velocity of
					// 0.2 to 3 on each axis. Update deactivates it once it falls below y = -50.
					rock.transform.position = _daddyDog.transform.position + new Vector3( -1, 1.5f, 0 );

					Rigidbody2D rockBody = rock.GetComponent<Rigidbody2D>();

					float x = UnityEngine.Random.Range( 0.2f, 3f );
					float y = UnityEngine.Random.Range( 0.2f, 3f );

					rockBody.velocity = new Vector3( x, y );
					rockBody.AddTorque( UnityEngine.Random.Range( -10f, 10f ) );

					_daddyDog.busy = false;
				}

				onComplete();
			}, 0.65f );
	}

	public override void Update()
	{
        base.Update();

		foreach ( GameObject tree in _treePivots )
		{
			// The sway rate is scaled by each tree's x position, so trees at different x sway out
			// of step.
			float treeDir = Math.Osc( -4f, 4f, Time.time * 0.1f * tree.transform.position.x );
			tree.transform.eulerAngles = Vector3.forward * treeDir;
		}

		foreach ( Bird bird in _birds )
		{
			// Birds patrol only during bird watching. The loop exits on the first bird otherwise.
			if ( state != STATE_BIRD_WATCHING )
			{
				break;
			}

			// move back and forth!
			float birdSpeed = 3.5f - ( bird.index * 0.5f );
			float birdWobble = Math.Osc( -0.02f, 0.02f, Time.time * 2f * Time.timeScale );

			if ( !bird.perchingBird )
			{
				// Non-perching birds bounce between x = -10 and x = 12 by flipping direction at
				// each edge.
				if ( !bird.flipX ) // moving right
				{
					if ( bird.x < 12f )
					{
						bird.Move( birdSpeed * Time.deltaTime, birdWobble );
						bird.flipX = false;
					}
					else
					{
						bird.flipX = true;
					}
				}

				else // moving left (flipX = true)
				{
					if ( bird.x > -10f )
					{
						bird.Move( -birdSpeed * Time.deltaTime, birdWobble );
						bird.flipX = true;
					}
					else
					{
						bird.flipX = false;
					}
				}
			}
		}

		if ( darkenSceneOverlay != null )
		{
			const float MAX_DISTANCE = 2f;
			// The nearest draggable cloud to the sun sets the darkness, and it is capped at 2
			// units.
			float distance = MAX_DISTANCE;

			foreach ( Entity cloud in draggableClouds )
			{
				float diff = Vector2.Distance(cloud.transform.position, sun.transform.position);
				if (diff < distance) 
					distance = diff;
			}

			// Alpha runs from 0 at 2 or more units to 0.5 at 0. For example, a cloud 1 unit from
			// the sun gives (1 - 0.5) * 0.5 = 0.25.
			float darken = (1 - distance / MAX_DISTANCE) * 0.5f;

			darkenSceneOverlay.color = new Color(0f, 0f, 0f, darken);
		}

		foreach ( GameObject cloudObject in _clouds )
		{
			// Larger clouds drift right faster: 0.6 times the x scale per second.
			cloudObject.transform.Translate( cloudObject.transform.localScale.x * 0.6f * Time.deltaTime, 0f, 0f );

			if ( cloudObject.transform.position.x > 35f )
			{
				// A cloud past x = 35 jumps back 70 units, to about -35, so the sky loops.
				cloudObject.transform.Translate( -70f, 0f, 0f );
			}
		}

		// Danny's wobble is started by a tap in InputDown, which sets busy and sub-state 1.
		if ( _danny.busy )
		{
			float dannyShake = Math.Osc( -20f, 20f, Time.time );
			_dannyPivot.transform.eulerAngles = Vector3.forward * dannyShake;
			// After 3 seconds in sub-state 1, the wobble eases back to upright.
			if ( _danny.state == 1 && _danny.timeInState >= 3f )
			{
				// shrug!
				float timeShrugging = ( _danny.timeInState - 3f ) * Time.deltaTime * 100f;

				_dannyPivot.transform.eulerAngles = ( Vector3.forward *
						Mathf.LerpAngle( _dannyPivot.transform.eulerAngles.z, 0f, timeShrugging ) );

				if ( timeShrugging > 1f )
				{
					_danny.busy = false;
					_dannyPivot.transform.eulerAngles = Vector3.zero;
					_danny.state = 0;
				}
			}	
		}

		if ( state == STATE_READY_TO_BOARD )
		{
			float pulse = Math.Osc ( -0.01f, 0.01f, Time.time );

			// X shrinks as y grows, giving a squash-and-stretch pulse around the stored base scale
			// that hints the plane can be tapped.
			_plane.scale = new Vector2( _planeBaseScale.x - pulse, _planeBaseScale.y + pulse );
		}

		// The state change to take-off makes this block run once. LeaveScene fades to the map 4
		// seconds later.
		if ( state == STATE_BOARDING && _pigsBoardedCount >= _family.Length )
		{
			state = STATE_TAKING_OFF;
			PlaySound( planeTakeOff );
			PresentStory( narrBye );
			_plane.PlayAnim( "mountain-take-off" );
			WaitAndRun( LeaveScene, 4f );
		}

		foreach ( GameObject rock in _rocks )
		{
			if ( !rock.activeSelf ) continue;

			if ( rock.transform.position.y < -50f )
			{
				rock.SetActive( false );
			}
		}
	}

	protected override void InputDown( InputState input )
	{
		base.InputDown( input );

		// Outside the wait-for-tap state, tapping Danny starts the wobble instead of the greeting.
		if ( input.entity == _danny && !_danny.busy )
		{
			if ( state == STATE_WAIT_FOR_DANNY_TAP )
			{
				GreetDanny();
			}
			else
			{
				_danny.busy = true;
				_danny.state = 1;
			}
		}
		else if ( input.entity == _bird )
		{
			if ( _bird != null && !_bird.busy )
			{
				_bird.Startle(null, null);
			}
		}
		else if ( input.entity == _daddyDog && !_daddyDog.busy )
		{
			// The first climb tap zooms in and makes the camera follow the climber.
			if ( hikePositionIndex == 0 )
			{
				camera2d.SetZoom( 1.5f );
				camera2d.SetFollowTarget( _daddyDog.transform, 0.2f, float.PositiveInfinity );
			}

			HitRock( hikePositionIndex, () =>
			{
				// This runs 0.65 seconds later, when hikePositionIndex has already been
				// incremented. The taps at indices 0 and 1 restore the attention animation, but
				// the third tap does not.
				if ( hikePositionIndex <= 2 )
				{
					_daddyDog.PlayAnim( CharacterAnim.ClimbingAttention, true );
				}
			} );
			hikePositionIndex++;
		}
		else if ( input.entity == _evdavio && !_evdavio.busy && state != STATE_TIME_TO_GO_HOME )
		{
			if ( state == STATE_WAIT_FOR_DANNY_TAP )
			{
				GreetDanny();
			}
			else if ( state == STATE_BALANCE )
			{
				// In the balance state, the family balances for 4 seconds, Evdavio laughs and the
				// echo intro plays, and the state then moves on to echo.
				busy = true;

				camera2d.SetZoom( 1.8f, 1f );
				camera2d.SetPosition( 1.1f, 2.9f, 1f );

				Run( new Script()
					.Run( () =>
					{
						_evdavio.PlayAnim( CharacterAnim.Balance, false );
						_daddy.PlayAnim( CharacterAnim.Balance, false );
						_mummy.PlayAnim( CharacterAnim.Balance, false );
						_george.PlayAnim( CharacterAnim.Balance, false );
					} )
					.Wait( 4f )
					.Run( () => CharacterLaugh( _evdavio ) )
					.Wait( 1.5f )
					.RunWaitable( () => PresentStoryPromise( narrEchoIntro ) )
					.Wait()
					.Run( () =>
					{
						busy = false;
						state = STATE_ECHO;

						_evdavio.PlayAnim( CharacterAnim.Attention, true );
					} )
					.Wait( 1f )
				);
			}
			else if ( state == STATE_ECHO )
			{
				// In the echo state, the echo narration plays with a slow zoom-out and camera
				// shake, then bird watching begins.
				busy = true;
				_evdavio.busy = true;

				Run( new Script()
					.RunWaitable( () =>
					{
						camera2d.SetPosition( 2.61f, 2.15f, 4f );
						camera2d.SetZoom( 0.9f, 4f, Ease.InOut );
						camera2d.Shake( 0.05f, 4f );
						return PresentStoryPromise( narrEvdavioEcho );
					} )
					.Wait()
					.Run( () => CharacterLaugh( _evdavio ) )
					.Wait( 2f )
					.Run( () =>
					{
						_evdavio.busy = true;
						IntroduceBirdWatching();
					} )
				);
			}
		}
		else if ( state == STATE_BIRD_WATCHING && Array.IndexOf( _birds, input.entity ) != -1 )
		{
			int index = Array.IndexOf( _birds, input.entity );
			Bird bird = _birds[index];

			// A bird that is busy ignores taps until its squawk loop has finished and it has been
			// sent to a perch.
			if ( bird.busy )
			{
				// wait until that bird has finished squawking
				return;
			}

			bird.busy = true;
			bird.SquawkNoise();

			bird.Loop( () =>
			{
				bird.perchingBird = true;		
				bird.FlyToPerch( GetPerch( string.Empty ) );
			} );

			if ( stateIndex == 0 )
			{ 
				PresentStoryPromise( narrBirdOne );
			}

			if ( stateIndex == 1 )
			{
				PresentStoryPromise( narrBirdTwo );
			}

			// Only the third bird tap waits for its narration to finish. It then frees Evdavio and
			// moves to time-to-go-home, which unlocks the family tap below.
			if ( stateIndex == 2 )
			{
				Run( new Script()
					.RunWaitable( () => PresentStoryPromise (narrBirdThree) )
					.DeferWait()
					.WaitAll()
					.Run( () =>
					{
						_evdavio.busy = false;
						_daddy.PlayAnim( CharacterAnim.Attention, true );
						state = STATE_TIME_TO_GO_HOME;
					} )
				);
			}

			stateIndex++;
		}
		else if ( input.entity == _daddy || input.entity == _mummy
				|| input.entity == _george || input.entity == _evdavio)
		{
			// Any family tap here plays Daddy's narration and readies the plane. The plane is made
			// activatable so that tapping it reaches ActivateEntity.
			if ( state == STATE_TIME_TO_GO_HOME )
			{
				busy = true;
				_daddy.PlayAnim( CharacterAnim.Talk, false );
				Run( new Script()
					.RunWaitable ( () => PresentStoryPromise(narrDaddySaysGo) )
					.Wait()
					.Run( () => 
						{
							camera2d.SetFollowTarget( _evdavio.transform, 0.2f, float.PositiveInfinity );
							camera2d.SetZoom( 1f );
							busy = false;
							_plane.activatable = true;
							// mainCharacter is set so Evdavio is the one who activates the plane
							// when it is tapped.
							mainCharacter = _evdavio;
							state = STATE_READY_TO_BOARD;
							CharacterSnort ( _evdavio );
							mainCharacter = _evdavio;
						}
					)
				);
			}
		}
	}

	private void MountainEvdavioAscendAndWait( Character mountainEvdavio )
	{
		// The character is hidden below and left of its place by (-3, -4), then activated and run
		// back up over 2 seconds. It stays busy until it arrives.
		mountainEvdavio.busy = true;

		// stateIndex 1 and 2 choose the second and third echo narrations.
		if ( stateIndex == 1 )
		{
			PresentStoryPromise( narrEchoTwo );
		}

		if ( stateIndex == 2 )
		{
			PresentStoryPromise( narrEchoThree );
		}

		mountainEvdavio.SetPosition( mountainEvdavio.x - 3, mountainEvdavio.y - 4 );
		mountainEvdavio.gameObject.SetActive( true );

		mountainEvdavio.SetPosition( mountainEvdavio.x + 3, mountainEvdavio.y + 4, 2f, null, 0f,
			() =>
			{
				mountainEvdavio.PlayAnim( CharacterAnim.Attention, true );
				mountainEvdavio.busy = false;
			} );

		mountainEvdavio.PlayAnim( CharacterAnim.Run, true );
	}

	private void IntroduceBirdWatching()
	{
		camera2d.SetZoom( 1f, 4f, Ease.InOut );
		Script script = new Script()
			.RunWaitable( () =>
				{
					return PresentStoryPromise( narrBirdIntro );
				} )
			.Wait()
			.Run( () =>
			{
				// stateIndex is reset so the bird-tap count starts from zero.
				busy = false;
				_evdavio.busy = true;
				stateIndex = 0;
				state = STATE_BIRD_WATCHING;
			} );

		Run( script );
	}

	private void LeavePlane( Entity e, object o )
	{
		_plane.PlayAnim( "mountain-parked" );
	}

	private void PlaneLands()
	{
		// Landing sequence: shake and follow the plane, wait 8 seconds, play the landed narration,
		// unload the family, then walk them to the summit.
		state = STATE_LANDING;
		camera2d.Shake( 0.025f, 8f );
		camera2d.SetFollowTarget( _plane.transform, 0.2f, float.PositiveInfinity );
		camera2d.SetZoom( 0.8f, 0.2f );
		PlaySound( planeLand );
		_plane.PlayAnim( "mountain-landing" );
		Script script = new Script()
			.Wait( 8f )
			.RunWaitable( () =>
					{
						return PresentStoryPromise( narrLanded );
					} )
			.DeferWait()
			.WaitAll()
			.Run( () =>
			{
				foreach ( Character c in _family )
				{
					ExitVehicle( c );
				}
			} )
			.Wait( 0.5f )
			.Run( () =>
			{
				camera2d.SetPosition( 2.61f, 2.15f, 1f );
				camera2d.SetZoom( 1f, 1f );

				// Downward gravity is set before the walk.
				gravity = new Vector2( 0f, -15f );


				float xoffset = 0;

				// Evdavio and Mummy each push later walkers 0.3 further left, so Evdavio stands at the
				// point, Daddy and Mummy 0.3 left, and George 0.6 left.
				foreach ( Character c in _family )
				{
					c.orientateToFloor = true;
					c.shadow.enabled = false;
					Vector2 pos = new Vector2( 0f, 0f );
					pos.Set ( _walkToPoint.transform.position.x - xoffset, _walkToPoint.transform.position.y );
					// ReachedSummit is called once per family member.
					c.WalkTo( pos , 2f, 0.3f, ReachedSummit );

					if ( c == _evdavio )
					{
						xoffset += 0.3f;
					}

					if ( c == _mummy )
					{
						xoffset += 0.3f;
					}
				}
			} )
			.Wait( 1.5f );

		Run( script );
	}

	private void ReachedSummit( Character c )
	{
		// Only Evdavio's arrival unlocks input; the others' callbacks are ignored.
		if ( c == _evdavio )
		{
			_evdavio.PlayAnim( CharacterAnim.Attention, true );
			// wait for evdavio to press the button
			busy = false;
			_evdavio.draggable = false;
			state = STATE_WAIT_FOR_DANNY_TAP;
		}
	}

	private void GreetDanny()
	{
		_danny.PlayAnim( CharacterAnim.Idle );
		_evdavio.PlayAnim( CharacterAnim.Talk );
		// Greeting plays two narrations with a zoom onto Evdavio, then leaves the scene idle in
		// the echo state with Evdavio at attention after 1 second.
		state = STATE_GREETING;

		Script script = new Script()
			.RunWaitable( () => PresentStoryPromise( narrVeryHigh ) )
			.DeferWait()
			.WaitAll()
			.RunWaitable( () =>
			{
				camera2d.SetPosition( _evdavio.position + new Vector2 ( -0.25f, 1.2f ), 1f );
				camera2d.SetZoom ( 1.6f, 1f );
				return PresentStoryPromise( narrEchoIntro );
			} )
			.Run( () =>
			{
				state = STATE_ECHO;
			} )	
			.Wait()
			.WaitAll()
			.Run( () =>
			{
			busy = false;
			CharacterSnort( _evdavio );
			state = STATE_ECHO;

			WaitAndRun( () =>
			{
				_evdavio.PlayAnim( CharacterAnim.Attention, true );
			}, 1f);

			} );


		Run( script );
	}

	protected override void ActivateEntity( Entity e, Character c )
	{
		base.ActivateEntity ( e, c );

		if ( e == _plane )
		{
			foreach ( Character p in _family )
			{
				// Each family member boards with PigEnteredPlane as the arrival callback, and
				// Update waits for all of these callbacks.
				BoardVehicle( p, _plane, PigEnteredPlane, false );
			}
		state = STATE_BOARDING;
		busy = true;
		}
	}

	private void PigEnteredPlane( Character c, Entity plane )
	{
		_pigsBoardedCount++;
	}

	public GameObject GetPerch( string exception )
	{
		// The first candidate is a random perch, and the loop below retries it.
		GameObject perch = _perches[UnityEngine.Random.Range( 0, _perches.Length )];

		// Up to 10 random picks; if none is active and differs from the exception, the first
		// perch is returned regardless.
		for ( int i = 0; i < 10; i++ )
		{
			bool acceptablePerch = perch.name != exception;
			if ( perch.activeSelf && acceptablePerch )
			{
				return perch;
			}
			else
			{
				perch = _perches[UnityEngine.Random.Range( 0, _perches.Length )];
			}			
		}

		return _perches[0];
	}

	// We want to give a load of specific layering depth values to characters,
    // so we can get maximum control over what draws on top of what.
    protected override int GetWorldDepthOfCharacter(Character c)
    {
        // Evdavio draws highest at 10. Characters not listed get 0.
        if (c == _daddy) return 7;
        if (c == _mummy) return 8;
        if (c == _george) return 9;
        if (c == _evdavio) return 10;

        return 0;
    }

	private void LeaveScene()
	{
		FadeToScene( "map" );
	}
}
