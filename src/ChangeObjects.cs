/*
 * In the tutorial only, hides the child Coins group and swaps the Start_gate_lv1 gate for
 * Start_gate. These child paths must exist, because the result of each Find is dereferenced.
 */
using UnityEngine;

public class ChangeObjects : MonoBehaviour {

	void Start () {
		if (Base.loadInfo.gameType == Base.GameType.Tutorial) {
			GameObject coins = transform.Find("Objects/Coins").gameObject;
			coins.SetActive(false);
			
			GameObject gate = transform.Find("Objects/Start_gate_lv1").gameObject;
			gate.SetActive(false);
			gate = transform.Find("Objects/Start_gate").gameObject;
			gate.SetActive(true);
		}
	}
}
