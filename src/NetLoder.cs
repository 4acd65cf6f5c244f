/*
 * Sets up a networked race. Each peer spawns its own rider and sends buffered RPCs so that every
 * peer, including later ones, registers and spawns it with a shared view ID. When its own rider
 * exists, it wires the HUD, camera and Former to it. The server then sends a countdown and starts
 * everyone moving. Disconnects remove the player's record, RPCs and objects.
 */
using UnityEngine;
using System.Collections;

public class NetLoder : MonoBehaviour {

	public Transform playerPrefab;
	private PlayerInfo4 localPlayerInfo;
	private GameObject oldCamera;
	private MoveController moveController;
	private SkinnedMeshRenderer playerRender;
	private CameraController cameraController;
	/// <summary>
	/// Holds PlayerInfo4 records, one per network player, searched by GetPlayer.
	/// </summary>
	private ArrayList playerList = new ArrayList();

	private void Awake() {
		if (Base.loadInfo.net) {
			enabled = true;
			Network.isMessageQueueRunning = true;
			Network.SetSendingEnabled(0, true);
			oldCamera = GameObject.Find("OldCamera");
		}
	}

	private IEnumerator Start() {
		Transform begin = transform.Find("BeginPoint");
		// Picks a random child of BeginPoint as this rider's spawn pose.
		Transform choisen = begin.GetChild(Random.Range(0, begin.childCount));
		Vector3 pos = choisen.position;
		Quaternion rot = choisen.rotation;
		// One allocated ID is sent to all peers so that every copy of this rider shares the same
		// NetworkView.
		NetworkViewID id1 = Network.AllocateViewID();

		// AddPlayer must run before SpawnOnNetwork for the same player, because SpawnOnNetwork
		// looks the record up and uses it directly.
		AddPlayer(Network.player, Base.profile.name);
		SpawnOnNetwork(pos, rot, id1, true, Network.player);
		// OthersBuffered keeps these calls on the server, so players who connect later still
		// receive them.
		networkView.RPC("AddPlayer", RPCMode.OthersBuffered, Network.player, Base.profile.name);
		networkView.RPC("SpawnOnNetwork", RPCMode.OthersBuffered, pos, rot, id1, false, Network.player);

		while (localPlayerInfo == null) {
			yield return new WaitForEndOfFrame();
		}

		Former.rider = localPlayerInfo.transform.gameObject;
		HUD.hud.moveController = localPlayerInfo.transform.gameObject.GetComponent<MoveController>();
		HUD.hud.mainCollision = localPlayerInfo.transform.gameObject.GetComponent<MainCollision>();
		HUD.hud.animator = localPlayerInfo.transform.gameObject.GetComponent<Animator_OWN>();

		moveController = localPlayerInfo.transform.GetComponent<MoveController>();
		// Starts the rider's backgroung transform at the spawn point.
		moveController.backgroung.position = pos;
		playerRender = localPlayerInfo.transform.Find("board").GetComponent<SkinnedMeshRenderer>();

		Camera.main.transform.position = new Vector3(pos.x, pos.y + 5f, pos.z + 1.5f);
		cameraController = Camera.main.GetComponent<CameraController>();
		cameraController.target = localPlayerInfo.transform;
		cameraController.moveController = moveController;

		Former former = GetComponent<Former>();
		former.moveController = moveController;
		foreach (PlayerInfo4 plr in playerList) {
			// Every player's snow track gets the colour from Former.
			plr.transform.Find("board").GetComponent<SnowTrack>().trackMat.SetColor("_Color", former.snowTrackColor);
		}
		StartCoroutine(CheckReadyToStart());
	}

	private IEnumerator CheckReadyToStart() {
		// Waits until the object found as OldCamera in Awake is destroyed, or goes on at once if
		// none was found.
		while (oldCamera) {
			yield return new WaitForEndOfFrame();
		}

		float vol = Base.music.volume;
		Base.music.audioSources[0].volume = vol;
		Base.music.audioSources[1].volume = vol;

		if (Network.isServer) {
			// Only the server counts. Sending 5 down to -1 with the RPC shows 4, 3, 2, 1, GO; then
			// 0 and -1, which keep GO, go out without a wait before BeginMovePlayers.
			int backTime = 6;
			while (backTime >= 0) {
				backTime--;
				networkView.RPC("ChangeStartTimer", RPCMode.All, backTime);
				if (backTime > 0)
					yield return new WaitForSeconds(1f);
			}
			networkView.RPC("BeginMovePlayers", RPCMode.All);
		}

		// Turns the camera on once the rider's board is being rendered, or once the mover is
		// disabled.
		while (moveController.enabled && !playerRender.isVisible) {
			yield return new WaitForEndOfFrame();
		}
		cameraController.enabled = true;
	}

