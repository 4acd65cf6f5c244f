// The start's scenes: in code, in place of the game's scene and prefab files, only the objects that carry
// the game's own components or that the scripts look up strictly, with blank placeholders for the art.
using UnityEngine;

/// <summary>
/// Each builder makes plain GameObjects and adds components by hand. Register only gives the host
/// names and factories, so the objects are made when the host calls those factories. Keep object
/// names exact, because the scripts look many of them up strictly.
/// </summary>
public static class Scenes {

	/// <summary>
	/// Layer of the ground and springboard boxes. Obj copies a parent's layer only when the child
	/// is made, so each box gets this layer after Box returns.
	/// </summary>
	const int Ground = 8;
	/// <summary>Length of a course part along z; the rider rides along x = 0.</summary>
	public const float PartLength = 60f;

	/// <summary>Registers the levels, the prefabs that the scripts load by path, and the console's NGUI commands.</summary>
	public static void Register () {
		Host.RegisterLevel("0_start_menu", Menu);
		// place1 and place2 both build from Place, so the two levels have the same parts. Each
		// lambda holds Level back until the host calls it.
		Host.RegisterLevel("place1", () => Level(Place));
		Host.RegisterLevel("place2", () => Level(Place));
		Host.RegisterLevel("tutorial", () => Level(TutorialPart));
		Host.RegisterResourceType("Sounds", typeof(AudioClip));
		Host.RegisterResourceType("Messages", typeof(Texture2D));
		Host.RegisterResourceType("menu", typeof(Texture2D));
		Host.RegisterPrefab("Prefabs/Music", Music);
		Host.RegisterPrefab("Characters/Jackson", () => Rider("Jackson"));
		Host.RegisterPrefab("Characters/Sarah", () => Rider("Sarah"));
		// i == 1 gives Female, so NPCtracker0 and NPCtracker2 are male and NPCtracker1 female. sex
		// is declared inside the loop body, so each lambda captures its own value.
		for (int i = 0; i < 3; i++) {
			string sex = i == 1 ? "Female" : "Male";
			Host.RegisterPrefab("NPC/NPCtracker" + i, () => Racer(sex));
		}
		Host.RegisterPrefab("NPC/NPChar_3", NetRider);
		Host.RegisterPrefab("Prefabs/Snowkite", Kite);
		Host.RegisterPrefab("Prefabs/Finish_gate_lv1", () => FinishGate("Finish_gate_lv1"));
		Host.RegisterPrefab("Prefabs/Finish_gate_lv2", () => FinishGate("Finish_gate_lv2"));
		NGUITools.RegisterConsole();
	}

	// ---------------------------------------------------------------- helpers

	static GameObject Obj (string name, Transform parent, float x = 0, float y = 0, float z = 0, string tag = null) {
		GameObject g = new GameObject(name);
		// Passing false keeps the local transform under the parent, so the localPosition set next
		// is measured from the parent.
		if (parent != null) g.transform.SetParent(parent, false);
		g.transform.localPosition = new Vector3(x, y, z);
		// The layer is copied once from the parent, or is 0 with no parent. A layer set on the
		// parent later does not reach children made before it.
		g.layer = parent != null ? parent.gameObject.layer : 0;
		if (tag != null) g.tag = tag;
		return g;
	}
	/// <summary>
	/// A BoxCollider is centred on the object's origin by default, so the box spans pos ± size/2.
	/// For example, the first ground box at z 12.5 with depth 25 covers z 0 to 25.
	/// </summary>
	static GameObject Box (string name, Transform parent, Vector3 pos, Vector3 size, bool trigger, string tag = null) {
		GameObject g = Obj(name, parent, pos.x, pos.y, pos.z, tag);
		BoxCollider b = g.AddComponent<BoxCollider>();
		b.size = size;
		b.isTrigger = trigger;
		return g;
	}
	/// <summary>A trigger on the rider's line, two units high.</summary>
	static GameObject Trigger (string name, Transform parent, float x, float z, float width = 2f) {
		// Centre y 1 and height 2 make the trigger span y 0 to 2, just above ground whose top is
		// at y 0. It is 1.5 deep along z.
		return Box(name, parent, new Vector3(x, 1f, z), new Vector3(width, 2f, 1.5f), true);
	}
	static T Add<T> (GameObject g) where T : Component { return g.AddComponent<T>(); }
	static AnimationClip Clip (string name, float length = 1f) {
		AnimationClip c = new AnimationClip();
		c.name = name;
		c.length = length;
		return c;
	}

