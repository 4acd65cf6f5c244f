/*
 * Shows the HUD jump-down hint while the player is inside this trigger and hides it on exit, so
 * each on is paired with one off.
 */
using UnityEngine;

public class JumpDownHelper : MonoBehaviour {

	private bool started = false;

	void OnTriggerEnter(Collider other){
		if (other.transform.tag == "Player" && !started){
			started = true;
			HUD.hud.JumpDownHeplerOn();
		}
	}

	void OnTriggerExit(Collider other){
		if (other.transform.tag == "Player" && started){
			started = false;
			HUD.hud.JumpDownHeplerOff();
		}
	}

}
