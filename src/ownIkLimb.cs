using UnityEngine;

/// <summary>
/// Two-bone IK for one limb: bends the three bones so that the end bone reaches this object's
/// position. transition 0 leaves the animated pose, 1 puts the limb on its target.
/// </summary>
public class ownIkLimb : MonoBehaviour {

	public Transform upperBone;
	public Transform middleBone;
	public Transform endBone;
	public float transition = 1f;

	void LateUpdate () {
		if (upperBone == null || middleBone == null || endBone == null || transition <= 0f) return;

		Vector3 target = transform.position;
		float upperLength = Vector3.Distance(upperBone.position, middleBone.position);
		float lowerLength = Vector3.Distance(middleBone.position, endBone.position);
		Vector3 toTarget = target - upperBone.position;
		float reach = Mathf.Clamp(toTarget.magnitude, 0.001f, upperLength + lowerLength - 0.001f);

		// The joint stays in the plane the limb is bent in now.
		Vector3 bendNormal = Vector3.Cross(middleBone.position - upperBone.position, endBone.position - middleBone.position);
		if (bendNormal.sqrMagnitude < 1e-8f) bendNormal = transform.right;
		Vector3 direction = toTarget.normalized;
		Vector3 bendDirection = Vector3.Cross(bendNormal, direction).normalized;
		float cos = Mathf.Clamp((upperLength * upperLength + reach * reach - lowerLength * lowerLength) / (2f * upperLength * reach), -1f, 1f);
		Vector3 joint = upperBone.position + direction * (upperLength * cos) + bendDirection * (upperLength * Mathf.Sqrt(1f - cos * cos));

		Quaternion upper = Quaternion.FromToRotation(middleBone.position - upperBone.position, joint - upperBone.position) * upperBone.rotation;
		upperBone.rotation = Quaternion.Slerp(upperBone.rotation, upper, transition);
		Quaternion middle = Quaternion.FromToRotation(endBone.position - middleBone.position, target - middleBone.position) * middleBone.rotation;
		middleBone.rotation = Quaternion.Slerp(middleBone.rotation, middle, transition);
	}
}