	// ---------------------------------------------------------------- menu

	static void Menu () {
		Base connect = new GameObject("Base").AddComponent<Base>();
		GameObject cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		Add<Camera>(cam); Add<AudioListener>(cam); Add<GUILayer>(cam);
		Add<SplashScreen>(cam);
		Add<Main_menu>(cam).connect = connect;
		new GameObject("InAppShop").AddComponent<InAppShop>();
		new GameObject("AdsSdk").AddComponent<AdsSdkSample>();
		new GameObject("SponsorPayPlugin").AddComponent<SponsorPayPluginMonoBehaviour>();
		new GameObject("UI Root").tag = "NGUIroot";
	}

	static GameObject Music () {
		GameObject g = new GameObject("Music");
		g.tag = "Music";
		Add<MusicController>(g);
		Add<AudioSource>(Obj("Source0", g.transform));
		Add<AudioSource>(Obj("Source1", g.transform));
		return g;
	}

	// ---------------------------------------------------------------- level

	delegate GameObject PartMaker (int index, bool start);

	static void Level (PartMaker part) {
		GameObject ui = new GameObject("UI Root");
		ui.tag = "NGUIroot";
		Obj("HighScoreScreen", ui.transform).SetActive(false);
		new GameObject("Background");
		Add<SnowFall>(new GameObject("SnowFall"));

		GameObject cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		Add<Camera>(cam); Add<AudioListener>(cam); Add<GUILayer>(cam);
		Add<CameraController>(cam).enabled = false;
		Add<HUD>(cam);

		GameObject course = new GameObject("Course");
		Transform begin = Obj("BeginPoint", course.transform).transform;
		// Both player slots share one point, 10 along z. NPC i is shifted 1.5 toward -x per index,
		// so NPC0, NPC1 and NPC2 stand at x 0, -1.5 and -3.
		Obj("Player0", begin, 0, 0.1f, 10); Obj("Player1", begin, 0, 0.1f, 10);
		for (int i = 0; i < 3; i++) Obj("NPC" + i, begin, -1.5f * i, 0.1f, 10);
		Add<Loder>(course);
		Add<NetLoder>(course).enabled = false;
		Former former = Add<Former>(course);
		former.qtyParts = 7;
		former.startPart = Host.Asset(() => part(-1, true));
		former.sampleParts = new GameObject[7];
		// n copies i because a C# for loop shares one variable across all iterations. If the host
		// calls these lambdas after the loop, capturing i would give 7 to every one: Place would
		// build a part with no theme, and TutorialPart would read lesson[7] and throw.
		for (int i = 0; i < 7; i++) { int n = i; former.sampleParts[i] = Host.Asset(() => part(n, false)); }
		former.snowTrackColor = new Color(0.8f, 0.85f, 1f);
		former.Snow_from_board_color = Color.white;
		former.Tree_pine_mat = new Material();
		former.House_snow_mat = new Material();
		former.Snow_from_board_mat = new Material();
		former.Tree_pine_diffuse_mat = new Material();
	}

