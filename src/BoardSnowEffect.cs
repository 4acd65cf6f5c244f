/*
 * Draws two snow-trail meshes beside the board. Each frame it scrolls their texture and fades them
 * in or out by the rider's state. While the rider is on the ground with no trick, rail, rock or
 * fall flag set, Update runs three steps in order. PositionForward places one bone pair on a pose
 * saved a few frames earlier. SetTurns bends and stretches the trails from the steering value.
 * SavePositionData then records the current locator poses in a six-slot ring. MoveController holds
 * this component and can reset the trails after a jump or when a run ends.
 */
using UnityEngine;

public class BoardSnowEffect : MonoBehaviour {

	/// <summary>
	/// Awake sets this before Start runs, because Start registers the component on it.
	/// </summary>
	private MoveController moveController;
	private Animator_OWN animator;

	/// <summary>
	/// The left and right trail renderers; Update moves their texture and alpha together.
	/// </summary>
	private SkinnedMeshRenderer lt, rt;

	/// <summary>
	/// Trail bones that Update moves, each with a matching locator further down that marks its
	/// resting pose.
	/// </summary>
	private Transform bone_L2, bone_L3;
	private Transform bone_R2, bone_R3;
	/// <summary>
	/// Parent bones whose Y scale runs from 0.1 to 1 with the turn, stretching the whole trail on
	/// that side.
	/// </summary>
	private Transform bone_L5, bone_R5;
	
	private Transform loc_L3, loc_R3;
	private Transform loc_L2, loc_R2;

	/// <summary>
	/// Largest Y rotation in degrees applied by SetTurns, reached when a turn coefficient is 1.
	/// </summary>
	private float angle = 135;
	/// <summary>
	/// Largest sideways local X offset applied by SetTurns.
	/// </summary>
	private float sideXwave = 5;

	/// <summary>
	/// Ring buffers indexed [slot, side]; side 0 is left and side 1 is right, and iCurr picks the
	/// slot.
	/// </summary>
	private Vector3[,] pos_LR3 = new Vector3[6, 6];
	private Vector3[,] pos_LR2 = new Vector3[6, 6];
	private Quaternion[,] rot_LR3 = new Quaternion[6, 6];
	private Quaternion[,] rot_LR2 = new Quaternion[6, 6];
	
	/// <summary>
	/// Smoothed steering amounts per side; they feed every Lerp in SetTurns.
	/// </summary>
	private float turnCoff_R = 0;
	private float turnCoff_L = 0;
	private sbyte iCurr = 0;
	/// <summary>
	/// How many saves back PositionForward reads. The wrap in PositionForward adds 6 only once, so
	/// this must stay between 0 and 6.
	/// </summary>
	private sbyte passLegnth = 4;		// default length - 4 


	/// <summary>
	/// The fraction each frame moves a value toward its target, used for alpha fades and turn
	/// smoothing.
	/// </summary>
	private float lerp = 0.3f;

	/// <summary>
	/// Set by SetJumpTimer; Update resets the bones one second after that time if the rider is
	/// still off the ground.
	/// </summary>
	private float time;
	private bool jump;

	[System.NonSerialized]
	public float rColor, gColor, bColor;

	private void Awake() {
		moveController = transform.root.GetComponent<MoveController> ();
		enabled = true;
	}

	private void Start () {
		moveController.boardSnow = this;
		animator = transform.root.GetComponent<Animator_OWN> ();

		//left right
		lt = transform.Find ("lt").GetComponent<SkinnedMeshRenderer> ();
		rt = transform.Find ("rt").GetComponent<SkinnedMeshRenderer> ();

		bone_L5 = transform.Find ("eff/eff_L5");
		bone_L2 = bone_L5.Find ("eff_L2");
		bone_L3 = bone_L5.Find ("eff_L3");
		loc_L3 = bone_L5.Find ("loc_L3");
		loc_L2 = bone_L5.Find ("loc_L2");

		bone_R5 = transform.Find ("eff/eff_R5");
		bone_R2 = bone_R5.Find ("eff_R2");
		bone_R3 = bone_R5.Find ("eff_R3");
		loc_R3 = bone_R5.Find ("loc_R3");
		loc_R2 = bone_R5.Find ("loc_R2");
	}

