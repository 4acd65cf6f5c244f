/*
 * Replays a prerecorded ride for a non-player rider and animates it to match. Start launches
 * LoadPathFile, which waits until numPoint is set, picks a sample interval from the current board
 * number and deserializes a Header of MoveData samples from StreamingAssets. After LetsGo,
 * FixedUpdate moves the rigidbody between consecutive samples while Update reads each sample's
 * flags to choose the playAnimations routine, attach or remove the kite, start tricks and falls,
 * and raycast for rock terrain and landings. Playback stops and the win animation plays when the
 * next sample has no position.
 */
using UnityEngine;
using System.Collections;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System;

/// <summary>
/// Expects on the same object a Rigidbody, Animation and AudioSource, plus child transforms
/// "snowKite", "ikLeft", "ikRight" (each with ownIkLimb) and "locator", all looked up in Start.
/// </summary>
public class NPCtracker : MonoBehaviour {

	/// <summary>
	/// Filled by LoadPathFile; InterpolateBody reads traffic from it, so LetsGo must not fire
	/// before traffic is assigned.
	/// </summary>
	private Header loadedData;
	/// <summary>
	/// Gates both FixedUpdate and Update; set by LetsGo and cleared when the recording runs out.
	/// </summary>
	private bool start;

	[System.NonSerialized] public float	velocity;
	[System.NonSerialized] public bool  fallingOn;
	[System.NonSerialized] public float turn;
	[System.NonSerialized] public bool	jump;
	[System.NonSerialized] public bool	terrainRock;
	[System.NonSerialized] public bool	onSurface;
	bool parashyute, pipe;
	sbyte trickLevel;

	//Данные для перемещения
	Vector3		posFrom, posTo;
	Quaternion	rotFrom, rotTo;
	/// <summary>
	/// Time.timeSinceLevelLoad at LetsGo; the playback position is measured from here.
	/// </summary>
	float		startTime;
	/// <summary>
	/// Latches after the first fall so FallingON is not restarted every frame while the sample flag
	/// stays on.
	/// </summary>
	bool		fallingCont;

	//IK
	ownIkLimb IKleft;
	ownIkLimb IKright;

	//Регулирование времени проигрывания траектории
	private float[] timeSteps = new float[] {0.215f, 0.2105f, 0.206f, 0.2015f, 0.197f, 0.1925f, 0.188f, 0.1835f, 0.179f, 0.1745f, 0.17f};//Интервал между проигрываемыми позициями

	/// <summary>
	/// Fallback interval kept when LoadPathFile finds no matching case.
	/// </summary>
	private float timeStep = 0.21f;

	[System.NonSerialized]
	public int numPoint = -1;

	private Transform		locator;

	//Snowkite
	private bool		snowKite_snap;
	private GameObject	snowKite;
	private Transform	snowKite_point;

	/// <summary>
	/// Takeoff time, or 0 while on the ground; CheckTerrain uses 0 as the not-airborne marker.
	/// </summary>
	private float		timeFly;
	private bool		flying;
	private Rigidbody	cRigidbody;
	private Transform	cTransform;
	private Animation	cAnimation;
	private AudioSource	cAudio;
	public AudioClip	rock_touch;
	public AudioClip	money;

	AnimationState idleR;
	AnimationState UP_final;
	AnimationState idle_of_speed;
	AnimationState random_ravnovesie;
	AnimationState falling_short;
	AnimationState anim_fallig;
	AnimationState down, down_hard;
	AnimationState parashute_idle;
	AnimationState rail_move_idle;
	AnimationState new_jump_flip;
	AnimationState new_jump_spin;
	AnimationState new_jump_backflip;
	AnimationState new_jump_backflip_grab;
	AnimationState new_jump_fakie_flair_180;
	AnimationState new_jump_flip_grab;
	AnimationState new_jump_misty_flip_180;
	AnimationState new_jump_misty_flip_360;
	AnimationState new_jump_moebius_360;
	AnimationState new_jump_spin_grab;
	AnimationState new_jump_switch;
	AnimationState new_jump_switch_grab;

	float animStepOffset;
	/// <summary>
	/// Holds the routine Update calls each frame; Update, TricON and TricOff swap it between the
	/// standard, kite, pipe and trick variants.
	/// </summary>
	Del playAnimations;
	//Sound
	[System.NonSerialized]
	public string NPCname;
	public string	sex;

