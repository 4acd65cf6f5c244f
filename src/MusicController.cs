/*
 * Plays music with no gaps using two child audio sources in turn. The next clip is scheduled on
 * the idle source at the exact DSP time the current one ends. Clips load on demand from Resources,
 * and the next one is picked at random but never repeats the one just played. Sound preferences
 * come from PlayerPrefs. Focus changes and MusicSwitch stop and restart the loop.
 */
using UnityEngine;
using System.Collections;

public class MusicController : MonoBehaviour {

	public AudioSource[] audioSources = new AudioSource[2];
	int clip = -1;
	
	/// <summary>
	/// The DSP time at which the next scheduled clip should start; each track adds its length to
	/// it.
	/// </summary>
	double nextEventTime;
	/// <summary>
	/// Index of the source that gets the next clip. It alternates between 0 and 1.
	/// </summary>
	int flip;

	public float volume;

	[System.NonSerialized]
	public bool soundState;

	private AudioClip[] clips = new AudioClip[3];

	private void Awake() {
		// The object survives scene loads, so other scenes can reach the same player.
		DontDestroyOnLoad (this);
	}
	
	private IEnumerator Start () {
		clip = Random.Range (0, clips.Length);
		CheckNextClip ();
		for (ushort i = 0; i < 2; i++)
			audioSources[i] = transform.GetChild (i).audio;
		
		nextEventTime = AudioSettings.dspTime + 2.0;
		
		volume = PlayerPrefs.GetFloat("musicVolume", 0.5f);
		// A stored 0 means sound off; any other value, and the default 1, mean on.
		soundState = (PlayerPrefs.GetInt("allSound", 1) == 0)?false:true;
		yield return new WaitForSeconds (1);
		MusicSwitch (soundState);
	}
	
	private IEnumerator Player() {
		while (true) {
			double time = AudioSettings.dspTime;
			// Schedules one clip ahead once the next start is less than 2 s away. The 2 s poll
			// keeps a clip queued before the current one ends.
			if(time + 2.0 > nextEventTime) {
				PlayTrack();
			}
			yield return new WaitForSeconds(2);
		}
	}

	private void PlayTrack() {

		CheckNextClip ();
		audioSources[flip].clip = clips [clip];
		audioSources[flip].PlayScheduled(nextEventTime);
		nextEventTime += clips [clip].length;
		// Swapping sources lets the next clip be queued while this one is still playing.
		flip = 1 - flip;

		int _clip = Random.Range (0, clips.Length);
		// Draws again until the index differs, so the same track never plays twice in a row.
		while (_clip == clip) {
			_clip = Random.Range (0, clips.Length);
		}
		clip = _clip;
	}

	public void MusicSwitch(bool on) {

		audioSources[0].Stop ();
		audioSources[1].Stop ();
		StopAllCoroutines ();
		if (on) {
			// Playback starts 2 s from now, which gives time to load and schedule the first clip.
			nextEventTime = AudioSettings.dspTime + 2.0;
			PlayTrack ();
			StartCoroutine (Player ());
		}
	}

	public void SetVolume(float volume) {
		audioSources[0].volume = volume;
		audioSources[1].volume = volume;
	}

	public void CheckNextClip() {
		if (clips[clip] == null) {
			// The path ends in the clip index, and the loaded clip is cached in its slot.
			clips [clip] = (AudioClip)Resources.Load ("Sounds/Music/track" + clip);
		}
	}

	private void OnApplicationFocus(bool focus) {
		if (!focus) {
			MusicSwitch(false);
		} else {
			MusicSwitch(soundState);
		}
	}
}
