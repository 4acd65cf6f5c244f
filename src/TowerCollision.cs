/*
 * On the player's first entry, plays the parent's animation and, with sound on, the top's audio,
 * then starts the snow particles 0.2 s later. Reset re-arms it and zeroes the tower's rotation.
 * The children tower, top and Light_tower_particles must exist under the parent when Start runs.
 */
using UnityEngine;

public class TowerCollision : MonoBehaviour {

	private bool started = false;
	private Transform parent;
	private Transform tower;
	private Transform top;
	private ParticleSystem snowFlash;

	void Start () {
		parent = transform.parent;
		tower = parent.Find("tower");
		top = parent.Find("top");
		snowFlash = parent.Find("Light_tower_particles").particleSystem;
	}
	
	void OnTriggerEnter(Collider other){
		if (other.transform.tag == "Player" && !started){
			started = true;
			parent.animation.Play();
			if (Base.music.soundState) {
				top.audio.Play();
			}
			Invoke("SnowFlashPlay", 0.2f);
		}
	}

	private void SnowFlashPlay(){
		snowFlash.Play();
	}

	private void Reset(){
		started = false;
		tower.localEulerAngles = Vector3.zero;
	}



}
