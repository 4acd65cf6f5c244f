/*
 * At a checkpoint trigger, stores the respawn point. For nearCamera checkpoints it also pauses
 * play, flies the main camera to a viewpoint and shows a help object until any key is pressed.
 * Start waits each frame until the rider exists before caching its components.
 */
using UnityEngine;
using System.Collections;

public class NearCamera : MonoBehaviour {

	public bool notOffArrows = false;
	public bool nearCamera = false;

	private bool started = false;
	private CameraController cameraController;
	private MoveController moveController;
	private Animator_OWN animator;
	private Transform cam;
	private GameObject help;

	IEnumerator Start () {
		cam = Camera.main.transform;
		cameraController = cam.GetComponent<CameraController>();
		while (Former.rider == null) {
			yield return new WaitForEndOfFrame();
		}
		moveController = Former.rider.GetComponent<MoveController>();
		animator = Former.rider.GetComponent<Animator_OWN>();
	}

	void OnTriggerEnter(Collider other){
		// Skipped while the rider is falling. The parent needs spawnPoint and camPoint children,
		// plus help when nearCamera is set.
		if (other.transform.tag == "Player" && !started && !moveController.info.fallingOn){
			started = true;

			Transform tr = transform.parent;
			moveController.respawnPoint = tr.Find("spawnPoint").position;
			Vector3 camPos = tr.Find("camPoint").position;

			if (nearCamera) {
				help = tr.Find("help").gameObject;
				help.SetActive(true);
				StartCoroutine(CamToPoint(camPos));
			}
		}
	}

	/// <summary>
	/// Hands the camera and the rider's movement over to this coroutine and restores both at the
	/// end; sound is switched only when it is enabled.
	/// </summary>
	IEnumerator CamToPoint(Vector3 camPos){
		cameraController.enabled = false;
		moveController.enabled = false;
		moveController.rigidbody.isKinematic = true;;
		if (Base.music.soundState) {
			SoundsController.sounder.AllSoundSwitch(false);
		}

		// Each step moves the camera 5% of the remaining way, so a 100-unit gap falls below the
		// 10-unit stop after about 45 steps.
		while (Vector3.Distance(cam.position, camPos) > 10f) {
			cam.LookAt(camPos);
			cam.transform.position = Vector3.Lerp(cam.transform.position, camPos, 0.05f);
			animator.playAnimations();
			yield return new WaitForSeconds(0.01f);
		}

		// Holds the frozen scene until any key is pressed, still stepping the rider's animator.
		while (!Input.anyKeyDown) {
			animator.playAnimations();
			yield return new WaitForSeconds(0.01f);
		}

		if (!notOffArrows) {
			help.SetActive(false);
		}
		cameraController.enabled = true;
		moveController.enabled = true;
		moveController.rigidbody.isKinematic = false;
		if (Base.music.soundState) {
			SoundsController.sounder.AllSoundSwitch(true);
		}
	}
	
}
