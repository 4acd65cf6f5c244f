/*
 * Builds a snowboard run from a start piece and a chain of track parts, then recycles parts as the
 * rider moves on so the run keeps going. In a network game the server picks random part indices
 * and sends them to clients by buffered RPC. A single game either shuffles the samples or uses one
 * of the fixed orders. Start snaps each part's "In" child onto the previous part's "Out", then
 * waits for Loder to set moveController before it applies colors. Update watches which part the
 * rider is on and schedules Replace, which moves the part left behind to the end of the chain and,
 * in a finish run, places the gate.
 */
using UnityEngine;
using System.Collections;

public class Former : MonoBehaviour {
	/// <summary>
	/// Set by Loder when the character spawns; SnowmobileController polls it until it is non-null.
	/// </summary>
	public static GameObject rider;
	public GameObject[] sampleParts;
	public GameObject startPart;
	[System.NonSerialized]
	public MoveController moveController;
	Transform currentID;
	Transform endID;
	Transform finishID;
	public int qtyParts = 7;
	[System.NonSerialized]
	public int[] numParts;
	bool numPartsIsFull;
	
	public Color snowTrackColor;
	public Color Tree_pine_color;
	public Color House_snow_color;
	public Color Snow_from_board_color;
	
	public Color Tree_pine_diffuse_color;
	
	public Material Tree_pine_mat;
	public Material House_snow_mat;
	public Material Snow_from_board_mat;
	
	public Material Tree_pine_diffuse_mat;
	
	/// <summary>
	/// Five fixed orders of seven part indices. A finish run picks one row with
	/// Base.loadInfo.variantParts, so that value must be 0 to 4 and sampleParts must have exactly
	/// seven entries for every index to be valid.
	/// </summary>
	sbyte[,] variantParts = new sbyte[5,7]{{0,1,5,3,2,6,4},{4,2,5,6,3,1,0},{1,3,0,6,4,2,5},{6,5,3,0,2,1,4},{3,6,4,2,5,0,1}};
	
	//=====================================================================================
	IEnumerator Start () {
		
		
		GameObject tLoaded = (GameObject)Instantiate(startPart, Vector3.zero, Quaternion.identity );
		Transform tStart = tLoaded.transform;
		Transform[] parts  = new Transform[qtyParts];
		////=======================  NET  LOAD  ========================
		if(Base.loadInfo.net){
			numParts = new int[qtyParts];
		// Loder assigns moveController from its own Start, so this loop holds the network path
		// until the character exists.
		while(moveController == null){	
			yield return new WaitForEndOfFrame();
			
		}	
		
			
		
		if(Network.peerType == NetworkPeerType.Server){	
			
			// The server picks each part and tells the other peers at once. The call is buffered,
			// so clients that join later still receive every index.
			for(int i = 0; i < qtyParts; i++){
				numParts[i] = Random.Range(0,sampleParts.Length);
				GameObject loaded = (GameObject)Instantiate(sampleParts[numParts[i]], Vector3.zero, Quaternion.identity );
					parts[i] = loaded.transform;
					networkView.RPC("NumParts_ForClients", RPCMode.OthersBuffered, i, numParts[i]);
				}
			}
		if(Network.peerType == NetworkPeerType.Client){
			// Clients wait until NumParts_ForClients has received the last index, then build the
			// same chain the server built.
			while(!numPartsIsFull){yield return new WaitForEndOfFrame();}
			for(sbyte i = 0; i < qtyParts; i++){
				GameObject loaded = (GameObject)Instantiate(sampleParts[numParts[i]], Vector3.zero, Quaternion.identity );
					parts[i] = loaded.transform;
				}
			}
		/////=======================  SINGLE  LOAD  ========================
		}else{ 
			
				
				if(!Base.loadInfo.finish){ 
					
					System.Random rnd = new System.Random();
						// Swaps each slot with a random one, giving a new part order for this run;
						// only the order of sampleParts changes, not what it holds.
						for (sbyte i = 0; i < sampleParts.Length; i++) {
				  		sbyte j = (sbyte)rnd.Next(sampleParts.Length);
						GameObject GO = sampleParts[i];
        				sampleParts[i] = sampleParts[j];
       			 		sampleParts[j] = GO;
    					}
				}else{
					 
					GameObject[] copySampleParts = new GameObject[sampleParts.Length];
					for (int i = 0; i < sampleParts.Length; i++) copySampleParts[i] = sampleParts[i];
					for (sbyte i = 0; i < sampleParts.Length; i++){
					// Example: with row 1, slot 0 gets original 4 and slot 1 gets original 2. The
					// copy keeps the originals readable while sampleParts is rewritten.
					sampleParts[i] = copySampleParts[ variantParts[Base.loadInfo.variantParts, i] ];
					}
					
				}
				
		for(sbyte i = 0; i < qtyParts; i++){
				 GameObject loaded;
				// When qtyParts exceeds the number of samples, each extra slot takes a random
				// sample, so a part can appear twice.
				if(i >= sampleParts.Length) 
					{loaded = Instantiate(sampleParts[Random.Range(0, sampleParts.Length)], Vector3.zero, Quaternion.identity ) as GameObject;}
				else{loaded = Instantiate(sampleParts[i], Vector3.zero, Quaternion.identity ) as GameObject;}
					parts[i] = loaded.transform;
					Debug.Log("Part # " + i + "  named " + loaded.name + "  loaded.  ID: " + parts[i].GetInstanceID());
			    // Only a finish run marks a finish part, and it is always the last one in the
			    // chain.
			    if(Base.loadInfo.finish && i == (qtyParts - 1)){
					finishID = loaded.transform;
					Debug.Log("Finish location:  " + finishID.name + "  ID: " + finishID.GetInstanceID());
					}
				}
				
			}
		while(parts[qtyParts-1]==null){  yield return new WaitForEndOfFrame();}
		
       
		
		
		Transform[,] inOut = new Transform[parts.Length,2];
		for(sbyte i = 0; i < parts.Length; i++){
			inOut[i,0] = parts[i].Find("In");
			inOut[i,1] = parts[i].Find("Out");
			
		}
		Transform beginPoint = this.transform.Find("BeginPoint");
		
		tStart.rotation = beginPoint.rotation;
		// Rotation is applied before the offset is measured, because the In child's offset from
		// the pivot depends on rotation; this puts the start piece's In on BeginPoint.
		Vector3 delta = tStart.position - tStart.Find("In").position;
		tStart.position = beginPoint.position+delta;
		
		parts[0].rotation = tStart.Find("Out").rotation;
		delta = parts[0].position - inOut[0,0].position;
		parts[0].position = tStart.Find("Out").position + delta;
		
		// Each part takes the rotation of the previous part's Out and is shifted so its In sits on
		// that Out, which gives a seamless chain.
		for(sbyte i = 1; i < parts.Length; i++){
			parts[i].rotation = inOut[i-1,1].rotation;
			delta = parts[i].position - inOut[i,0].position;
			parts[i].position = inOut[i-1,1].position + delta;
			
		}
		
		yield return new WaitForSeconds (0.5f);
		currentID = tStart;
		// currentID is the piece under the rider and endID is the last piece in the chain; Replace
		// moves pieces from the first role to the second.
		endID = parts[qtyParts-1];
		
		while(moveController == null){	
			yield return new WaitForEndOfFrame();
		}
		
		// The background is turned to face the first part's entry direction.
		moveController.info.rotateY = inOut[0,0].eulerAngles.y;	
		moveController.backgroung.rotation = Quaternion.Euler(0, moveController.info.rotateY, 0);
		
		
		Tree_pine_mat.SetColor("_Color",Tree_pine_color);
		House_snow_mat.SetColor("_Color",House_snow_color);
		Snow_from_board_mat.SetColor("_Color",Snow_from_board_color);
		moveController.boardSnow.rColor = Snow_from_board_color.r;
		moveController.boardSnow.gColor = Snow_from_board_color.g;
		moveController.boardSnow.bColor = Snow_from_board_color.b;
		Tree_pine_diffuse_mat.SetColor("_Color",Tree_pine_diffuse_color);
		
		yield return new WaitForSeconds (1f);	
		// The profile is written and unused assets are freed only after the run is set up, with a
		// pause before each step.
		Saver.EncryptProfileFile();
		yield return new WaitForSeconds (1f);		
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}
	
