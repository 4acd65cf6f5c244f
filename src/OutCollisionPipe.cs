/*
 * When pipeOn is off, the player's entry runs the tutorial crash and re-arms the latch. When it is
 * on, the respawn point is set to zero once.
 */
using UnityEngine;

public class OutCollisionPipe : MonoBehaviour {

	private bool started = false;
	[System.NonSerialized]
	public bool pipeOn = false;

	void OnTriggerEnter(Collider other){
		if (other.transform.tag == "Player" && !started){
			started = true;
			MoveController mc =  Former.rider.GetComponent<MoveController>();
			if (!pipeOn) {
				mc.HeadDetectCollision_Tutotial();
				started = false;
			} else {
				mc.respawnPoint = Vector3.zero;
			}
		}
	}

}
