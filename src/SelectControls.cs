/*
 * Calls HUD.hud.SelectControlsOn once, the first time a Player-tagged collider enters; started
 * never resets.
 */
using UnityEngine;

public class SelectControls : MonoBehaviour {

	bool started = false;
	private void OnTriggerEnter(Collider other) {
		if (other.transform.tag == "Player" && !started)
		{
			started = true;
			HUD.hud.SelectControlsOn();
		}
	}
}
