/*
 * Starts a pipe ride when a Player-tagged collider enters this tutorial trigger while the rider is
 * not falling. It hands this transform to the rider's MoveController, plays the parent's move clip
 * and sets the exit collider's pipeOn. Two seconds later, Reset restores the start position, plays
 * the arrow clip and allows the next ride.
 */
using UnityEngine;

public class PipeCollisionTutorial : MonoBehaviour {

	private bool started = false;
	private Vector3 basePos;
	public AnimationClip move;
	public AnimationClip arrow;

	private Transform cTransform;

	// Use this for initialization
	void Start () {
		cTransform = transform;
		basePos = transform.localPosition;
	}
	
	void OnTriggerEnter (Collider other) {
		MoveController moveCont = Former.rider.GetComponent<MoveController>();
		if (other.transform.tag == "Player" && !started && !moveCont.info.fallingOn)
		{
			started = true;
			moveCont.BeginPipe(cTransform);
			cTransform.parent.animation.Play(move.name, PlayMode.StopAll);
            cTransform.parent.Find("colliderOut").GetComponent<OutCollisionPipe>().pipeOn = true;
			Invoke ("Reset", 2);
		}
	}

	void Reset () {
		started = false;
		cTransform.localPosition = basePos;
		cTransform.parent.animation.Play(arrow.name, PlayMode.StopAll);
	}
}
