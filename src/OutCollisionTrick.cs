/*
 * Lets the player pass, setting the respawn point to zero, only after at least one trick.
 * Otherwise it runs the tutorial crash and re-arms the latch.
 */
using UnityEngine;

public class OutCollisionTrick : MonoBehaviour {
	
	private bool started = false;
	
	void OnTriggerEnter(Collider other){
		if (other.transform.tag == "Player" && !started){
			started = true;
			MoveController mc = Former.rider.GetComponent<MoveController>();
			if (mc.score.tricksQty > 0) {
				mc.respawnPoint = Vector3.zero;
			} else {
				mc.HeadDetectCollision_Tutotial();
				started = false;
			}
		}
	}
	
}
