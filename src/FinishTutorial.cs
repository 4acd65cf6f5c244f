/*
 * On the player's first entry, shows single-player results, ends the rider's race and unlocks an
 * achievement through PlayGameServices.
 */
using UnityEngine;

public class FinishTutorial : MonoBehaviour {

	private bool started = false;

	void OnTriggerEnter(Collider other){
		if (other.transform.tag == "Player" && !started){
			started = true;
			HUD.hud.ResultSingleScreen();
			Former.rider.GetComponent<MoveController>().EndOfRace(3f, true);
			PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_PLACEHOLDER", true);
		}
	}

}