	private delegate void Del();

	#region Start

	void Start() 
	{
		// Runs first so the coroutine is already waiting for numPoint while the rest of setup
		// continues.
		StartCoroutine(LoadPathFile());

		playAnimations = playAnimations_standart;

		// Depends on sex, which must already hold its inspector value here.
		NPCname = GetName();
		
		cTransform = transform;
		cRigidbody = rigidbody;
		cAnimation = animation;

		cAudio = audio;
		// Replaces the inspector value of rock_touch with the clip the AudioSource starts with.
		rock_touch = cAudio.clip;

		snowKite_point = cTransform.Find("snowKite");

		IKleft = cTransform.Find("ikLeft").GetComponent<ownIkLimb>();
		IKright = cTransform.Find("ikRight").GetComponent<ownIkLimb>();

		locator = cTransform.Find("locator");

		idleR = cAnimation["idle_R"];
		idleR.wrapMode = WrapMode.Loop;
		
		UP_final = cAnimation["jump_UP_idle_final_R"];
		UP_final.speed = 0.6f;
		// Layer 7 sits above the trick (6) and landing (5) layers, so the jump-up clip takes
		// precedence over them while it plays.
		UP_final.layer = 7;
		
		rail_move_idle = cAnimation["rail_move_idle_R"];
		rail_move_idle.wrapMode = WrapMode.Loop;
		
		parashute_idle = cAnimation["parashute_idle_R"];
		parashute_idle.wrapMode = WrapMode.Loop;
	
		//idle of speed
		idle_of_speed = cAnimation["add_idle_of_speed"];
		// Additive layer whose pose is set by normalizedTime in AddSpeedIdle, so speed bends the
		// base idle rather than replacing it.
		idle_of_speed.layer = 1;
		idle_of_speed.blendMode = AnimationBlendMode.Additive;
		idle_of_speed.wrapMode = WrapMode.ClampForever;
		idle_of_speed.weight = 1;
		idle_of_speed.enabled = true;	
		
		//random ravnovesie
		random_ravnovesie = cAnimation["add_random_ravnovesie"];
		random_ravnovesie.layer = 2;
		random_ravnovesie.blendMode = AnimationBlendMode.Additive;
		random_ravnovesie.wrapMode = WrapMode.Loop;
		// Starts silent; AddSpeedIdle raises this weight only at low speed.
		random_ravnovesie.weight = 0;
		random_ravnovesie.enabled = true;

		
		falling_short = animation["falling_short"];
		falling_short.wrapMode = WrapMode.Once;
		falling_short.layer = 7;
		
		//down
		down = cAnimation["add_down_R"];
		down.layer = 5;
		down.blendMode = AnimationBlendMode.Additive;
		down.wrapMode = WrapMode.Once;
		down.weight = 0;
		// Disabled with zero weight until PlayDownAnimation sets a weight from the airtime and
		// enables it.
		down.enabled = false;
		
		//down_hard
		down_hard = cAnimation["add_down_hard"];
		down_hard.layer = 5;
		down_hard.blendMode = AnimationBlendMode.Additive;
		down_hard.wrapMode = WrapMode.Once;
		down_hard.weight = 0;
		down_hard.enabled = false;

		// All trick clips play at 80% speed, and PlayTrick schedules TricOff using each clip's
		// length.
		float trickSpeed = 0.8f;

		new_jump_backflip = cAnimation["new_jump_backflip"];
		new_jump_backflip.layer = 6;
		new_jump_backflip.blendMode = AnimationBlendMode.Blend;
		new_jump_backflip.wrapMode = WrapMode.Once;
		new_jump_backflip.weight = 0;
		new_jump_backflip.speed = trickSpeed;
		new_jump_backflip.enabled = false;

		new_jump_backflip_grab = cAnimation["new_jump_backflip_grab"];
		new_jump_backflip_grab.layer = 6;
		new_jump_backflip_grab.blendMode = AnimationBlendMode.Blend;
		new_jump_backflip_grab.wrapMode = WrapMode.Once;
		new_jump_backflip_grab.weight = 0;
		new_jump_backflip_grab.speed = trickSpeed;
		new_jump_backflip_grab.enabled = false;

		new_jump_fakie_flair_180 = cAnimation["new_jump_fakie_flair_180"];
		new_jump_fakie_flair_180.layer = 6;
		new_jump_fakie_flair_180.blendMode = AnimationBlendMode.Blend;
		new_jump_fakie_flair_180.wrapMode = WrapMode.Once;
		new_jump_fakie_flair_180.weight = 0;
		new_jump_fakie_flair_180.speed = trickSpeed;
		new_jump_fakie_flair_180.enabled = false;

		new_jump_flip = cAnimation["new_jump_flip"];
		new_jump_flip.layer = 6;
		new_jump_flip.blendMode = AnimationBlendMode.Blend;
		new_jump_flip.wrapMode = WrapMode.Once;
		new_jump_flip.weight = 0;
		new_jump_flip.speed = trickSpeed;
		new_jump_flip.enabled = false;

		new_jump_flip_grab = cAnimation["new_jump_flip_grab"];
		new_jump_flip_grab.layer = 6;
		new_jump_flip_grab.blendMode = AnimationBlendMode.Blend;
		new_jump_flip_grab.wrapMode = WrapMode.Once;
		new_jump_flip_grab.weight = 0;
		new_jump_flip_grab.speed = trickSpeed;
		new_jump_flip_grab.enabled = false;

		new_jump_misty_flip_180 = cAnimation["new_jump_misty_flip_180"];
		new_jump_misty_flip_180.layer = 6;
		new_jump_misty_flip_180.blendMode = AnimationBlendMode.Blend;
		new_jump_misty_flip_180.wrapMode = WrapMode.Once;
		new_jump_misty_flip_180.weight = 0;
		new_jump_misty_flip_180.speed = trickSpeed;
		new_jump_misty_flip_180.enabled = false;

		new_jump_misty_flip_360 = cAnimation["new_jump_misty_flip_360"];
		new_jump_misty_flip_360.layer = 6;
		new_jump_misty_flip_360.blendMode = AnimationBlendMode.Blend;
		new_jump_misty_flip_360.wrapMode = WrapMode.Once;
		new_jump_misty_flip_360.weight = 0;
		new_jump_misty_flip_360.speed = trickSpeed;
		new_jump_misty_flip_360.enabled = false;

		new_jump_moebius_360 = cAnimation["new_jump_moebius_360"];
		new_jump_moebius_360.layer = 6;
		new_jump_moebius_360.blendMode = AnimationBlendMode.Blend;
		new_jump_moebius_360.wrapMode = WrapMode.Once;
		new_jump_moebius_360.weight = 0;
		new_jump_moebius_360.speed = trickSpeed;
		new_jump_moebius_360.enabled = false;

		new_jump_spin = cAnimation["new_jump_spin"];
		new_jump_spin.layer = 6;
		new_jump_spin.blendMode = AnimationBlendMode.Blend;
		new_jump_spin.wrapMode = WrapMode.Once;
		new_jump_spin.weight = 0;
		new_jump_spin.speed = trickSpeed;
		new_jump_spin.enabled = false;

		new_jump_spin_grab = cAnimation["new_jump_spin_grab"];
		new_jump_spin_grab.layer = 6;
		new_jump_spin_grab.blendMode = AnimationBlendMode.Blend;
		new_jump_spin_grab.wrapMode = WrapMode.Once;
		new_jump_spin_grab.weight = 0;
		new_jump_spin_grab.speed = trickSpeed;
		new_jump_spin_grab.enabled = false;

		new_jump_switch = cAnimation["new_jump_switch"];
		new_jump_switch.layer = 6;
		new_jump_switch.blendMode = AnimationBlendMode.Blend;
		new_jump_switch.wrapMode = WrapMode.Once;
		new_jump_switch.weight = 0;
		new_jump_switch.speed = trickSpeed;
		new_jump_switch.enabled = false;

		new_jump_switch_grab = cAnimation["new_jump_switch_grab"];
		new_jump_switch_grab.layer = 6;
		new_jump_switch_grab.blendMode = AnimationBlendMode.Blend;
		new_jump_switch_grab.wrapMode = WrapMode.Once;
		new_jump_switch_grab.weight = 0;
		new_jump_switch_grab.speed = trickSpeed;
		new_jump_switch_grab.enabled = false;
	}
	