	/// <summary>Flat ground on layer 8 with In/Out markers, a springboard in the middle and a PartController with four blocks.</summary>
	static GameObject PartBase (string name, bool start, System.Action<Transform, int> fill) {
		GameObject p = new GameObject(name);
		// Only the start part gets the StartPart tag, and its springboard below is left untagged.
		// Every sample part's springboard carries the Springboard tag.
		if (start) p.tag = "StartPart";
		Obj("In", p.transform); Obj("Out", p.transform, 0, 0, PartLength);
		// The three boxes have their top face at y 0 and cover z 0–25, 25–45 and 45–60. Together
		// they leave no gap between In and Out, and their 2000 width reaches far to both sides of
		// x 0.
		Box("Ground", p.transform, new Vector3(0, -0.5f, 12.5f), new Vector3(2000, 1, 25), false).layer = Ground;
		Box("Springboard", p.transform, new Vector3(0, -0.5f, 35), new Vector3(2000, 1, 20), false, start ? null : "Springboard").layer = Ground;
		Box("Ground", p.transform, new Vector3(0, -0.5f, 52.5f), new Vector3(2000, 1, 15), false).layer = Ground;
		PartController pc = Add<PartController>(p);
		pc.nums = new GameObject[4];
		// Each block, Num0 to Num3, gets spawn points at z 5 and 47 and is filled while still
		// active. Afterwards only Num0 stays active, and PartController keeps all four in nums.
		for (int b = 0; b < 4; b++) {
			GameObject block = Obj("Num" + b, p.transform);
			Transform spawns = Obj("SpawnPoints", block.transform).transform;
			Obj("Spawn0", spawns, 0, 0.1f, 5); Obj("Spawn1", spawns, 0, 0.1f, 47);
			fill(block.transform, b);
			block.SetActive(b == 0);
			pc.nums[b] = block;
		}
		return p;
	}

	static void StartObjects (Transform part) {
		// Called with the start part itself (block.parent), so ChangeObjects and Objects sit on
		// the part, not on block Num0.
		Add<ChangeObjects>(part.gameObject);
		Transform objects = Obj("Objects", part).transform;
		Obj("Coins", objects);
		Trigger("Coin", objects.Find("Coins"), 0, 40);
		Obj("Start_gate_lv1", objects, 0, 0, 5);
		Obj("Start_gate", objects, 0, 0, 5).SetActive(false);
	}

	/// <summary>The seven parts of place1 and place2: coins and trees in each, and one theme each.</summary>
	static GameObject Place (int index, bool start) {
		return PartBase(start ? "StartPart" : "Part" + index, start, (block, b) => {
			// Every block of every part, the start part included, gets trees at x 5, 10, 15 and 20
			// and z 10, 25, 40 and 55. That is 16 per block and 64 per part, all off the rider's
			// line.
			for (int x = 5; x <= 20; x += 5)
				for (int z = 10; z < PartLength; z += 15) Box("Tree", block, new Vector3(x, 3, z), new Vector3(4, 6, 2), true, "Tree");
			// The start part returns here, with no coins and no theme. Only its block 0 runs
			// StartObjects, which would otherwise run four times on the same part.
			if (start) { if (b == 0) StartObjects(block.parent); return; }
			for (int c = 0; c < 3; c++) Trigger("Coin", block, 0, 8 + 2 * c);
			switch (index) {
				case 0:
					Trigger("Cone_1", block, 0, 18);
					Flags(block, 50);
					break;
				case 1:
					Trigger("Speed_bonus", block, 0, 18);
					Gates(block, 50);
					break;
				case 2:
					Trigger("Slow_bonus", block, 0, 18);
					GameObject flyer = Trigger("Flyer", block, 0, 52);
					Add<SnowkiteController>(Obj("Snowkite", flyer.transform, 0, 3, 0));
					Obj("startPoint", flyer.transform, 0, 3, 0);
					break;
				case 3:
					Pipe(block, 52, false);
					break;
				case 4:
					GameObject tower = Obj("Tower", block, 8, 0, 18);
					Obj("tower", tower.transform); Obj("top", tower.transform, 0, 8, 0); Obj("Light_tower_particles", tower.transform, 0, 8, 0);
					// The tower stands at x 8, so its trigger at local x -8 lands back on the
					// rider's line at x 0.
					Add<TowerCollision>(Box("TowerTrigger", tower.transform, new Vector3(-8, 1, 0), new Vector3(4, 2, 1.5f), true));
					GameObject barrier = Box("Barrier", block, new Vector3(0, 1, 50), new Vector3(4, 2, 1.5f), true);
					Add<BarrierCollision>(barrier).Ups = new[] { Obj("Up", barrier.transform).transform };
					GameObject ball = Obj("Ball", block, 5, 2, 55);
					Add<Rigidbody>(ball).isKinematic = true;
					// The ball sits at x 5, y 2, so its trigger at local (-5, -1) lands at x 0, y
					// 1, level with the other triggers. snows is an empty array, not null.
					Add<BallCollider>(Box("BallTrigger", ball.transform, new Vector3(-5, -1, 0), new Vector3(4, 2, 1.5f), true)).snows = new ParticleSystem[0];
					break;
				case 5:
					// The vehicles start at x -12 and -20 with their triggers beside them, off the
					// rider's line. The stormwind trigger at x -8 is off the line too.
					Vehicle<BuldozerController, BuldozerCollider>("Buldozer", block, -12);
					Vehicle<SnowmobileController, SnowmobileCollider>("Snowmobile", block, -20);
					Add<StormwindCollision>(Box("Stormwind", block, new Vector3(-8, 2, 50), new Vector3(4, 4, 4), true));
					Add<PingPongArrow>(Obj("Arrow", block, 3, 1, 45));
					break;
				case 6:
					Trigger("Cone_1", block, 0, 18);
					Box("BaseTree", block, new Vector3(-6, 3, 52), new Vector3(2, 6, 2), true, "BaseTree");
					Add<CombineChildren>(Obj("Decor", block, 15, 0, 30));
					break;
			}
		});
	}

