/*
 * Calls the assigned GateController's GateWay on the player's first entry, and Reset re-arms the
 * latch.
 */
using UnityEngine;

public class GateCollision : MonoBehaviour {

	public GateController controller;
	private bool started = false;


	void OnTriggerEnter(Collider other){
		if (other.transform.tag == "Player" && !started){
			started = true;
			controller.GateWay();
		}
	}
	
	private void Reset(){
		started = false;
	}

}