	private void Update () {

		// The offset grows 5 texture units per second of level time, so both trails appear to flow
		// backward.
		float offset = Time.timeSinceLevelLoad * 5;
		lt.material.mainTextureOffset = new Vector2(-offset,0);
		rt.material.mainTextureOffset = new Vector2(-offset,0);
		if (moveController.info.flyingState == MoveController.UpDown.Land || moveController.info.flyingState == MoveController.UpDown.Micro) {
			if(!moveController.info.fallingOn && !moveController.info.trickOn && !moveController.info.canDoTrick
			   && !moveController.info.terrainRocks && !moveController.info.railOn && !moveController.info.smallJump) {

				// Alpha moves 30% of the way to 1 each frame: from 0 it reaches 0.3, then 0.51,
				// then 0.657.
				lt.material.color = new Color (rColor, gColor, bColor, Mathf.Lerp(lt.material.color.a, 1, lerp));
				rt.material.color = new Color (rColor, gColor, bColor, Mathf.Lerp(rt.material.color.a, 1, lerp));

				// PositionForward must run before SavePositionData, so it reads older samples and
				// not the pose saved this frame.
				PositionForward ();
				SetTurns ();
				SavePositionData ();
				return;
			}
		}

		lt.material.color = new Color (rColor, gColor, bColor, Mathf.Lerp (lt.material.color.a, 0, lerp));
		rt.material.color = new Color (rColor, gColor, bColor, Mathf.Lerp (rt.material.color.a, 0, lerp));

		// After a jump, the trails return to their default pose once they have stayed hidden for
		// more than one second.
		if (jump && Time.timeSinceLevelLoad - time > 1.0f) {
			SetDefaultDatas ();
			jump = false;
		}

	}

	private void SavePositionData() {
		// Moves to the next slot of the six before writing, so slot 5 wraps to 0 and the oldest
		// sample is overwritten.
		iCurr++;
		if (iCurr > 5)
			iCurr = 0;

		if (moveController.info.flyingState == MoveController.UpDown.Down) {
			pos_LR3[iCurr, 0] = new Vector3 (loc_L3.position.x, 0, loc_L3.position.z);
			pos_LR3[iCurr, 1] = new Vector3 (loc_R3.position.x, 0, loc_R3.position.z);
			
			pos_LR2[iCurr, 0] = new Vector3 (loc_L2.position.x, 0, loc_L2.position.z);
			pos_LR2[iCurr, 1] = new Vector3 (loc_R2.position.x, 0, loc_R2.position.z);
		} else {
			pos_LR3[iCurr, 0] = loc_L3.position;
			pos_LR3[iCurr, 1] = loc_R3.position;
			
			pos_LR2[iCurr, 0] = loc_L2.position;
			pos_LR2[iCurr, 1] = loc_R2.position;
		}
		
		// Rotations are stored as they are, with no flattening.
		rot_LR3[iCurr, 0] = loc_L3.rotation;
		rot_LR3[iCurr, 1] = loc_R3.rotation;
		
		rot_LR2[iCurr, 0] = loc_L2.rotation;
		rot_LR2[iCurr, 1] = loc_R2.rotation;

	}

	private void PositionForward() {

		// Example: with iCurr 1 and length 4, slot becomes -3 and wraps to 3. That is the sample
		// saved four saves before the most recent one.
		sbyte slot = (sbyte)(iCurr - passLegnth);
		if (slot < 0)
						slot = (sbyte)(6 + slot);


		// In idle the tip bones (3) lag behind on old poses and the middle bones (2) follow their
		// locators. When not idle the roles swap.
		if(animator.idleStay) {
			bone_L3.position = pos_LR3[slot, 0];
			bone_R3.position = pos_LR3[slot, 1];
			
			bone_L2.position = loc_L2.position;
			bone_R2.position = loc_R2.position;
			
			bone_L3.rotation = rot_LR3[slot, 0];
			bone_R3.rotation = rot_LR3[slot, 1];
		} else {
			bone_L2.position = pos_LR2[slot, 0];
			bone_R2.position = pos_LR2[slot, 1];
			
			bone_L3.position = loc_L3.position;
			bone_R3.position = loc_R3.position;
			
			bone_L2.rotation = rot_LR2[slot, 0];
			bone_R2.rotation = rot_LR2[slot, 1];
		}
	}

