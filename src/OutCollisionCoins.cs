using UnityEngine;

public class OutCollisionCoins : MonoBehaviour {

	private bool started = false;

	/// <summary>
	/// Zeroes the rider's respawn point the first time the rider enters.
	/// </summary>
	void OnTriggerEnter(Collider other){
		if (other.transform.tag == "Player" && !started){
			started = true;
			MoveController mc = Former.rider.GetComponent<MoveController>();
			mc.respawnPoint = Vector3.zero;
		}
	}

}
