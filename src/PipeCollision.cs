/*
 * On the player's first entry, unless the rider is falling, passes this trigger to the rider's
 * BeginPipe and plays the parent's move clip. Reset restores the local position and switches back
 * to the arrow clip.
 */
using UnityEngine;

public class PipeCollision : MonoBehaviour {

	private bool started = false;
	private Vector3 basePos;

	public AnimationClip move;
	public AnimationClip arrow;

	private Transform cTransform;

	void Start () {
		cTransform = transform;
		basePos = transform.localPosition;
	}
	
	void OnTriggerEnter(Collider other){
		MoveController mc = Former.rider.GetComponent<MoveController>();
		if (other.transform.tag == "Player" && !started && !mc.info.fallingOn){
			started = true;
			mc.BeginPipe(cTransform);
			cTransform.parent.animation.Play(move.name, PlayMode.StopAll);
		}
	}

	private void Reset(){
		started = false;
		cTransform.localPosition = basePos;
		cTransform.parent.animation.Play(arrow.name, PlayMode.StopAll);
	}

}
