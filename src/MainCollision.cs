/*
 * Reacts to what the rider's trigger scripts report. Coins and cones change the coin count and are
 * hidden, trees start a fall, and timed bonuses switch unbreakability, double coins and speed on.
 * Each bonus ends through an Invoke that a new pickup cancels and restarts. Start needs
 * MoveController and SoundsController on the same object and an existing HUD.
 */
using UnityEngine;
using System.Collections;

public class MainCollision : MonoBehaviour {
	
	/// <summary>
	/// Set on a tree hit; the board trigger reads it and ignores pickups while it is true.
	/// </summary>
	[System.NonSerialized]
	public bool falling = false;
	[System.NonSerialized]
	public bool unbrekable = false;
	[System.NonSerialized]
	public bool duplicate = false;

	private MoveController moveController;
	private SoundsController sounder;

	private UILabel coinsHUD;
	private ArrayList coinsList;
	private ArrayList conesList;

	// Use this for initialization
	void Start () {
		moveController = GetComponent<MoveController>();
		sounder = GetComponent<SoundsController>();

		coinsHUD = HUD.hud.NGUIroot.transform.Find("HUD/val_coins/Label").GetComponent<UILabel>();

		coinsList = new ArrayList (15);
		conesList = new ArrayList (10);
	}

	/// <summary>
	/// Each coin adds one, one more with a premium profile, and one more while double coins runs,
	/// so with both a coin is worth three.
	/// </summary>
	public void Coin(GameObject coin){
		moveController.score.coinsQty ++;
		if (Base.profile.premiumCoin) {
			moveController.score.coinsQty ++;
		}

		if (duplicate) {
			moveController.score.coinsQty ++;
			SetBlast(new Color (0.27f,0.54f,1f,1f));
		} else {
			SetBlast(new Color (0.98f,1f,0.38f,1f));
		}

		Renderer rend = coin.renderer;

		sounder.PlayOneSound(sounder.audios[2], sounder.money);
		coinsHUD.text = moveController.score.coinsQty.ToString();

		// Hidden coins all reappear together two seconds after the latest pickup, since each
		// pickup cancels the pending RecoveryCoins. Once the finish is reached they stay hidden.
		rend.enabled = false;
		if (!Base.loadInfo.finish) {
			coinsList.Add(rend);
			CancelInvoke("RecoveryCoins");
			Invoke("RecoveryCoins", 2f);
		}
	}

	private void RecoveryCoins(){
		foreach (Renderer rend in coinsList) {
			rend.enabled = true;
		}
		coinsList.Clear();
	}

	/// <summary>
	/// A cone costs one coin without taking the count below zero, and is hidden and restored on the
	/// same two-second scheme as coins.
	/// </summary>
	public void Cone(GameObject cone){
		CoinMinus();
		SetBlast(new Color (1f,0.36f,0.36f,1f));

		Renderer rend = cone.renderer;
		rend.enabled = false;

		sounder.PlayOneSound(sounder.audios[2], sounder.crashCone);
		coinsHUD.text = moveController.score.coinsQty.ToString();

		if (!Base.loadInfo.finish) {
			conesList.Add(rend);
			CancelInvoke("RecoveryCones");
			Invoke("RecoveryCones", 2f);
		}
	}

	private void CoinMinus(){
		if (moveController.score.coinsQty > 0) moveController.score.coinsQty --;
	}

	private void RecoveryCones(){
		foreach (Renderer rend in conesList) {
			rend.enabled = true;
		}
		conesList.Clear();
	}

	public void Tree(){
		// Ignored while already falling, while unbreakable or on a rail. With the parachute open,
		// the flying crash coroutine runs instead.
		if (!falling && !unbrekable && !moveController.info.railOn) {
			falling = true;
			if (moveController.info.parachuteOn) {
				StartCoroutine(moveController.Flying_HeadDetectCollision());
			} else {
				moveController.HeadDetectCollision();
			}
		}
	}

