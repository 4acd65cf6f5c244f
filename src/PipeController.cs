/*
 * Forwards the end of the pipe animation to the rider's MoveController.
 */
using UnityEngine;

public class PipeController : MonoBehaviour {

	private void EndAnimation() {
		Former.rider.GetComponent<MoveController> ().EndPipe ();
	}
}
