/*
 * Keeps a snow particle emitter in front of the rider by an amount that grows with speed, and
 * sends particles backward at half the rider's speed.
 */
using UnityEngine;

public class SnowPartilceController : MonoBehaviour {
	
	private float Z;
	
	private void Update () {
		// Keeps the last speed if the rider has no rigidbody.
		if (Former.rider.rigidbody) {
			Z = Former.rider.rigidbody.velocity.magnitude;
		}
		
		// Example: at 8 units/s the emitter sits 3 units ahead and emits at -4 along Z.
		transform.localPosition = new Vector3 (0f, 1, 1 + Z / 4);
		transform.particleEmitter.localVelocity = new Vector3 (0f, 0f, -Z / 2);
	}
}