	/// <summary>
	/// Unlike Tree, there is no unbreakable or rail check, so this stops the rider unless it is
	/// already falling.
	/// </summary>
	public void BaseTree(){
		if (!falling) {
			falling = true;
			if (moveController.info.parachuteOn) {
				StartCoroutine(moveController.Flying_HeadDetectCollision());
			} else {
				moveController.HeadDetectCollision();
			}
		}
	}

	/// <summary>
	/// A timer of -1 takes the duration from the profile's unbreakable level. A new call cancels
	/// the pending end, so the new time replaces the old one.
	/// </summary>
	public void Breakeable(float timer){
		CancelInvoke("Unbreakeable");
		float t;
		if (timer == -1f) {
			t = Base.bonusesTimer.unbreakable[Base.profile.currentUnbreakable];
		} else {
			t = timer;
		}
		HUD.hud.StarUnbreakble(t);
		unbrekable = true;
		Invoke("Unbreakeable", t);
	}

	private void Unbreakeable(){
		unbrekable = false;
	}

	/// <summary>
	/// Repeated pickups stack on maxSpeed: for example, two speed bonuses give +40 until Unboost
	/// restores the board's base speed.
	/// </summary>
	public void Boost(bool boost, float deltaSpeed){
		CancelInvoke("Unboost");
		float t;
		if (boost) {
			moveController.maxSpeed += deltaSpeed;
			StartCoroutine(FieldOfView_change(0));
			t = Base.bonusesTimer.speedUp[Base.profile.currentSpeedUp];
		} else {
			moveController.maxSpeed -= deltaSpeed;
			StartCoroutine(FieldOfView_change(1));
			t = Base.bonusesTimer.speedDown[Base.profile.currentSpeedDown];
		}
		moveController.sounder.PlayOneSound(moveController.sounder.audios[2], moveController.sounder.fast_slow);
		Invoke("Unboost", t);
	}

	private void Unboost(){
		moveController.maxSpeed = Base.profile.currentBoard.maxSpeed;
		StartCoroutine(FieldOfView_change(2));
	}

	/// <summary>
	/// State 0 widens the field of view to 75, state 1 narrows it to 50, and any other state
	/// returns it to 60. The fraction grows by 0.01 per 0.01 s wait, which takes about 100 steps.
	/// </summary>
	IEnumerator FieldOfView_change(sbyte state){
		float current = Camera.main.fieldOfView;
		float target;

		if (state == 0) {
			target = 75f;
		} else if (state == 1) {
			target = 50f;
		} else {
			target = 60f;
		}
		
		float lerpInd = 0f;
		while (lerpInd < 1f) {
			Camera.main.fieldOfView = Mathf.Lerp(current, target, lerpInd);
			lerpInd += 0.01f;
			yield return new WaitForSeconds(0.01f);
		}
	}
	
	public void PlusOneCoin(){
		CancelInvoke("Unduplicate");
		float t = Base.bonusesTimer.coins[Base.profile.currentCoins];
		HUD.hud.StartDoubleCoins(t);
		duplicate = true;
		Invoke("Unduplicate", t);
	}

	private void Unduplicate(){
		duplicate = false;
	}

	public void Parashyut(SnowkiteController snowkite, float posY){
		moveController.Parashyute_on(posY);
		snowkite.BeginSnap();
	}

	/// <summary>
	/// Spawns a tinted bonus particle effect 1.5 units ahead of the rider and 1 unit up, then
	/// destroys it after two seconds.
	/// </summary>
	private void SetBlast(Color col){
		Transform tr = transform;
		GameObject blast = (GameObject)Instantiate(Resources.Load("Particles/Bonus_blast"), tr.position + tr.forward * 1.5f + tr.up, tr.rotation);
		blast.GetComponent<ParticleSystem>().startColor = col;
		Destroy(blast, 2f);
	}

}