	//=====================================================================================
	[RPC]
	void NumParts_ForClients(int i, int num){	
			// RPC receiver. numParts must already exist, and Start creates it only on the network
			// path.
			numParts[i] = num;
			// The server sends indices in ascending order, so the last index marks the array as
			// complete.
			if(i == qtyParts-1){
				numPartsIsFull = true;
				}
	}
	//=====================================================================================
	void Update () {
		// Triggers only when the rider's ground hit belongs to a part other than currentID;
		// canReplace keeps a single Replace pending until it finishes.
		if(currentID != null && moveController && moveController.hitCurrent.transform){
			if(moveController.hitCurrent.transform.root.GetInstanceID() != currentID.GetInstanceID() && canReplace){
				canReplace = false;
				Invoke("Replace",0.5f);
			}
		}
	}
	bool canReplace = true;
	//=====================================================================================
	void Replace(){
		// The start piece is not recycled. It is destroyed after half a second and the rider's new
		// part becomes current.
		if(currentID.CompareTag("StartPart")){
			Destroy(currentID.gameObject, 0.5f);
			currentID = moveController.hitCurrent.transform.root;
			canReplace = true;
			return;
			}
		
		// The part moves on to its next number block before it is moved.
		PartController partController = currentID.GetComponent<PartController>();
		partController.UpNum();
		
		// Example with parts P0 to P6: when the rider leaves P0 for P1, P0 is snapped after P6,
		// endID becomes P0 and currentID becomes P1.
		Transform newOut = endID.Find("Out");
		currentID.rotation = newOut.rotation;
		Vector3 delta = currentID.position - currentID.Find("In").position;
		currentID.position = newOut.position + delta;
		endID = currentID;
		currentID = moveController.hitCurrent.transform.root;
		
		// The gate appears only when the finish part moves to the end while it shows its last
		// number block.
		if(Base.loadInfo.finish && endID == finishID && partController.currentNumIndex==(partController.nums.Length - 1)){
			newOut = endID.Find("Out");
			SetFinishLine(newOut.position, newOut.rotation);
			}
		canReplace = true;
		}
	//=====================================================================================
	void SetFinishLine(Vector3 pos, Quaternion rot){
		string gatePath;
		// Location "place2" gets the second gate prefab; every other location uses the first.
		if(Base.loadInfo.location == "place2"){gatePath = "Prefabs/Finish_gate_lv2";}
		else{gatePath = "Prefabs/Finish_gate_lv1";}
		Instantiate(Resources.Load(gatePath),pos,rot) ;
	}
	//=====================================================================================
}