	#endregion

	#region Animations

	/// <summary>
	/// Starts the replay clock; call only once loading has filled loadedData.
	/// </summary>
	public void LetsGo() 
	{
		start = true;
		startTime = Time.timeSinceLevelLoad;
	}

	void InterpolateBody() 
	{
		// Converts elapsed time into a fractional sample index. Example: timeStep 0.21 and 0.5 s
		// elapsed give pos 2.38, so path 2 and a 0.38 blend toward sample 3.
		float pos = (Time.timeSinceLevelLoad - startTime) / timeStep;
		int path = (int)Mathf.Floor(pos);
		// A null position in the next sample marks the end of the recording; the placeholder array
		// made in LoadPathFile has null positions everywhere, so an unloaded or failed file ends
		// playback at once.
		if(loadedData.traffic[path+1].pos == null) 
		{
			StartCoroutine(PlayWinAnimation());
			start = false;
			return;
		}
		else 
		{
			animStepOffset = pos - path;
			
			// pos holds x, y, z and rot holds x, y, z, w, in that order.
			posFrom = new Vector3(loadedData.traffic[path].pos[0], loadedData.traffic[path].pos[1], loadedData.traffic[path].pos[2]);
			posTo	= new Vector3(loadedData.traffic[path+1].pos[0], loadedData.traffic[path+1].pos[1], loadedData.traffic[path+1].pos[2]);
			rotFrom = new Quaternion(loadedData.traffic[path].rot[0], loadedData.traffic[path].rot[1], loadedData.traffic[path].rot[2], loadedData.traffic[path].rot[3]);
			rotTo	= new Quaternion(loadedData.traffic[path+1].rot[0], loadedData.traffic[path+1].rot[1], loadedData.traffic[path+1].rot[2], loadedData.traffic[path+1].rot[3]);
			// Flags are taken from the earlier sample only, so they change on whole-sample
			// boundaries.
			jump	= loadedData.traffic[path].jump;
			fallingOn = loadedData.traffic[path].fallingOn;
			pipe	= loadedData.traffic[path].pipe;
			parashyute	= loadedData.traffic[path].fly;
			trickLevel  = loadedData.traffic[path].trickLevel;

			// Moving through the rigidbody in FixedUpdate keeps the motion in step with physics
			// and lets velocity in Update reflect it.
			cRigidbody.MovePosition(Vector3.Lerp(posFrom, posTo, animStepOffset));
			cRigidbody.MoveRotation(Quaternion.Lerp(rotFrom, rotTo, animStepOffset));
		}
	}

