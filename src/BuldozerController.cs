/*
 * Controls a bulldozer that sits kinematic until Begin is called. Begin pushes it forward with a
 * constant relative force and starts Move, which checks every 0.1 s. Each check spins the lights
 * of child objects named "Buldozer", freezes the body while the rider is falling, and stops
 * everything once the rider is behind the direction of travel. Start waits for Former.rider before
 * it fetches the MoveController that Move reads.
 */
using UnityEngine;
using System.Collections;

public class BuldozerController : MonoBehaviour {

	public float force = 20;
	
	private Transform cTransform;
	private Rigidbody cRigidbody;
	private MoveController moveController;

	private Transform[] lights;
	private Vector3 beginPos;

	private IEnumerator Start() {
		cTransform = transform;
		cRigidbody = rigidbody;
		beginPos = cTransform.localPosition;

		int qty = cTransform.childCount - 1;
		int ii = 0;
		// Filled only from children named exactly "Buldozer", one light transform each.
		lights = new Transform[qty];
		for (int i = 0; i < cTransform.childCount; i++) {
			Transform child = cTransform.GetChild(i);
			if(child.name == "Buldozer") {
				lights[ii] = child.Find ("Light");
				ii++;
			}
		}
		// Polls twice a second, so moveController stays null until a rider exists. Move needs it.
		while (Former.rider == null) {
			yield return new WaitForSeconds(0.5f);
		}
		moveController = Former.rider.GetComponent<MoveController> ();
	}

	public void Begin() {
		cRigidbody.isKinematic = false;
		// relativeForce is along the body's own Z axis, so the push follows its facing.
		cRigidbody.constantForce.relativeForce = new Vector3 (0, 0, force);
		if (Base.music.soundState)
			audio.Play ();
		StartCoroutine (Move ());
	}

	private IEnumerator Move() {
		while (true) {
			foreach(var light in lights)
				light.eulerAngles = new Vector3 (0f, light.eulerAngles.y + 40f, 0f);

			if(moveController.info.fallingOn)
				cRigidbody.isKinematic = true;
			else
				cRigidbody.isKinematic = false;

			var vect = (moveController.cTransform.position - cTransform.position);
			// The dot is negative when the player lies behind the direction the body is moving,
			// for example after it has driven past.
			float dot = Vector3.Dot (vect.normalized, cRigidbody.velocity.normalized);

			if (dot < 0) //player outside view
				StopMove();
			yield return new WaitForSeconds(0.1f);
		}
	}

	private void StopMove() {
		// Also ends Move, because Move is the coroutine this component runs.
		StopAllCoroutines ();
		cRigidbody.isKinematic = true;
		audio.Stop ();
	}

	private void Reset() {
		// Puts the body back at the local position captured in Start.
		cTransform.localPosition = beginPos;
	}
}
