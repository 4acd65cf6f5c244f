/*
 * Sets a parent object in motion when the player first enters this trigger: its animation,
 * physics, sound and snow particles run for four seconds, then all stop. Reset re-arms the trigger
 * and moves the parent back to where it started.
 */
using UnityEngine;

public class BallCollider : MonoBehaviour {

	private Transform pTransform;
	public ParticleSystem[] snows;

	private Vector3 beginPos;
	private bool started = false;

	
	private void Start () {
		pTransform = transform.parent;
		beginPos = pTransform.localPosition;
	}
	
	void OnTriggerEnter(Collider other){
		if (other.transform.tag == "Player" && !started){
			started = true;
			pTransform.animation.Play();
			pTransform.rigidbody.isKinematic = false;
			if (Base.music.soundState) {
				pTransform.audio.Play();
			}
			foreach (ParticleSystem ps in snows) {
				ps.Play();
			}
			// After four seconds EndMove makes the parent kinematic again and stops its effects.
			Invoke("EndMove", 4f);
		}
	}

	private void EndMove(){
		pTransform.animation.Stop();
		pTransform.rigidbody.isKinematic = true;
		pTransform.audio.Stop();
		foreach (ParticleSystem ps in snows) {
			ps.Stop();
		}
	}

	private void Reset(){
		started = false;
		pTransform.localPosition = beginPos;
	}

}
