/*
 * Counts the flags passed, reports progress to the HUD, and once every child flag is passed asks
 * the rider's MoveController for the flag bonus.
 */
using UnityEngine;

public class FlagController : MonoBehaviour {

	public AudioClip pass;
	private int qty;
	private int total;

	private void Start () {
		total = transform.childCount;
	}
	
	public void FlagWay() {	
		qty++;

		HUD.hud.BonusStep (qty, total);
		if (qty >= total) {
			Former.rider.GetComponent<MoveController>().FlagBonusOn();
		}
		// Pitch rises 0.2 per flag: the first pass plays at 0.7 and the third at 1.1.
		audio.pitch = 0.5f + qty * 0.2f;
		audio.clip = pass;
		if(Base.music.soundState)
			audio.Play ();
	}

	private void Reset() {
		qty = 0;
	}

}
