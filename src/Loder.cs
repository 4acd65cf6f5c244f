/*
 * Spawns the player character and, in asynchronous multiplayer, three NPC racers at the BeginPoint
 * markers. It then connects the character to the HUD, camera, Former and sound. Start waits for
 * the object named OldCamera to disappear and runs a countdown; only then does it enable movement,
 * gravity and the NPCs. Awake handles single-player setup and an optional banner.
 */
using UnityEngine;
using System.Collections;

public class Loder : MonoBehaviour {

	 
	GameObject oldCamera;
	GameObject player;
	MoveController moveController;
	CameraController cameraController;
	SkinnedMeshRenderer playerRender;
    //=====================================================================================
	void Awake(){
		// In single-player the network view is turned off and this component is enabled.
		if(!Base.loadInfo.net){
			this.enabled = true;	
			this.transform.networkView.enabled = false;	
						
			oldCamera = GameObject.Find("OldCamera");
			
			// The banner needs more than one run on the profile, an installed ad SDK, a non-Nexus
			// device and a working connection.
			if(Base.profile.totalRun > 1 && AdsSdkSample.installed && !Base.isNexus && Base.CheckForInternetConnection(false)){
				AdsSdkSample.ShowBottomBanner( AdsBannerSize.Size320x50 );
				}
				
						
            }
				
		}
		//=====================================================================================
		IEnumerator Start () {
		
		
 		player = (GameObject)Instantiate(Resources.Load("Characters/" + Base.profile.model), 
			Vector3.zero, Quaternion.Euler(0, 90, 0));
		yield return player;
		// Strips the "(Clone)" suffix that Instantiate adds, leaving the prefab name.
		player.name = player.name.Replace("(Clone)", string.Empty);
		// Publishing the character here releases SnowmobileController, which polls Former.rider.
		Former.rider = player;
		
		//========================================
		HUD.hud.moveController = player.GetComponent<MoveController>();
		HUD.hud.mainCollision = player.GetComponent<MainCollision>();
		HUD.hud.animator = player.GetComponent<Animator_OWN>();
		GameObject[] NPC = new GameObject[3];
		Transform choisen;
		Vector3 pos;
		
		
		if(Base.loadInfo.gameType == Base.GameType.MultAsync){
			// Random.Range with int bounds excludes the upper bound, so the player starts at
			// Player0 or Player1.
			choisen = this.transform.Find("BeginPoint/Player" + Random.Range(0,2));
			pos = choisen.position;
			player.transform.position = pos;
			player.transform.rotation = choisen.rotation;
			
				
			
			string[] names = new string[3]{"NPC/NPCtracker0", "NPC/NPCtracker1", "NPC/NPCtracker2"};
				System.Random rnd = new System.Random();
						// Swaps each name with a random one, so which NPC prefab starts at which
						// point varies from run to run.
						for (sbyte i = 0; i < names.Length; i++) {
				  		sbyte j = (sbyte)rnd.Next(names.Length);
						string name = names[i];
        				names[i] = names[j];
       			 		names[j] = name;
    					}
			
			
			for(int i = 0; i < 3; i++){
				NPC[i] = (GameObject)Instantiate(Resources.Load(names[i]), 
					Vector3.zero, Quaternion.Euler(0, 90, 0));
				yield return NPC;
				
				choisen = this.transform.Find("BeginPoint/NPC" + i);
				
				// Every racer starts at its own NPC point.
				NPC[i].transform.position = choisen.position;
				NPC[i].transform.rotation = choisen.rotation;
				// numPoint matches the index of the start point the NPC was placed on.
				NPC[i].GetComponent<NPCtracker>().numPoint = i;
				
				SoundsController.sounder.audios.Add(NPC[i].audio);
				
				
				}
			
		}else{
			choisen = this.transform.Find("BeginPoint/NPC" + Base.loadInfo.startPoint);
			pos = choisen.position;
			player.transform.position = pos;
			player.transform.rotation = choisen.rotation;
		}
		//======================================
		moveController = player.GetComponent<MoveController>();
		moveController.backgroung.position = pos;	
		Transform board = player.transform.Find("board");
		playerRender = board.GetComponent<SkinnedMeshRenderer>();
		playerRender.material.mainTexture = Resources.Load<Texture>("Boards/Board_" + Base.profile.currentBoardSkin );
		
		
		// The camera starts 5 units above the start point and 1.5 units along z from it.
		Camera.main.transform.position = new Vector3(pos.x, pos.y+5, pos.z+1.5f);
		cameraController = Camera.main.GetComponent<CameraController>();
		cameraController.target = player.transform;
		cameraController.moveController = moveController;
		Former former = this.GetComponent<Former>();
		// Setting this releases the wait loops in Former.Start.
		former.moveController = moveController;
		board.GetComponent<SnowTrack>().trackMat.SetColor("_Color",former.snowTrackColor);
		if(Base.loadInfo.gameType == Base.GameType.MultAsync){
			foreach(GameObject NPCitem in NPC)
				NPCitem.transform.Find("board").GetComponent<SnowTrackNPC>().trackMat.SetColor("_Color",former.snowTrackColor);
		}
		///////////////////////
		while(oldCamera){yield return new WaitForEndOfFrame();}
		
		// OldCamera is gone by this point, so path saving and the countdown begin only after it.
		if(Base.loadInfo.saveTrack){moveController.StartSavePath();}
		
			
							
		
	     float vol =  Base.music.volume;
		Base.music.audioSources[0].volume = vol;
		Base.music.audioSources[1].volume = vol ;
		////////////////////// counter		
		NGUITools.SetActive(HUD.hud.counter.gameObject, true);
		// Trace: backTime goes from 5 to 1 and shows 4, 3, 2, 1 and GO, with a one-second wait
		// after each. The passes at 0 and -1 set text without waiting, and the counter is hidden
		// in the same frame.
		int backTime = 6;
		while(backTime>=0){
			backTime--;
			if(backTime==1){HUD.hud.counter.text = "GO";}
			else{HUD.hud.counter.text = (backTime-1).ToString();}
		if(backTime>0) yield return new WaitForSeconds(1f);		
		}
		NGUITools.SetActive(HUD.hud.counter.gameObject, false);
		NGUITools.SetActive(HUD.hud.btn_pause.gameObject, true);
		
		HUD.hud.loaded = true;	
		moveController.enabled = true;
		player.rigidbody.useGravity = true;	
		if(Base.loadInfo.gameType == Base.GameType.MultAsync){
			foreach(GameObject NPCitem in NPC){
				NPCitem.GetComponent<NPCtracker>().LetsGo();
			}
		}
		// The follow camera starts only once the board renders or movement has stopped.
		while(moveController.enabled && !playerRender.isVisible){yield return new WaitForEndOfFrame();}
		cameraController.enabled = true;
		AdsSdkSample.HideAds();
		
	}
	//=====================================================================================
	
}