	void FixedUpdate() 
	{
		if(start)
			InterpolateBody();
	}

	#endregion

	#region Update

	void Update() 
	{
		if (start)
		{
			velocity = cRigidbody.velocity.magnitude;
			turn = cTransform.eulerAngles.z;

			CheckTerrain();

			//Parashute:
			if(parashyute) 
			{
				// While flying the kite mode applies; the kite is spawned only if not already
				// attached and not on a pipe.
				playAnimations = playAnimations_parashyute;
				if(!snowKite_snap && !pipe)
					Parashyute_on();
			} 
			else 
			{
				playAnimations = playAnimations_standart;
				if(snowKite_snap)
					Parashyute_off();
			}

			//Pipe:
			if(pipe)
				playAnimations = playAnimations_pipe;
			else if(!parashyute)
				playAnimations = playAnimations_standart;
			
			//Trick: kept until TricOff
			if(IsInvoking("TricOff"))
				playAnimations = playAnimations_tricks;
			// Called every frame while the sample carries a trick; PlayTrick itself skips
			// restarting a clip that is already playing.
			if(trickLevel > 0)
				PlayTrick(trickLevel);

			//Falling:
			if(fallingOn && !fallingCont) 
			{
				fallingCont = true;
				// On the frame a fall starts, playAnimations is skipped so the fall cross-fade is
				// not immediately overridden.
				FallingON();
			} 
			else 
				playAnimations();
		}
	}

	#endregion

	#region Terrain

	private float RAY_LENGTH = 200;
	/// <summary>
	/// A Unity layer bit mask, so the ray only hits colliders on the layers whose bits are set.
	/// </summary>
	private UInt16 LAYER_MASK = 256;

