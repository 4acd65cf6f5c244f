/*
 * On the player's first entry, plays this object's animation and, with sound enabled, its audio.
 * Reset re-arms it and zeroes the rotation of each Ups transform.
 */
using UnityEngine;

public class BarrierCollision : MonoBehaviour {

	private bool started = false;
	public Transform[] Ups;

	void OnTriggerEnter(Collider other){
		if (other.transform.tag == "Player" && !started){
			started = true;
			animation.Play();
			if (Base.music.soundState) {
				audio.Play();
			}
		}
	}

	private void Reset(){
		started = false;
		foreach (Transform t in Ups) {
			t.localEulerAngles = Vector3.zero;
		}
	}

}