	static void Flags (Transform block, float z) {
		FlagController f = Add<FlagController>(Obj("Flags", block, 0, 0, z));
		// Two triggers, 3 wide, at local z 0 and 4, which puts them at z 50 and 54 of the block.
		// Each points back at its controller, and Gates repeats this layout.
		for (int i = 0; i < 2; i++) Add<FlagCollision>(Trigger("Flag" + i, f.transform, 0, 4 * i, 3)).controller = f;
	}
	static void Gates (Transform block, float z) {
		GateController g = Add<GateController>(Obj("Gates", block, 0, 0, z));
		for (int i = 0; i < 2; i++) Add<GateCollision>(Trigger("Gate" + i, g.transform, 0, 4 * i, 3)).controller = g;
	}
	/// <summary>A pipe: its move clip ends with the EndAnimation event that hands the rider back.</summary>
	static Transform Pipe (Transform block, float z, bool tutorial) {
		GameObject pipe = Obj("Pipe", block, 0, 0, z);
		Add<PipeController>(pipe);
		AnimationClip move = Clip("move"), arrow = Clip("arrow");
		// The event sits at the clip's full length, so EndAnimation is sent when move ends. Both
		// clips go into the Animation and into the collision script.
		move.AddEvent(new AnimationEvent { time = move.length, functionName = "EndAnimation" });
		Add<Animation>(pipe).clips = new[] { move, arrow };
		GameObject trigger = Trigger("PipeCollision", pipe.transform, 0, 0, 3);
		if (tutorial) {
			PipeCollisionTutorial p = Add<PipeCollisionTutorial>(trigger);
			p.move = move; p.arrow = arrow;
		} else {
			PipeCollision p = Add<PipeCollision>(trigger);
			p.move = move; p.arrow = arrow;
		}
		return pipe.transform;
	}
	static void Vehicle<TController, TCollider> (string name, Transform block, float x) where TController : Component where TCollider : Component {
		GameObject v = Obj(name, block, x, 0.5f, 10);
		Rigidbody r = Add<Rigidbody>(v);
		// A kinematic body is not moved by forces, so the ConstantForce added next does not push
		// it while isKinematic stays true.
		r.isKinematic = true;
		r.useGravity = false;
		Add<ConstantForce>(v);
		// Every vehicle gets a child named Buldozer with a Light under it, whatever the vehicle's
		// own name, so the Snowmobile has one too.
		Obj("Light", Obj("Buldozer", v.transform).transform);
		Add<TCollider>(Box(name + "Trigger", v.transform, new Vector3(0, 0.5f, 4), new Vector3(4, 2, 4), true));
		Add<TController>(v);
	}