	void CheckTerrain() 
	{
		RaycastHit hitInfo;
		// Casts straight down from the locator child; if nothing is hit, the rock and airborne
		// state stay as they were.
		if (Physics.Raycast(locator.position, -Vector3.up, out hitInfo, RAY_LENGTH, LAYER_MASK))
		{
			string tag = hitInfo.transform.tag;

			if(tag == "Springboard" || tag == "Rock") 
			{
				terrainRock = true;
				// The loop starts only with sound enabled, but terrainRock is set either way.
				if (Base.music.soundState)PlayRockOn();
			} 
			else if (terrainRock) 
			{
				terrainRock = false;
				PlayRockOff();
			}

			// More than 1.2 units to the ground counts as airborne; takeoff time is recorded only
			// on the first such frame.
			if(hitInfo.distance > 1.2f) 
			{
				onSurface = false;
				if(timeFly <= 0) 
				{
					timeFly = Time.timeSinceLevelLoad;
					flying = true;
				}
			} 
			else 
			{
				onSurface = true;
				if(flying) 
				{
					// Airtime decides how heavy the landing looks, e.g. taking off at 10.0 and
					// landing at 10.9 passes 0.9.
					PlayDownAnimation(Time.timeSinceLevelLoad - timeFly);
					flying = false;
					timeFly = 0;
				}
			}
		}
	}

	#endregion

	#region Animation methods

	void playAnimations_standart() 
	{
		cAnimation.CrossFade(idleR.name, 0.8f);
		AddSpeedIdle();
		// Starts the jump-up only once per jump; while its clip plays, the jump flag is ignored.
		if(jump && !cAnimation.IsPlaying(UP_final.name))
			PlayJumpUPAnimation();
	}

	void playAnimations_parashyute() 
	{
		cAnimation.CrossFade(parashute_idle.name, 0.2f);
		idle_of_speed.enabled    = false;
		random_ravnovesie.enabled = false;
	}

	void Parashyute_on() 
	{
		// Loads the kite prefab and parents it to the snowKite point so it follows the rider until
		// Parashyute_off destroys it.
		snowKite = (GameObject)Instantiate(Resources.Load("Prefabs/Snowkite"), snowKite_point.position, snowKite_point.rotation);
		snowKite.transform.parent = snowKite_point;
		snowKite_snap = true;
	}

	void Parashyute_off() 
	{
		Destroy(snowKite);
		snowKite_snap = false;
	}

	void playAnimations_pipe() 
	{
		animation.CrossFade(rail_move_idle.name, 0.2f);
		idle_of_speed.enabled = false;
		random_ravnovesie.enabled = false;
	}

	void playAnimations_tricks() 
	{	
		idle_of_speed.enabled = false;
		random_ravnovesie.enabled    = false;
	}

	/// <summary>
	/// Trick codes 1 to 11 select a clip; any other value, including negatives, falls to the
	/// moebius 360.
	/// </summary>
	public void PlayTrick(sbyte trick) 
	{
		string trans = string.Empty;
		float time = 0f;
		switch(trick) 
		{
		case 1 :
			trans = new_jump_spin.name;
			time = new_jump_spin.length;
			break;
		case 2 :
			trans = new_jump_spin_grab.name;
			time = new_jump_spin_grab.length;
			break;
		case 3 :
			trans = new_jump_switch.name;
			time = new_jump_switch.length;
			break;
		case 4 :
			trans = new_jump_switch_grab.name;
			time = new_jump_switch_grab.length;
			break;
		case 5 :
			trans = new_jump_flip.name;
			time = new_jump_flip.length;
			break;
		case 6 :
			trans = new_jump_flip_grab.name;
			time = new_jump_flip_grab.length;
			break;
		case 7 :
			trans = new_jump_misty_flip_180.name;
			time = new_jump_misty_flip_180.length;
			break;
		case 8 :
			trans = new_jump_misty_flip_360.name;
			time = new_jump_misty_flip_360.length;
			break;
		case 9 :
			trans = new_jump_backflip.name;
			time = new_jump_backflip.length;
			break;
		case 10 :
			trans = new_jump_backflip_grab.name;
			time = new_jump_backflip_grab.length;
			break;
		case 11 :
			trans = new_jump_fakie_flair_180.name;
			time = new_jump_fakie_flair_180.length;
			break;
		default :	
			trans = new_jump_moebius_360.name;
			time = new_jump_moebius_360.length;
			break;
		}
		if(!cAnimation.IsPlaying(trans)) 
		{
			cAnimation.CrossFade(trans, 0.1f);
			// Called only when the clip was not already playing, so the TricOff timer is scheduled
			// once per trick start.
			TricON(time);
		}
	}

