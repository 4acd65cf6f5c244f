/*
 * Moves an object back and forth from its start position with Mathf.PingPong, along x by default
 * or along y when up or down is set.
 */
using UnityEngine;

public class PingPongArrow : MonoBehaviour {

	public bool up = false;
	public bool down = false;
	private Transform cTransform;
	public float length = 2f;
	public float speed = 4f;
	private Vector3 basePos;
	private bool side;

	void Start () {
		cTransform = transform;
		basePos = cTransform.position;
		// Yaw is mapped into -180 to 180, so 270 becomes -90. Beyond ±90 the object moves toward
		// +x instead of -x.
		if (Mathf.Abs(Get180Angel(cTransform.eulerAngles.y)) > 90f) {
			side = true;
		} else {
			side = false;
		}
	}
	
	void Update () {
		if (side) {
			// PingPong goes from 0 to length and back, so with length 2 and speed 4 one full sweep
			// takes a second.
			cTransform.position = new Vector3(basePos.x + Mathf.PingPong(Time.timeSinceLevelLoad*speed, length), basePos.y, basePos.z);
		} else {
			cTransform.position = new Vector3(basePos.x - Mathf.PingPong(Time.timeSinceLevelLoad*speed, length), basePos.y, basePos.z);
		}
		// The vertical modes overwrite the x motion set above: up moves below the base and down
		// moves above it.
		if (up) {
			cTransform.position = new Vector3(basePos.x, basePos.y - Mathf.PingPong(Time.timeSinceLevelLoad*speed, length), basePos.z);
		} else if (down) {
			cTransform.position = new Vector3(basePos.x, basePos.y + Mathf.PingPong(Time.timeSinceLevelLoad*speed, length), basePos.z);
		}
	}

	private float Get180Angel(float angel){
		if (angel > 180f) {
			angel -= 360f;
		}
		return angel;
	}

}
