/*
 * Starts the parent's SnowmobileController once when the player enters, and Reset re-arms it.
 */
using UnityEngine;

public class SnowmobileCollider : MonoBehaviour {
	
	private bool started = false;

	void OnTriggerEnter(Collider other){
		if (other.transform.tag == "Player" && !started){
			started = true;
			transform.parent.GetComponent<SnowmobileController>().Begin();
		}
	}
	
	private void Reset(){
		started = false;
	}

}