	/// <summary>
	/// Drops both IK limbs to 0 so the trick clip drives the legs, and schedules TricOff after the
	/// clip's length.
	/// </summary>
	void TricON(float offTime) 
	{
		playAnimations = playAnimations_tricks;
		IKleft.transition = 0f;
		IKright.transition = 0f;
		Invoke("TricOff", offTime);
	}

	void TricOff() 
	{
		// Cancelling first prevents two IKreturn loops from running at once when a trick or fall
		// ends during a return.
		CancelInvoke("IKreturn");
		InvokeRepeating("IKreturn", 0.1f, 0.01f);
		playAnimations = playAnimations_standart;
	}

	void PlayDownAnimation(float time) 
	{
		AnimationState downAnimation;
		// Short airtime uses the light landing with a weight stretched over -0.7 to 1; e.g. 0.3 s
		// gives 1.0 / 1.7, about 0.59.
		if(time < 0.7f) 
		{
			downAnimation = down;
			downAnimation.weight = Mathf.InverseLerp(-0.7f, 1f, time);
		} 
		else 
		{
			downAnimation = down_hard;
			// Long airtime uses the hard landing; e.g. 1.2 s gives 0.8 / 1.1, about 0.73, and
			// above 1 s the pain sound always plays.
			downAnimation.weight = Mathf.InverseLerp(0.4f, 1.5f, time);
			if(time > 1f)
				PlaySexSound("pain", 10);
			else
				PlaySexSound("down", 1);
		}
		downAnimation.wrapMode = WrapMode.Once;
		downAnimation.enabled  = true;
	}
	
	void AddSpeedIdle()
	{
		//idle_of_speed:
		idle_of_speed.enabled = true;
		// Eases the additive pose 30% per frame toward a target set by speed between 30 and 50;
		// e.g. velocity 40 targets 0.5, and anything under 30 targets 0.
		idle_of_speed.normalizedTime = Mathf.Lerp(idle_of_speed.normalizedTime, Mathf.InverseLerp(30, 50, velocity), 0.3f);
		
		//random ravnovesie:
		random_ravnovesie.enabled = true;
		// Below 15 the balance sway fades in 10% per frame toward full weight, otherwise it fades
		// out the same way.
		if(velocity < 15f)
			random_ravnovesie.weight = Mathf.Lerp(random_ravnovesie.weight, 1, 0.1f);
		else
			random_ravnovesie.weight = Mathf.Lerp(random_ravnovesie.weight, 0, 0.1f);
	}
	
	void PlayJumpUPAnimation()
	{
		cAnimation.CrossFade(UP_final.name, 0.1f, PlayMode.StopSameLayer);
		// 0.7 goes through the hard-landing branch: weight 0.3 / 1.1, about 0.27, with the "down"
		// sound.
		Invoke("DownAfterJump", 0.65f);
	}
	
	void DownAfterJump() 
	{
		PlayDownAnimation(0.7f);
	}

	#endregion

	#region Falling

	void FallingON() 
	{
		anim_fallig = falling_short;
		PlaySexSound("pain", 10);
		
		cAnimation.CrossFade(anim_fallig.name);
		IKleft.transition = 0f;
		IKright.transition = 0f;
		// IK is released for the clip's length and then FallingOff eases it back.
		Invoke("FallingOff", anim_fallig.length);
	}
	
	void FallingOff() 
	{
		CancelInvoke("IKreturn");
		InvokeRepeating("IKreturn", 0.1f, 0.01f);
	}

	void IKreturn() 
	{
		// Each call moves both limbs 10% closer to 1; from 0 it takes 34 calls (0.9^34 is about
		// 0.028) before left passes 0.97, roughly 0.34 s after the 0.1 s delay.
		IKleft.transition = Mathf.Lerp(IKleft.transition, 1, 0.1f);
		IKright.transition = Mathf.Lerp(IKright.transition, 1, 0.1f);
		// Only the left limb is tested; right follows the same curve so both end together.
		if(IKleft.transition > 0.97f)
			CancelInvoke("IKreturn");
	}

