/*
 * Cycles a part's numbered child blocks: UpNum hides the current block and shows the next, and
 * GetRespawnPoint picks the nearest spawn point inside the active block.
 */
using UnityEngine;

public class PartController : MonoBehaviour {
	public GameObject[] nums;
	[System.NonSerialized]
	public int currentNumIndex;
	//=====================================================================
	public void UpNum(){
		 
		if(Base.loadInfo.gameType == Base.GameType.SingleInfinite){
		RestoreNumBlock();
		}
		nums[currentNumIndex].SetActive(false);
		// After the last block the index resets to 2 and is then raised to 3. With six blocks the
		// order is 0 to 5, then 3, 4, 5, 3, so blocks 0 to 2 appear only at first.
		if(currentNumIndex >= (nums.Length-1)){
			currentNumIndex = 2;
		}
		currentNumIndex ++;
		nums[currentNumIndex].SetActive(true);
		
		} 
		//=====================================================================
		public void RestoreNumBlock(){
		
		// In SingleInfinite mode the block being left is restored through any Reset receivers
		// inside it.
		nums[currentNumIndex].BroadcastMessage("Reset",SendMessageOptions.DontRequireReceiver);
		Debug.Log("BroadcastMessage currentNumIndex:  " + currentNumIndex);
    } 
	//=====================================================================
		public Vector3 GetRespawnPoint(Vector3 heroPosition){
		Transform spawnPoints = nums[currentNumIndex].transform.Find("SpawnPoints");
		Vector3 nearestPoint = Vector3.zero;
		 
		float dist = 0;
		for(int i = 0; i < spawnPoints.childCount; i++){
			
			Vector3 thisChild = spawnPoints.GetChild(i).position;
			Vector3 vector = thisChild - heroPosition;
			float sqrMag = vector.sqrMagnitude;
			// A dist of 0 means no point has been found yet; with no spawn points the result is
			// Vector3.zero.
			if(dist == 0 || sqrMag < dist){
			 dist = sqrMag;
  			 nearestPoint = thisChild;
				
			}
			
			
			
		}
		return nearestPoint;
    } 
	}