	/// <summary>The seven tutorial parts, built so that Former's variant 0 order (0,1,5,3,2,6,4) lays them out as T0..T6.</summary>
	static GameObject TutorialPart (int index, bool start) {
		// TutorialPart(index) builds lesson[index]. Former's order 0,1,5,3,2,6,4 reads
		// lesson[0]=0, lesson[1]=1, lesson[5]=2, lesson[3]=3, lesson[2]=4, lesson[6]=5 and
		// lesson[4]=6. The course therefore runs T0 to T6 in turn. The start part uses -1 and
		// returns before the switch.
		int[] lesson = { 0, 1, 4, 3, 6, 2, 5 };
		int t = start ? -1 : lesson[index];
		return PartBase(start ? "StartPart" : "Tutorial" + t, start, (block, b) => {
			if (start) { if (b == 0) StartObjects(block.parent); return; }
			switch (t) {
				case 0:
					Add<JumpHelper>(Box("JumpHelper", block, new Vector3(0, 1, 20), new Vector3(40, 2, 20), true));
					for (int c = 0; c < 3; c++) Trigger("Coin", block, 0, 45 + 2 * c);
					break;
				case 1:
					Add<SelectControls>(Box("SelectControls", block, new Vector3(0, 1, 30), new Vector3(40, 2, 1.5f), true));
					break;
				case 2:
					Transform lesson2 = Obj("Lesson", block).transform;
					Add<NearCamera>(Box("NearCamera", lesson2, new Vector3(0, 1, 10), new Vector3(40, 2, 1.5f), true)).nearCamera = true;
					Obj("spawnPoint", lesson2, 0, 0.1f, 12);
					Obj("camPoint", lesson2, 15, 12, 30);
					Obj("help", lesson2).SetActive(false);
					Add<JumpUpHelper>(Box("JumpUpHelper", block, new Vector3(0, 1, 35), new Vector3(40, 2, 20), true));
					Add<OutCollisionTrick>(Box("OutCollisionTrick", block, new Vector3(0, 1, 50), new Vector3(40, 2, 1.5f), true));
					break;
				case 3:
					Add<JumpDownHelper>(Box("JumpDownHelper", block, new Vector3(0, 1, 10), new Vector3(40, 2, 10), true));
					for (int c = 0; c < 3; c++) Trigger("Coin", block, 0, 20 + 2 * c);
					Add<OutCollisionCoins>(Box("OutCollisionCoins", block, new Vector3(0, 1, 50), new Vector3(40, 2, 1.5f), true));
					break;
				case 4:
					Trigger("Speed_bonus", block, 0, 18);
					Add<OutCollisionSpeed>(Box("OutCollisionSpeed", block, new Vector3(0, 1, 50), new Vector3(40, 2, 1.5f), true));
					break;
				case 5:
					Transform pipe = Pipe(block, 30, true);
					// The pipe is at z 30, so colliderOut at local z 20 lies at z 50 of the block,
					// level with the other lessons' exit triggers.
					Add<OutCollisionPipe>(Box("colliderOut", pipe, new Vector3(0, 1, 20), new Vector3(40, 2, 1.5f), true));
					break;
				case 6:
					Add<OutCollision>(Box("OutCollision", block, new Vector3(0, 1, 10), new Vector3(40, 2, 1.5f), true));
					Add<FinishTutorial>(Box("FinishTutorial", block, new Vector3(0, 1, 40), new Vector3(40, 4, 1.5f), true));
					break;
			}
		});
	}

	// ---------------------------------------------------------------- prefabs