	#endregion

	#region Sound Methods

	void PlayRockOn() 
	{
		// Avoids restarting the loop every frame while the rider stays on rock.
		if (cAudio.isPlaying && cAudio.clip == rock_touch) 
			return;
		
		cAudio.clip = rock_touch;
		cAudio.loop = true;
		cAudio.Play();
	}

	void PlayRockOff() 
	{
		cAudio.Stop();
	}

	void PlayBonus() 
	{
		// Switching the clip here stops any rock loop, and PlayRockOn will start it again on the
		// next rock frame.
		cAudio.clip = money;
		cAudio.loop = false;
		cAudio.Play();
	}

	void PlaySexSound(string type, int probability) 
	{
		if (!Base.music.soundState) 
			return;

		// rand is 0 to 9 and the sound is skipped when it exceeds probability, so 10 always plays
		// and 1 plays on 0 or 1, two times in ten.
		int rand = UnityEngine.Random.Range(0, 10);
		
		if (rand > probability)
			return;
		
		// Picks one of four variants, 1 to 4, from a Resources folder named by sex and type.
		string dirName = string.Format("Sounds/{0}/{1}_{2}", sex, type, UnityEngine.Random.Range(1, 5));
		
		cAudio.clip = (AudioClip)Resources.Load(dirName);
		cAudio.loop = false;
		cAudio.Play();
	}

	string GetName() 
	{
		string[] names;
		if(sex == "Male") 
			names = new string[] {"Jackson", "Bill", "Alex", "Piter", "Sam", "Joshua", "Ryan", "David", "Tyler", "Will"};
		else
			names = new string[] {"Sarah", "Bella", "Emily", "Grace", "Alyssa", "Samantha", "Emma", "Olivia", "Hannah", "Sophia"};

		// Chooses uniformly from whichever list matches sex; any value other than "Male" gets the
		// second list.
		return names[UnityEngine.Random.Range(0, names.Length)];
	}

	#endregion

	void SetBlast(Color col) 
	{
		Transform t = transform;
		// Spawns the effect 1.5 units ahead of and 1 unit above the rider and removes it after two
		// seconds.
		GameObject o = (GameObject)Instantiate(Resources.Load("Particles/Bonus_blast"), t.position + t.forward * 1.5f + t.up, t.rotation);
		o.GetComponent<ParticleSystem>().startColor = col;
		Destroy(o, 2);
	}

	#region OnTriggerEnter

	bool triggerOn;

	void OnTriggerEnter(Collider other) 
	{
		// Matches on the collider object's exact name, and destroys the coin so it cannot be
		// collected twice.
		if(other.name == "Coin" && !triggerOn) 
		{
			SetBlast(new Color(0.27f, 0.54f, 1f, 1f));
			if (Base.music.soundState)
				PlayBonus();
			Destroy(other.gameObject);
		}
	}

	#endregion

	IEnumerator PlayWinAnimation() 
	{
		// StopAll clears every layer, including the additive ones, before the win clip.
		cAnimation.CrossFade("win_to_tired", 1f, PlayMode.StopAll);
		// Polls every 0.01 s until the clip ends, then settles into the idle over 3 seconds.
		while(cAnimation.IsPlaying("win_to_tired"))
			yield return new WaitForSeconds(0.01f);

		cAnimation.CrossFade("win_to_tired_idle", 3f);
	}

	#region Load path

	/// <summary>
	/// Layout of the recorded-ride file; BinaryFormatter reads by field name and type, so renaming
	/// or retyping fields breaks existing files.
	/// </summary>
	[Serializable]
	public struct Header {
		public string ownerName; //Board maker name
		public string dateTime; //Self explanatory
		public float moveDistanse;
		public float moveTime;
		public uint coinsQty;
		public uint pipesQty;
		public uint parachutesQty;
		public uint tricksQty;
		public uint flagsRightQty;
		public uint gatesRightQty;
		public MoveData[] traffic; //Data itself

