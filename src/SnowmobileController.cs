/*
 * Drives a snowmobile along a part once Begin is called: a constant forward force pushes its
 * rigidbody until it has passed the rider, then it freezes. Start waits for Former.rider so it can
 * read the rider's MoveController, which Move needs, so Begin works only after that wait ends.
 */
using UnityEngine;
using System.Collections;

public class SnowmobileController : MonoBehaviour {
	
	public float force = 20f;
	Transform cTransform;
	Rigidbody cRigidbody;
	
	MoveController moveController;
	Material[] tracks;
	Transform[] lights;
	Vector3 beginPos;  
	//=====================================================================================
	IEnumerator Start () {
		
		cTransform = transform;
		cRigidbody = rigidbody;
		// The start position is kept so Reset can put the snowmobile back there.
		beginPos = cTransform.localPosition;
		while(Former.rider == null){
			yield return new WaitForSeconds(0.5f);
		}
		moveController = Former.rider.GetComponent<MoveController>();     		
	}

	//=====================================================================================
	public void Begin(){  
		cRigidbody.isKinematic = false;
		// The relative force acts along the snowmobile's own z axis.
		cRigidbody.constantForce.relativeForce = new Vector3 (0, 0, force);
		if(Base.music.soundState)audio.Play();	
		StartCoroutine(Move());
	}
	//=====================================================================================
	IEnumerator Move(){
		while(true){
			// The snowmobile is frozen while the rider is falling and moves again afterwards.
			if(moveController.info.fallingOn){
				cRigidbody.isKinematic = true;
				}
			else{cRigidbody.isKinematic = false;}
				
			Vector3 vect = moveController.cTransform.position - cTransform.position;
			float dot = Vector3.Dot(vect.normalized,cRigidbody.velocity.normalized);
			// A negative dot means the rider lies behind the direction of travel, so the
			// snowmobile has passed the rider.
			if(dot < 0){
				 StopMove();				 
			}
			yield return new WaitForSeconds(0.1f);
		}
	}
	//=====================================================================================
	void StopMove(){
		// This also stops the Move loop and leaves the snowmobile frozen where it is.
		StopAllCoroutines();
		cRigidbody.isKinematic = true;
		audio.Stop();		
	}
	//=====================================================================================
	void Reset(){
		
		// Reset has the same name as the message PartController.RestoreNumBlock broadcasts, so a
		// snowmobile inside a restored block returns to its start position.
		cTransform.localPosition = beginPos;
	}
	//=====================================================================================
}
