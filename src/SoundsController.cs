/*
 * Plays the rider's movement, turn, landing and voice sounds on three child AudioSources in
 * audios: 0 for the rolling loop, 1 for landings, 2 for turns and voices. Start publishes the
 * instance in the static sounder, primes sources 1 and 2 with silent one-shots, then applies the
 * saved mute setting. AudioCharacter picks the loop from the flying state and terrain flags.
 * PlaySound restarts a source only when it is idle or its clip changes, so calling it every frame
 * keeps a loop running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoundsController : MonoBehaviour 
{
	public static SoundsController sounder;
	private MoveController moveController;

	
	public AudioClip move;
	public AudioClip move_rock;
	public AudioClip down;
	public AudioClip left;
	public AudioClip right;
	
	
	public AudioClip cloths;
	public AudioClip click;
	public AudioClip fast_slow;
	public AudioClip money;
	public AudioClip crashCone;
	
	[System.NonSerialized]
	public List<AudioSource> audios;
	
	private bool leftTurn = false;
	private bool rightTurn = false;
	


	
	IEnumerator Start () 
	{
		sounder  = this;
		this.moveController = this.GetComponent<MoveController>();
		audios = new List<AudioSource>(5);
		// 0 - 2  (там крутится и земля и поворот
		
		audios.Add(transform.Find("audioMain").GetComponent<AudioSource>());
		audios.Add(transform.Find("audioDown").GetComponent<AudioSource>());
		audios.Add(transform.Find("audioTurns").GetComponent<AudioSource>());
		
		yield return new WaitForSeconds(0.03f); // это почему то надо
		
		// зачем 0 - да чтобы оба одновременно заранее включались - и на сцене... не то будет заметно !!!
		audios[1].PlayOneShot(down, 0.0f);
		audios[2].PlayOneShot(left, 0.0f);
		
		// allSound defaults to 1, so sound stays on unless 0 was saved.
		bool sound = PlayerPrefs.GetInt("allSound", 1) == 0 ? false : true;
		yield return new WaitForEndOfFrame();
		AllSoundSwitch(sound);
		
	}	
				
	
	
	public void AudioCharacter() 
	{	
		// On the ground both loops scale their volume with velocity over 0..35, so 17.5 gives 0.5;
		// a small jump stops sources 0 and 2.
		if(this.moveController.info.flyingState == MoveController.UpDown.Micro || this.moveController.info.flyingState == MoveController.UpDown.Land)
		{
			
			if(this.moveController.info.terrainRocks || this.moveController.info.canDoTrick)
			{
				PlaySound(audios[0],  move_rock, true);
				if(audios[0].isPlaying && audios[0].clip == move_rock)
					audios[0].volume = Mathf.InverseLerp(0, 35,  this.moveController.info.velocity);
			}
			else 
			{
				PlaySound(audios[0],  move, true);
				if(audios[0].isPlaying && audios[0].clip == move)
					audios[0].volume = Mathf.InverseLerp(0, 35,  this.moveController.info.velocity);
				Turns();	
			}
			
			if(moveController.info.smallJump)
			{
				StopSound(audios[0]);
				StopSound(audios[2]);
			}
		}
		else if(this.moveController.info.railOn)
		{
			PlaySound(audios[0],  move_rock, true);
			if(audios[0].isPlaying && audios[0].clip == move_rock)
					audios[0].volume = Mathf.InverseLerp(0, 35,  this.moveController.info.velocity);
		}
		else 
		{
			StopSound(audios[0]);
		}
	}
	
	
	
	private void Turns()
	{			
		// The flags make each turn clip play once per change of direction rather than every frame;
		// a positive turn plays the clip held in left.
		if(this.moveController.info.turn> 0)
		{
			if(!rightTurn)
			{
				rightTurn = true; 
				leftTurn = false;	
				PlaySound(audios[2],  left, false);					
			}
		}
		else if (this.moveController.info.turn < 0)
		{
			if(!leftTurn)
			{
				rightTurn = false;  
				leftTurn = true;
				PlaySound(audios[2],  right, false);
			}
		}
		else
		{
			rightTurn = false; 
			leftTurn = false;
		}		

		
		if(audios[2].isPlaying)
			audios[2].volume = Mathf.InverseLerp(0, 35,  this.moveController.info.velocity);
	}
	
	private void PlaySound( AudioSource aSource, AudioClip clip, bool loop)
	{
		if(!aSource.isPlaying || clip != aSource.clip)
		{
			aSource.clip = clip;
			if(loop)
				aSource.loop = true;
			else 
				aSource.loop = false;
			
			aSource.Play();
		}
	}
	
	private void StopSound(AudioSource aSource)
	{
		aSource.Stop();
		// Clearing the clip makes the next PlaySound start the source again.
		aSource.clip = null;
	}
	

	
	public void PlayDownSound(float time)
	{
		if(Base.music.soundState)
		{
			// time maps over −4..30, so 13 gives volume 0.5.
			audios[1].volume = Mathf.InverseLerp(-4, 30, time);
			PlaySound(audios[1], down, false);
		}
		
	}
	
	public void PlayOneSound(AudioSource source, AudioClip clip)
	{
		source.clip = clip;
		source.Play();
	}
	
	public void PlaySexSound(string type, int probability)
	{
		if(!Base.music.soundState) return;
		
		// Random.Range(0,10) yields 0..9, so probability 10 always plays and probability 1 plays
		// two times in ten; the clip index runs from 1 to 4.
		if(Random.Range(0,10) > probability)
			return;
			
		string path = string.Format("Sounds/{0}/{1}_{2}", Base.loadInfo.male?"Male":"Female", type, Random.Range(1,5));
		PlaySound(audios[2], (AudioClip)Resources.Load(path), false);
	}
	
	public void AllSoundSwitch(bool sign)
	{
		bool signMute = !sign;
		foreach(AudioSource audio in audios)
		{
			audio.mute = signMute;
		}
	}
}
