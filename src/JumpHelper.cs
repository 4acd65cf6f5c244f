/*
 * Shows the HUD jump hint while the player is inside this trigger and hides it on exit, so each on
 * is paired with one off.
 */
using UnityEngine;

public class JumpHelper : MonoBehaviour {

	private bool started = false;
	
	void OnTriggerEnter(Collider other){
		if (other.transform.tag == "Player" && !started){
			started = true;
			HUD.hud.JumpHeplerOn();
		}
	}
	
	void OnTriggerExit(Collider other){
		if (other.transform.tag == "Player" && started){
			started = false;
			HUD.hud.JumpHeplerOff();
		}
	}

}
