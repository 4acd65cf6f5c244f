/*
 * A third-person follow camera that orbits the target at a height offset of 2 units. Each
 * LateUpdate it eases yaw toward the active anchor's heading, distance toward 6 and pitch toward a
 * value set by moveController's rotateX. For the first duration seconds it blends from its
 * starting pose.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{

	Transform cTransform;

	[System.NonSerialized]
	public Transform target;
	[System.NonSerialized]
	public MoveController moveController;

    private float distance = 5.0f;

    private float x;
    private float y;

	private float distanceMin = 2f;
	private float distanceMax = 10.0f;

	[System.NonSerialized]
	public bool dead = false;

	[System.NonSerialized]
	public bool shaking = false;

	Transform stableGoofy;
	Transform stableRegular;
	Transform currentStable;

	float startTimeWindow;

	Vector3 trPos;
	float duration = 1.0f;
	bool startCam = true;

	// Use this for initialization
	void Start ()
	{
		cTransform = transform;
		// target must be assigned before Start and must have both anchor children.
		stableGoofy = target.Find("camera/goofy");
		stableRegular = target.Find("camera/regular");
		currentStable = stableGoofy;
		x = stableGoofy.eulerAngles.y;
		y = stableGoofy.eulerAngles.x;
		startTimeWindow = Time.timeSinceLevelLoad;
		trPos = cTransform.position;
	}

	void LateUpdate ()
	{
		if(dead)
		{
			// When dead, yaw snaps to the anchor, so the 2% easing below has nothing left to
			// close.
			x = currentStable.eulerAngles.y;
		}

		x = Mathf.LerpAngle (x, currentStable.eulerAngles.y, 0.02f);
		distance = Mathf.Clamp( Mathf.Lerp(distance, 6, 0.02f) ,distanceMin ,distanceMax);
		
		float angle = Get180Angel(moveController.info.rotateX);
		// Example: rotateX 350 becomes -10, InverseLerp clamps it to 0, and the pitch target is
		// 20; an angle of 20 or more gives 30.
		float newY = Mathf.Lerp(20f, 30f, Mathf.InverseLerp(3, 20, angle));
		y = Mathf.Lerp (y, newY, 0.04f);
		
		Quaternion rotation = Quaternion.Euler (y, x, 0);
		
		Vector3 offset = new Vector3(0,2f,0);
		Vector3 position = rotation * new Vector3 (0.0f, 0.0f, -distance) + (target.position + offset);
		
		if(startCam)
		{
			// Lerp clamps this fraction at 1, so the camera holds the final pose until it passes
			// duration.
			float distCovered = (Time.timeSinceLevelLoad - startTimeWindow) / duration;
			cTransform.rotation = Quaternion.Lerp (cTransform.rotation, rotation, distCovered);
			cTransform.position = Vector3.Lerp (trPos, position, distCovered);
			if (distCovered > duration) startCam = false;
		}
		else
		{
			 cTransform.rotation = rotation;
			 cTransform.position = position;
		}
	}

	public void ShakeOn (float time)
	{
		shaking = true;
		// ShakeOff runs by name after time seconds.
		Invoke("ShakeOff", time);
	}

	void ShakeOff ()
	{
		shaking = false;
	}

	static float ClampAngle (float angle, float min, float max)
	{
		if (angle < -360F)
		angle += 360F;
		if (angle > 360F)
		angle -= 360F;
		return Mathf.Clamp (angle, min, max);
	}

	public void SetCurrentStable (bool type)
	{
		  // true selects the goofy anchor.
		  if(type) currentStable = stableGoofy;
		  else currentStable = stableRegular;
	}

	float Get180Angel (float angel)
	{
		if(angel > 180) angel -= 360;
		return angel;
	}
}
