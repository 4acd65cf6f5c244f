/*
 * When the player first reaches the finish, opens the HUD screen for the game type and ends the
 * race through the rider's MoveController. SingleInfinite gets the continue dialogue, MultAsync
 * the multiplayer results, and any other type the single results.
 */
using UnityEngine;

public class Finish : MonoBehaviour {

	private bool started = false;

	void OnTriggerEnter(Collider other){
		if (other.transform.tag == "Player" && !started){
			started = true;
			if (Base.loadInfo.gameType == Base.GameType.SingleInfinite) {
				HUD.hud.ShowContinueDialogue();
			} else if (Base.loadInfo.gameType == Base.GameType.MultAsync) {
				HUD.hud.ResultMultiplayerScreen();
			} else {
				HUD.hud.ResultSingleScreen();
			}
			Former.rider.GetComponent<MoveController>().EndOfRace(3f, true);
		}
	}

}
