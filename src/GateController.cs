/*
 * Counts the gates passed, reports progress to the HUD, and once the count reaches the number of
 * child gates grants the rider's gate bonus.
 */
using UnityEngine;

public class GateController : MonoBehaviour {

	public AudioClip pass;
	private ushort qty;
	private ushort total;

	private void Start() {
		// Each child is one gate, so the count needed for the bonus is the child count.
		total = (ushort)transform.childCount;
	}

	public void GateWay() {
		qty++;

		HUD.hud.BonusStep (qty, total);
		if (qty >= total) {
			Former.rider.GetComponent<MoveController>().GateBonusOn();
		}
		// Pitch is 0.5 plus 0.2 per gate, so the fourth gate plays at 1.3.
		audio.pitch = 0.5f + qty * 0.2f;
		audio.clip = pass;
		if(Base.music.soundState)
			audio.Play ();
	}

	private void Reset() {
		qty = 0;
	}

}
