/*
 * Moves the falling-snow emitter ahead of the camera, further the faster the camera moves along
 * its view. It also scales the emission rate with speed, so the snow density keeps up with
 * movement.
 */
using UnityEngine;

public class SnowFall : MonoBehaviour {
	private Vector3 prevPos;
	private ParticleSystem ps;
	private float constantSpawnRate;
	private Transform chrCamera;
	private Transform cTransform;

	private void Start () {
		chrCamera = Camera.main.transform;
		cTransform = transform;
		
		ps = GameObject.Find ("/SnowFall").GetComponent<ParticleSystem>();
		// The base rate is read once here; Update scales it from this value.
		constantSpawnRate = ps.emissionRate;
	}
	
	private void Update () {
		if (Time.deltaTime <= 0)
			return;

		Vector3 chrCamPos = chrCamera .position;
		
		Vector3 movement = chrCamPos - prevPos;
		
		float movementDist = movement.magnitude;
		movement = movement.normalized;
		
		// Returns before updating prevPos, so small moves add up until they pass 0.01.
		if (movementDist < 0.01f) return;
		
		Matrix4x4 worldToCam = chrCamera.camera.worldToCameraMatrix;
		// The negated third row of the world-to-camera matrix is the camera's forward direction in
		// world space.
		Vector3 worldDir = new Vector3 (- worldToCam.m20, -worldToCam.m21, -worldToCam.m22);
		float viewness = Vector3.Dot (worldDir, movement);
		
		// Speed divided by 20, clamped to 0..1. Example: 10 units/s gives 0.5. Moving straight
		// ahead then puts the emitter 10 units out at 1.0 times the base rate.
		float scale = Mathf.Clamp01 (movementDist / Time.deltaTime / 20);
		
		float offset = 20 * Mathf.Abs (viewness) * scale;
		
		cTransform.position = chrCamPos + worldDir * offset;
		
		// The emission rate ranges from 0.5 to 1.5 times the base rate.
		ps.emissionRate = constantSpawnRate * (scale + 0.5f);
		
		prevPos = chrCamPos;

	}
}
