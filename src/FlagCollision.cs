/*
 * Calls the assigned FlagController's FlagWay on the player's first entry, and Reset re-arms the
 * latch.
 */
using UnityEngine;

public class FlagCollision : MonoBehaviour {

	public FlagController controller;
	private bool started = false;

	void OnTriggerEnter(Collider other){
		if (other.transform.tag == "Player" && !started){
			started = true;
			controller.FlagWay();
		}
	}
	
	private void Reset(){
		started = false;
	}

}
