/*
 * Sends the board's trigger hits to the MainCollision on the root object, choosing the handler by
 * the other object's name, a "Cone_" prefix or its tag. Hits are ignored while MainCollision
 * reports falling.
 */
using UnityEngine;

public class BoardCollision : MonoBehaviour {

	private MainCollision main;

	// Use this for initialization
	void Start () {
		main = transform.root.GetComponent<MainCollision>();
	}
	
	void OnTriggerEnter(Collider other){
		if (main.falling) return;
		Transform tr = other.transform;
		if (tr.name == "Coin") {
			main.Coin(tr.gameObject);
		} else if (tr.name.IndexOf("Cone_") == 0) {
			main.Cone(tr.gameObject);
		} else if (tr.name == "Slow_bonus") {
			main.Boost(false, 15);
		} else if (tr.name == "Speed_bonus") {
			main.Boost(true, 20);
		} else if (tr.name == "Flyer") {
			// A Flyer needs children named Snowkite and startPoint, and the start point's height
			// is passed on.
			main.Parashyut(tr.Find("Snowkite").GetComponent<SnowkiteController>(), tr.Find("startPoint").position.y);
		} else if (tr.tag == "Tree") {
			main.Tree();
		} else if (tr.tag == "BaseTree") {
			main.BaseTree();
		}
	}

}
