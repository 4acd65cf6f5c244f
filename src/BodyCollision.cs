/*
 * Sends body hits on objects tagged Tree or BaseTree to the root's MainCollision, whose handlers
 * ignore them while falling.
 */
using UnityEngine;

public class BodyCollision : MonoBehaviour {

	private MainCollision main;

	// Use this for initialization
	void Start () {
		main = transform.root.GetComponent<MainCollision>();
	}
	
	void OnTriggerEnter(Collider other){
		if (other.transform.tag == "Tree") {
			main.Tree();
		} else if (other.transform.tag == "BaseTree") {
			main.BaseTree();
		}
	}

}
