/*
 * Starts the parent's BuldozerController once when the player enters, and Reset lets it fire
 * again.
 */
using UnityEngine;

public class BuldozerCollider : MonoBehaviour {

	private bool started = false;

	void OnTriggerEnter(Collider other){
		if (other.transform.tag == "Player" && !started){
			started = true;
			transform.parent.GetComponent<BuldozerController>().Begin();
		}
	}

	private void Reset(){
		started = false;
	}

}
