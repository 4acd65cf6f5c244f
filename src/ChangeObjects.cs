using UnityEngine;

public class ChangeObjects : MonoBehaviour {

	void Start () {
		// In game type 4 the coins are hidden and the plain start gate replaces the level-one
		// gate.
		if (Base.loadInfo.gameType == Base.GameType.Tutorial) {
			GameObject coins = transform.Find("Objects/Coins").gameObject;
			coins.SetActive(false);
			
			GameObject trm = transform.Find("Objects/Start_gate_lv1").gameObject;
			trm.SetActive(false);
			trm = transform.Find("Objects/Start_gate").gameObject;
			trm.SetActive(true);
		}
	}
}
