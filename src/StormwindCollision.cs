/*
 * Shows a scrolling wind effect when the player enters and pushes the rider sideways through
 * BeginEddy when the player leaves. Separate latches keep each event to once until Reset hides the
 * effect and re-arms both.
 */
using UnityEngine;
using System.Collections;

public class StormwindCollision : MonoBehaviour {

	private Renderer cRenderer;
	private Material mat;
	private float speed = 0.4f;

	public bool right;
	private MoveController moveController;

	private bool started1 = false;
	private bool started2 = false;

	IEnumerator Start () {
		cRenderer = renderer;
		mat = cRenderer.material;
		// Wind on the right scrolls the texture the other way.
		if (right) speed = -speed;

		while (Former.rider == null) {
			yield return new WaitForSeconds(0.5f);
		}
		moveController = Former.rider.GetComponent<MoveController>();
	}

	void OnTriggerEnter(Collider other){
		if (other.transform.tag == "Player" && !started1){
			started1 = true;
			cRenderer.enabled = true;
			StartCoroutine(Offset());
		}
	}

	void OnTriggerExit(Collider other){
		if (other.transform.tag == "Player" && !started2){
			started2 = true;
			if (Base.music.soundState) {
				audio.Play();
			}
			moveController.BeginEddy(right, 0.6f);
		}
	}

	IEnumerator Offset(){
		while (true) {
			// The offset is time multiplied by speed, for example 4 or -4 after ten seconds,
			// refreshed every 0.1 s until Reset stops it.
			mat.SetTextureOffset("_MainTex", new Vector2(0f, Time.timeSinceLevelLoad * speed));
			yield return new WaitForSeconds(0.1f);
		}
	}

	private void Reset(){
		StopAllCoroutines();
		cRenderer.enabled = false;
		started1 = false;
		started2 = false;
	}

}