		public Header(string _ownerName, string _date, float _moveDistanse, float _moveTime, uint _coinsQty, 
			          uint _pipesQty, uint _parachutesQty, uint _tricksQty, uint _flagsRightQty, uint _gatesRightQty, MoveData[] _traffic)
		{
			ownerName	   	= _ownerName;
			dateTime	   	= _date;
			moveDistanse   	= _moveDistanse;
			moveTime	   	= _moveTime;
			coinsQty	   	= _coinsQty;
			pipesQty	   	= _pipesQty;
			parachutesQty  	= _parachutesQty;
			tricksQty 	   	= _tricksQty;
			flagsRightQty  	= _flagsRightQty;
			gatesRightQty  	= _gatesRightQty;
			traffic		   	= _traffic;
		}
	}

	/// <summary>
	/// One recorded sample; InterpolateBody treats a null pos as the end of the recording.
	/// </summary>
	[Serializable]
	public struct MoveData
	{
		public float[] pos;
		public float[] rot;
		public bool jump;
		public bool fallingOn;
		public bool pipe;
		public bool fly;
		public sbyte trickLevel;

		public MoveData(float[] vector3, float[] quaternion, bool _jump, bool _fallingOn, bool _pipe, bool _fly, sbyte _trickLevel) {
			pos 	   = vector3;
			rot 	   = quaternion;
			jump	   = _jump;
			fallingOn  = _fallingOn;
			pipe	   = _pipe;
			fly		   = _fly;
			trickLevel = _trickLevel;
		}
	}

	IEnumerator LoadPathFile()
	{
		// Yields each frame until numPoint leaves -1.
		while(numPoint == -1)
		{
			yield return new WaitForEndOfFrame();
		}

		if(numPoint == 0) {
			// numPoint 0 uses the board's own interval, 1 the next slower entry and 2 the next
			// faster; e.g. board 3 with numPoint 1 gives timeSteps[2], 0.206.
			timeStep = timeSteps[Base.profile.currentBoard.number];
		} else if(numPoint == 1) {
			if(Base.profile.currentBoard.number > 0) {
				timeStep = timeSteps[Base.profile.currentBoard.number-1];
			} else {
				timeStep = 0.22f;
			}
		} else if(numPoint == 2) {
			// For board 10 there is no faster entry, so numPoint 2 keeps the 0.21 default.
			if(Base.profile.currentBoard.number < 10) {
				timeStep = timeSteps[Base.profile.currentBoard.number+1];
			}
		}

		// Joins the level name minus "place", variantParts and numPoint into digits; e.g.
		// "place3", 1 and 2 give folder 312. Convert throws if the text is not a number or exceeds
		// 65535.
		ushort dir = Convert.ToUInt16(Application.loadedLevelName.Replace("place", string.Empty) + Base.loadInfo.variantParts + numPoint);
		
		string file;
		// After more than five runs one of two recordings is picked at random; earlier runs always
		// use the easy one.
		if(Base.profile.totalRun > 5) {
			if(UnityEngine.Random.Range(0, 2) > 0)
				file = 0+".txt";
			else
				file = 1+".txt"; 
		} else
			file = "easy.txt";

		string filePath = System.IO.Path.Combine(Application.streamingAssetsPath, dir + "/" + file);
		
		// Placeholder with 4000 empty samples, kept if deserialization fails so InterpolateBody
		// finds a null position and ends.
		loadedData = new Header(string.Empty, string.Empty, 0, 0, 0, 0, 0, 0, 0, 0, new MoveData[4000]);
		
		byte[] data;
		
		//load from web or local
		if(filePath.Contains("://")) 
		{
			WWW www = new WWW(filePath);
			yield return www;
			data = www.bytes;
			www.Dispose();
		}
		else
			data = File.ReadAllBytes(filePath);
		
		Stream stream = new MemoryStream();
		for(int i = 0; i < data.Length; i++) 
		{
			stream.WriteByte(data[i]);
		}
		// Rewinds so the formatter reads from the first byte.
		stream.Position = 0;
		
		try 
		{
			BinaryFormatter bformatter = new BinaryFormatter();
			loadedData = (Header)bformatter.Deserialize(stream);
		}
		catch(SerializationException e) 
		{
			Debug.LogError("Serialization error: " + e.Message);
		}
		finally 
		{
			stream.Close();
		}
	}

	#endregion
}
