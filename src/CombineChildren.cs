/*
 * Combines this object's child meshes into static batches once, when the scene starts.
 */
using UnityEngine;

public class CombineChildren : MonoBehaviour {

		 void Start () {
		StaticBatchingUtility.Combine(gameObject);
	}
}