	[RPC]
	private void ChangeStartTimer(int second) {
		// The value shown is one below the value sent, so 1 becomes "GO"; 0 and -1 leave "GO".
		if (second == 1)
			HUD.hud.counter.text = "GO";
		else if (second > 1)
			HUD.hud.counter.text = (second - 1).ToString();
	}

	[RPC]
	private void BeginMovePlayers() {
		moveController.enabled = true;
		localPlayerInfo.transform.rigidbody.useGravity = true;
	}

	[RPC]
	private void AddPlayer(NetworkPlayer networkPlayer, string pname) {
		Debug.Log("AddPlayer " + networkPlayer + " name= " + pname);
		// Duplicate records for the same player are refused, which makes repeated buffered calls
		// harmless.
		if (GetPlayer(networkPlayer) != null) {
			Debug.LogError("AddPlayer: Player already exists!");
			return;
		}
		PlayerInfo4 info = new PlayerInfo4();
		info.networkPlayer = networkPlayer;
		info.name = pname;
		playerList.Add(info);
		if (info.IsLocal()) {
			if (localPlayerInfo != null)
				Debug.LogError("localPlayerInfo already set?");
			localPlayerInfo = info;
		}
	}

	[RPC]
	private void RemovePlayer(NetworkPlayer networkPlayer) {
		Debug.Log("RemovePlayer " + networkPlayer);
		PlayerInfo4 info = GetPlayer(networkPlayer);
		// Clears the player's buffered RPCs. Only the server destroys their network-instantiated
		// objects.
		Network.RemoveRPCs(networkPlayer);
		if (Network.isServer)
			Network.DestroyPlayerObjects(networkPlayer);
		if (info != null && info.transform)
			Destroy(info.transform.gameObject);
		// Removes the record after destroying the spawned object, so GetPlayer no longer finds it.
		playerList.Remove(info);
	}

	private PlayerInfo4 GetPlayer(NetworkPlayer networkPlayer) {
		foreach (PlayerInfo4 info in playerList) {
			if (info.networkPlayer == networkPlayer)
				return info;
		}
		return null;
	}

	[RPC]
	private void SpawnOnNetwork(Vector3 pos, Quaternion rot, NetworkViewID id1, bool amOwner, NetworkPlayer np) {
		GameObject go = null;
		PlayerInfo4 info = GetPlayer(np);
		// The local player spawns the chosen profile model, and every remote player spawns the
		// same NPC model.
		if (info.IsLocal()) {
			localPlayerInfo = info;
			go = (GameObject)Instantiate(Resources.Load("Characters/" + Base.profile.model), pos, rot);
		} else {
			go = (GameObject)Instantiate(Resources.Load("NPC/NPChar_3"), pos, rot);
		}
		info.transform = go.transform;
		SetNetworkViewIDs(go, id1);
	}

	private void SetNetworkViewIDs(GameObject go, NetworkViewID id1) {
		NetworkView view = go.GetComponentInChildren<NetworkView>();
		view.viewID = id1;
		// Puts the view in group 1, the group whose sending Awake enabled.
		view.group = 1;
	}

	private void OnPlayerDisconnected(NetworkPlayer player) {
		// Tells every peer, this one included, to drop the disconnected player.
		networkView.RPC("RemovePlayer", RPCMode.All, player);
		Network.RemoveRPCs(player);
		Network.DestroyPlayerObjects(player);
	}

	private IEnumerator OnDisconnectedFromServer(NetworkDisconnection info) {
		// Waits one frame before cleaning up.
		yield return 0;
		// Runs backwards because RemovePlayer takes entries out of the list during the loop.
		for (int i = playerList.Count - 1; i >= 0; i--) {
			PlayerInfo4 pla = (PlayerInfo4)playerList[i];
			RemovePlayer(pla.networkPlayer);
		}
	}

	private class PlayerInfo4 {
		public NetworkPlayer networkPlayer;
		public string name;
		public Transform transform;

		public bool IsLocal() {
			// A player also counts as local when the local player's string form is "-1".
			return Network.player == networkPlayer || Network.player + "" == "-1";
		}

		public PlayerInfo4 Clone() {
			return new PlayerInfo4 { networkPlayer = networkPlayer, name = name, transform = transform };
		}
	}
}
