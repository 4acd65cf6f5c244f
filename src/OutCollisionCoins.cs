/*
 * On the player's first entry, sets the rider's respawn point to Vector3.zero.
 */
using UnityEngine;

public class OutCollisionCoins : MonoBehaviour {

	private bool started = false;

	void OnTriggerEnter(Collider other){
		if (other.transform.tag == "Player" && !started){
			started = true;
			Former.rider.GetComponent<MoveController>().respawnPoint = Vector3.zero;
		}
	}

}