	private void SetTurns() {

		
		// Steering within ±0.1 counts as straight. There both sides decay 95% toward 0 each frame
		// instead of 30%.
		float turnCoff = Mathf.Abs(moveController.info.turn);
		if (moveController.info.turn > 0.1f) {
			// Turning right raises the right coefficient toward the turn size and lets the left
			// one fade out. Example: from 0 with turn 1 it goes 0.3, then 0.51.
			turnCoff_R = Mathf.Lerp(turnCoff_R, turnCoff, lerp);
			turnCoff_L = Mathf.Lerp(turnCoff_L, 0, lerp);
		} else if (moveController.info.turn < -0.1f) {
			turnCoff_L = Mathf.Lerp(turnCoff_L, turnCoff, lerp);
			turnCoff_R = Mathf.Lerp(turnCoff_R, 0, lerp);
		}
		else {
			turnCoff_L = Mathf.Lerp(turnCoff_L, 0, 0.95f);
			turnCoff_R = Mathf.Lerp(turnCoff_R, 0, 0.95f);
		}


		// Which coefficient drives which side swaps with idleStay. At coefficient 0.51 a bone
		// turns 68.85°, shifts 2.55 sideways, and its parent's Y scale is 0.559. Mathf.Lerp clamps
		// t, so coefficients above 1 act as 1.
		if (animator.idleStay) {
			bone_L3.localRotation = Quaternion.Euler (0f, Mathf.LerpAngle (0, angle, turnCoff_R), 0f);
			bone_L2.localPosition = new Vector3 (Mathf.Lerp (0, -sideXwave, turnCoff_R), 0f, -0.9f);
			bone_L5.localScale = new Vector3 (1f, Mathf.Lerp (0.1f, 1, turnCoff_R), 1f);
			
			bone_R3.localRotation = Quaternion.Euler (0f, Mathf.LerpAngle (0, angle, turnCoff_L), 0f);
			bone_R2.localPosition = new Vector3 (Mathf.Lerp (0, sideXwave, turnCoff_L), 0f, 0.9f);
			bone_R5.localScale = new Vector3 (1f, Mathf.Lerp (0.1f, 1, turnCoff_L), 1f);
		} else {
			bone_R2.localRotation = Quaternion.Euler (0f, Mathf.LerpAngle (0, -angle, turnCoff_R), 0f);
			bone_R3.localPosition = new Vector3 (Mathf.Lerp (0, sideXwave, turnCoff_R), 0f, -0.9f);
			bone_R5.localScale = new Vector3 (1f, Mathf.Lerp (0.1f, 1, turnCoff_R), 1f);
			
			bone_L2.localRotation =Quaternion.Euler (0f, Mathf.LerpAngle (0, -angle, turnCoff_L), 0f);
			bone_L3.localPosition = new Vector3 (Mathf.Lerp (0, -sideXwave, turnCoff_L), 0f, 0.9f);
			bone_L5.localScale = new Vector3 (1f, Mathf.Lerp (0.1f, 1, turnCoff_L), 1f);
		}
				  
	}
	
	public void EmptyDataPosition() {
		// New arrays start zeroed. Stored positions become the origin, and stored rotations become
		// the all-zero Quaternion rather than identity until new samples replace them.
		pos_LR3 = new Vector3[6, 6];
		pos_LR2 = new Vector3[6, 6];
		rot_LR3 = new Quaternion[6, 6];
		rot_LR2 = new Quaternion[6, 6];
	}

	public void SetDefaultDatas() {

		// A Y scale of 0.1 matches the flat shape SetTurns gives at coefficient 0.
		bone_L5.localScale = new Vector3 (1.0f, 0.1f, 1.0f);
		bone_L2.position = loc_L2.position;
		// Each bone and its locator share the same parent (bone_L5 or bone_R5), so copying the
		// local position puts the bone on its locator.
		bone_L2.localPosition = loc_L2.localPosition;
		bone_L2.localRotation = Quaternion.identity;
		bone_L3.position = loc_L3.position;
		bone_L3.localPosition = loc_L3.localPosition;
		bone_L3.localRotation = Quaternion.identity;

		bone_R5.localScale = new Vector3 (1.0f, 0.1f, 1.0f);
		bone_R2.position = loc_R2.position;
		bone_R2.localPosition = loc_R2.localPosition;
		bone_R2.localRotation = Quaternion.identity;
		bone_R3.position = loc_R3.position;
		bone_R3.localPosition = loc_R3.localPosition;
		bone_R3.localRotation = Quaternion.identity;
	}

	public void SetJumpTimer() {
		time = Time.timeSinceLevelLoad;
		jump = true;
	}

	/// <summary>
	/// Returns the trails to rest and hides both renderers. Update still changes their material
	/// every frame.
	/// </summary>
	public void Over() {
		SetDefaultDatas ();
		lt.enabled = false;
		rt.enabled = false;
	}

}