	/// <summary>The rider: MoveController stays off until the countdown ends; gravity starts with it.</summary>
	static GameObject Rider (string name) {
		GameObject r = new GameObject(name);
		Add<MoveController>(r).enabled = false;
		Add<MainCollision>(r);
		Add<Animator_OWN>(r);
		Add<SoundsController>(r);
		Add<Rigidbody>(r).useGravity = false;
		Transform t = r.transform;
		r.GetComponent<MoveController>().trRayForward = Obj("rayForward", t, 0, 0, 1).transform;
		r.GetComponent<MoveController>().trRayBack = Obj("rayBack", t, 0, 0, -1).transform;
		Obj("pointIn", t, 0, 1, 0);
		Obj("pointDirectGoofy", t, 0, -1, 2);
		// The board's box covers y 0 to 0.2 and is 1.6 long along z. The board and the body each
		// carry the Player tag and their own collision script.
		GameObject board = Box("board", t, new Vector3(0, 0.1f, 0), new Vector3(0.4f, 0.2f, 1.6f), false, "Player");
		Add<SkinnedMeshRenderer>(board);
		Add<SnowTrack>(board).trackMat = new Material();
		Add<BoardCollision>(board);
		Add<BoardSnowEffect>(board);
		Obj("trackPoint", board.transform);
		Add<BodyCollision>(Box("body", t, new Vector3(0, 1, 0), new Vector3(0.6f, 1.4f, 0.6f), false, "Player"));
		Limbs(r);
		Add<SnowPartilceController>(Obj("SnowParticles", t));
		return r;
	}
	/// <summary>Left and right IK targets, each over a blank three-bone leg.</summary>
	static void Limbs (GameObject r) {
		foreach (string side in new[] { "Left", "Right" }) {
			float x = side == "Left" ? -0.2f : 0.2f;
			// Each target sits at (±0.2, 0.2, 0). The hip is 1 up, the knee 0.4 lower and 0.1
			// forward, and the foot 0.4 lower and 0.1 back. The foot therefore starts on the
			// target, and the bent knee gives ownIkLimb a bend plane without its transform.right
			// fallback.
			ownIkLimb ik = Add<ownIkLimb>(Obj("ik" + side, r.transform, x, 0.2f, 0));
			ik.upperBone = Obj("hip" + side, r.transform, x, 1, 0).transform;
			ik.middleBone = Obj("knee", ik.upperBone, 0, -0.4f, 0.1f).transform;
			ik.endBone = Obj("foot", ik.middleBone, 0, -0.4f, -0.1f).transform;
		}
	}

	static GameObject Racer (string sex) {
		GameObject n = new GameObject("NPCtracker");
		// Unlike the rider, the racer is a kinematic body with a single collider on itself, 2 high
		// and centred 1 up, so it spans y 0 to 2.
		n.tag = "NPC";
		Add<NPCtracker>(n).sex = sex;
		Add<Rigidbody>(n).isKinematic = true;
		BoxCollider box = Add<BoxCollider>(n);
		box.center = new Vector3(0, 1, 0);
		box.size = new Vector3(0.6f, 2, 1.6f);
		Add<AudioSource>(n).clip = new AudioClip();
		Add<SnowTrackNPC>(Obj("board", n.transform)).trackMat = new Material();
		n.transform.Find("board").gameObject.AddComponent<SkinnedMeshRenderer>();
		Obj("locator", n.transform, 0, 0.5f, 0);
		Obj("snowKite", n.transform, 0, 3, 0);
		Limbs(n);
		return n;
	}

	static GameObject NetRider () {
		GameObject n = new GameObject("NPChar_3");
		Add<NPCcontroller>(n).sex = "Male";
		Add<NetworkView>(n);
		Limbs(n);
		return n;
	}

	static GameObject Kite () {
		GameObject k = new GameObject("Snowkite");
		Add<MeshRenderer>(k);
		Add<LineRenderer>(k);
		Add<SnowkiteController>(k);
		return k;
	}

	static GameObject FinishGate (string name) {
		GameObject g = new GameObject(name);
		// Both finish gates are built the same way: one trigger 40 wide and 4 high, spanning y 0
		// to 4, with the Finish script. Only the object name differs.
		Add<Finish>(Box("FinishTrigger", g.transform, new Vector3(0, 2, 0), new Vector3(40, 4, 2), true));
		return g;
	}
}
