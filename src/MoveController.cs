/*
 * Drives a board-riding character in Unity. Each frame it casts two downward rays from front and
 * back anchors, takes the travel direction from the two hit points, and decides whether the board
 * is grounded or airborne. It also reads touch or tilt input for jumps, tricks and turns. Update
 * writes targetRotation and the flags in info, and FixedUpdate applies them to the Rigidbody,
 * overriding velocity while grounded, parachuting or crashing. Public entry points for pipes,
 * parachutes, eddies, gates, flags and crashes switch those flags and the turn handler delegate. A
 * coroutine totals the score every second, and with track saving on another samples pose every 0.2
 * s into an array that EndSavePath writes to a file.
 */
using UnityEngine;
using System.Collections;

public class MoveController : MonoBehaviour
{
    /// <summary>
    /// Set in Start from the current board. FixedUpdate multiplies moveDirection by it, so while
    /// grounded the speed stays at this value instead of building up from physics.
    /// </summary>
    [System.NonSerialized]
    public float maxSpeed; //Max horizontal speed for the character
    [System.NonSerialized]
    public Transform cTransform;
    private Rigidbody cRigidbody;
    private Animator_OWN animator;
    private CameraController camController;
    private MainCollision mainCollision;
    [System.NonSerialized]
    public SoundsController sounder;
    /// <summary>
    /// Refreshed each Update from the transform's forward vector. FixedUpdate uses it for grounded
    /// and parachute velocity.
    /// </summary>
    [System.NonSerialized]
    public Vector3 moveDirection;
    public Transform trRayForward; // Forward selt point for raycast
    public Transform trRayBack; // Back shelf point for raycast
    /// <summary>
    /// Found by scene path in Awake. Update moves it to the player each frame and turns it only
    /// about the vertical axis, to info.rotateY.
    /// </summary>
    [System.NonSerialized]
    public Transform backgroung; // Background skybox
    [System.NonSerialized]
    public BoardSnowEffect boardSnow; // Partickes of distortion under the board
    private RaycastHit hitF; // Collision info front raycast
    private RaycastHit hitB; // Collision info back raycast
    public RaycastHit hitCurrent; // Collision info active raycast 
    /// <summary>
    /// Rebuilt each Update and again by turns_normal. BaseRotate eases the rigidbody toward it
    /// during physics steps.
    /// </summary>
    [System.NonSerialized]
    public Quaternion targetRotation; // Forward look rotation
    private Transform pointDirect; // Transforem of number direction point for raycast
    private Transform pointIn; // Transforem of number detection point for raycast
    private Transform wheels; // Wheels gameObject
    /// <summary>
    /// Movement state shared by Update, FixedUpdate, the jump and trick code and the public entry
    /// points. Its flags choose which FixedUpdate branch runs and whether input is read.
    /// </summary>
    public struct MoverInfo
    {
        public bool onSurface;
        public float velocity;
        public float flyTime;
        public float turn;
        public UpDown flyingState; // 0 - micro, 1 - up, 2 - down, 3 - land
        public bool smallJump;
        public float dot;
        public bool terrainRocks;
        public bool trickOn;
        public bool fallingOn;
        public bool fallingStart;
        public bool railOn;
        public bool canDoTrick;
        public bool parachuteOn;
        public float rotateY;
        public float rotateX;

        /// <summary>
        /// Every float field takes p2 and every bool after onSurface takes p4. So (true, 0, Micro,
        /// false) starts grounded, with all numbers zero and all other flags cleared.
        /// </summary>
        public MoverInfo(bool p1, float p2, UpDown p3, bool p4)
        {
            onSurface = p1;
            velocity = p2;
            flyTime = p2;
            turn = p2;
            flyingState = p3;
            smallJump = p4;
            dot = p2;
            terrainRocks = p4;
            trickOn = p4;
            fallingOn = p4;
            fallingStart = p4;
            railOn = p4;
            canDoTrick = p4;
            parachuteOn = p4;
            rotateY = p2;
            rotateX = p2;
        }
    }

    public enum UpDown : sbyte
    {
        Micro = 0,
        Up = 1,
        Down = 2,
        Land = 3
    }

    /// <summary>
    /// Counters built up during a run. ScoreCalculator folds them into result using factors, and
    /// EndSavePath copies them into the saved track header.
    /// </summary>
    public struct Score
    {
        public float moveDistanse;
        public float moveTime;
        public uint coinsQty;
        public ushort pipesQty;
        public ushort parachuteQty;
        public uint tricksQty;
        public uint flagsRightQty;
        public uint gatesRightQty;
        public ulong result;

        /// <summary>
        /// All float fields take p1 and every counter, result included, takes p2, so Score(0, 0)
        /// zeroes everything.
        /// </summary>
        public Score(float p1, ushort p2)
        {
            moveDistanse = p1;
            moveTime = p1;
            coinsQty = p2;
            pipesQty = p2;
            parachuteQty = p2;
            tricksQty = p2;
            flagsRightQty = p2;
            gatesRightQty = p2;
            result = p2;
        }
    }

    private delegate void Del();

    /// <summary>
    /// Points per event, filled by SetFactorsSins in Start. Every weight except distance is
    /// multiplied by the current board's multiplicator when it is used.
    /// </summary>
    public struct Factors
    {
        public ushort distance;
        public ushort pipe;
        public ushort parachute;
        public ushort gates;
        public ushort flags;
    }

    /// <summary>
    /// Start builds both again with the same arguments, so each run begins from this zeroed state.
    /// </summary>
    public MoverInfo info = new MoverInfo(true, 0, UpDown.Micro, false);
    public Score score = new Score(0, 0);
    public Factors factors;

    /// <summary>
    /// Both ground rays start upRayPoint above their anchors and reach this far down.
    /// </summary>
    private float RAY_LENGTH = 300.0f;

    /// <summary>
    /// Gap between each anchor and the ground, set in CheckSurfaceOn. It goes negative when the
    /// anchor sits below the surface.
    /// </summary>
    private float distF;
    private float distB;
    /// <summary>
    /// Only bit 8 is set, so the ground raycasts hit colliders on layer 8 alone.
    /// </summary>
    private ushort LAYER_MASK = 1 << 8;
    /// <summary>
    /// Rays start this far above each anchor, so a board slightly sunk into the terrain still finds
    /// the surface. CheckSurfaceOn subtracts it from each hit distance.
    /// </summary>
    private float upRayPoint = 3f;
    private bool eddy; // Multiple movement control in one direction.
    private float eddyTime; // Time of start of multiple motion in one direction
    private float eddyDuration; // Duration of the multi-orientation course
    private bool eddyDirection; // The direction of multiple movement
    private bool corVelocity = true; // Permission to change direction of speed.
    private Vector3 terrainVector; // Calculated direction vector of motion.

    private float startTime;
    /// <summary>
    /// Invoked at the end of each Update that reads input. It holds turns_begin for the first half
    /// second, then turns_normal, and turns_none while on a pipe.
    /// </summary>
    private Del turns;
    private UILabel scoreHUD;

    private Transform railLocator;
    private Transform snowKite_point;

    private float paraPosY;
    private float parachuteTime;
    private GameObject snowKite;

    private int sec02 = 4000; // Steps saved to the file is determined by length of the track - in constant here
    private bool tracking = true; // A condition for preserving the track is set off at the end of the race.
    private NPCtracker.MoveData[] traffic; // An array of data in the track.
    /// <summary>
    /// Code of the last trick. DepositTimer writes it into one sample and then zeroes it, so each
    /// trick appears in the recorded track only once.
    /// </summary>
    private sbyte trickLevel;
    [System.NonSerialized]
    public bool scoring = true; // Счетчик очков игрока стоит

    private Rect leftTouchZone;
    private Rect rightTouchZone;
    private Rect centralTouchZone;
    /// <summary>
    /// Only x is used: it holds the current sideways swipe delta of the steering finger, clamped to
    /// ±20. turns_normal divides it by 10 to get info.turn.
    /// </summary>
    [System.NonSerialized]
    public Vector2 mPosition;

    [System.NonSerialized]
    public Vector3 respawnPoint = Vector3.zero; // Точка воскрешения когда игрок в воздухе


    /// <summary>
    /// Caches sibling components and the background, and builds the recording buffer and touch
    /// zones. Start relies on the animator cached here.
    /// </summary>
    private void Awake()
    {
        animator = GetComponent<Animator_OWN>();
        sounder = GetComponent<SoundsController>();
        mainCollision = GetComponent<MainCollision>();
        backgroung = GameObject.Find("/Background").transform;
        wheels = transform.Find("Wheels");

        if (Base.loadInfo.saveTrack) {
            // Capacity is two above the 3998 limit tested in DepositTimer; traffic stays null
            // when saveTrack is off, so the recording coroutines run only under the same flag.
            traffic = new NPCtracker.MoveData[4000];
        }

        // Players who have finished fewer than two levels get both hint flags set. Their first
        // jump and first finished steering swipe each clear one flag and hide the matching hint;
        // for everyone else the array stays false.
        if(Base.profile.totalLevelFinished < 2)
        { control2panels = new bool[] { true, true }; }

        // Touch positions start at the bottom-left. On a 1000×500 screen the left zone covers x
        // 0–300 and y 0–400. The right zone starts at x 300, and the central zone spans the full
        // width up to y 400.
        leftTouchZone = new Rect(0, 0, Screen.width * 0.3f, Screen.height * 0.8f);
        rightTouchZone = new Rect(Screen.width * 0.3f, 0, Screen.width, Screen.height);
        centralTouchZone = new Rect(0, 0, Screen.width, Screen.height * 0.8f);
    }

    // Use this for initialization
    void Start()
    {
        cTransform = transform;
        cRigidbody = rigidbody;
        camController = HUD.hud.camController;

        scoreHUD = HUD.hud.NGUIroot.transform.Find("HUD/val_stars/Label").GetComponent<UILabel>();

        animator.Start_fromMC();
        // Lowering the centre of mass and freezing rotation keep physics from spinning the body.
        // Orientation changes only through MoveRotation in BaseRotate and FixedUpdate.
        rigidbody.centerOfMass = new Vector3(0, -1.5f, 0);
        rigidbody.freezeRotation = true;

        targetRotation = cTransform.rotation;

        info = new MoverInfo(true, 0, UpDown.Micro, false);
        score = new Score(0, 0);

        SetFactorsSins();

        // pointIn and pointDirect define the short probe ray used at takeoff, and snowKite_point
        // is where the parachute prefab is attached.
        pointDirect = cTransform.Find("pointDirectGoofy");
        pointIn = cTransform.Find("pointIn");
        snowKite_point = pointIn.Find("snowKite");
        maxSpeed = Base.profile.currentBoard.maxSpeed;

        startTime = Time.timeSinceLevelLoad;
        // Steering stays off for the first 0.5 s. turns_begin swaps itself for turns_normal only
        // once that time has passed.
        turns = new Del(turns_begin);

        // Called here only to fill hitF and hitB and the terrain flags before the first Update
        // reads the distances.
        Direction();
        StartCoroutine(ScoreCalculator());

        if (Base.loadInfo.saveTrack)
        {
            StartCoroutine(DepositTimer());
        }
    }

    /// <summary>
    /// The order matters. Speed and surface state are refreshed before the animations and the
    /// input, so jumps and tricks see this frame's flyingState.
    /// </summary>
    void Update()
    {
        backgroung.position = cTransform.position;
        backgroung.rotation = Quaternion.Euler(0, info.rotateY, 0);

        if (info.railOn)
        {
            // Each frame the board covers 40% of the remaining gap to the pipe locator and copies
            // its rotation. FixedUpdate returns early while railOn, so physics does not fight
            // this.
            cTransform.position = Vector3.Lerp(cTransform.position, railLocator.position, 0.4f);
            cTransform.rotation = railLocator.rotation;
        }

        // Zeroes only the wheels' roll and keeps their pitch and yaw.
        wheels.rotation = Quaternion.Euler(wheels.eulerAngles.x, wheels.eulerAngles.y, 0f);

        info.velocity = cRigidbody.velocity.magnitude;
        info.rotateX = cTransform.eulerAngles.x;

        score.moveTime += Time.deltaTime;
        // Distance adds speed times frame time, e.g. 20 units/s over a 0.05 s frame adds 1.
        // ScoreCalculator multiplies this total by factors.distance.
        score.moveDistanse += Time.deltaTime * info.velocity;

        moveDirection = cTransform.forward;

        // The last back ray hit on ground is the one used for respawn and surface lookups.
        if (hitB.collider) hitCurrent = hitB;
        // Runs before Direction below, so it reads the ray hits from the previous frame.
        info.onSurface = CheckSurfaceOn(info.onSurface); //Surface analyze

        targetRotation = cTransform.rotation;
        if (info.velocity > 0)
        {
            // Direction also recasts both rays and may start a crash. It runs only while moving,
            // so a stopped board keeps its last hits and heading.
            targetRotation.SetLookRotation(Direction(), Vector3.up);

        }
        sounder.AudioCharacter();

        animator.playAnimations();

        // While crashing or mid-trick, input and steering are skipped, including turns.Invoke.
        if (info.fallingOn || info.trickOn) { return; }

        // Tilt scheme: a new touch in the central zone asks for a jump. Over a springboard the
        // gesture picks a trick instead: a held finger spins, a swipe up flips and a swipe down
        // backflips. A later touch in the array overwrites newTrick.
        if (HUD.hud.control == 0 && controlIsActive)     // Кнопки управления для профиля Goofy
        {
            bool tap0 = false;
            JumpType newTrick = JumpType.None;

            foreach (Touch touch in Input.touches)
            {
                if (!info.canDoTrick)
                {
                    if (touch.phase == TouchPhase.Began && centralTouchZone.Contains(touch.position))
                    {
                        tap0 = true;
                        if (info.parachuteOn && Time.timeSinceLevelLoad - parachuteTime > 1f)
                            Parashyute_off();
                    }
                }
                else
                {
                    if (touch.phase == TouchPhase.Stationary)
                        newTrick = JumpType.Spin;
                    if (touch.phase == TouchPhase.Moved)
                    {
                        if (touch.deltaPosition.y > 1) newTrick = JumpType.Flip;
                        if (touch.deltaPosition.y < -1) newTrick = JumpType.Back;
                    }
                }
            }

            // Jumps and tricks fire only in Land or Micro. smallJump, which Jump sets, blocks a
            // repeat jump while it stays set.
            if (info.flyingState == UpDown.Land || info.flyingState == UpDown.Micro)
            {
                if (tap0 && !info.smallJump) Jump();
                if (newTrick != JumpType.None) JumpTrick(newTrick);
            }
        }

        // Swipe scheme: only the left zone handles jumps and tricks, and it tracks one finger in
        // leftTouchID, where 20 means free. The value goes back to 20 when that finger ends, and
        // the right zone is read in turns_normal.
        if (HUD.hud.control == 1 && controlIsActive)     // Кнопки управления для профиля Регуляр
        {
            bool tap0 = false;
            JumpType newTrick = JumpType.None;

            foreach (Touch touch in Input.touches)
            {
                if (!info.canDoTrick)
                {
                    // Needs leftTouchID to be 20, so a second finger in the left zone cannot jump
                    // while the first is still down.
                    if (leftTouchID == 20 && leftTouchZone.Contains(touch.position) && touch.phase == TouchPhase.Began)
                    {
                        tap0 = true; leftTouchID = touch.fingerId;
                        if (info.parachuteOn && Time.timeSinceLevelLoad - parachuteTime > 1f)
                            Parashyute_off();
                    }
                    if (touch.phase == TouchPhase.Ended && leftTouchID == touch.fingerId)
                        leftTouchID = 20;
                }
                else
                {
                    // Over a springboard, any touch in the left zone claims leftTouchID whatever
                    // its phase.
                    if (leftTouchZone.Contains(touch.position))
                    {
                        leftTouchID = touch.fingerId;
                        if (touch.phase == TouchPhase.Stationary)
                            newTrick = JumpType.Spin;
                        if (touch.phase == TouchPhase.Moved)
                        {
                            if (touch.deltaPosition.y > 1) newTrick = JumpType.Flip;
                            if (touch.deltaPosition.y < -1) newTrick = JumpType.Back;
                        }
                    }
                    if (touch.phase == TouchPhase.Ended && leftTouchID == touch.fingerId)
                        leftTouchID = 20;
                }
            }

            if (info.flyingState == UpDown.Land || info.flyingState == UpDown.Micro)
            {
                if (tap0 && !info.smallJump)
                {
                    Jump();
                    // The first jump in this scheme hides the left swipe hint, once.
                    if(control2panels[0])
                    {
                        control2panels[0] = false;
                        NGUITools.SetActive(HUD.hud.leftSwipeTip.gameObject, false); 
                    }
                }
                if (newTrick != JumpType.None) JumpTrick(newTrick);
            }
        }

        turns.Invoke();

        Debug.DrawRay(cTransform.position, moveDirection * 10, Color.green);
        Debug.DrawRay(cRigidbody.position, cRigidbody.velocity, Color.blue);
    }

    enum JumpType : sbyte
    {
        None,
        Spin,
        Flip,
        Back
    }

    /// <summary>
    /// Trick codes are 1 + level for a spin, 5 + level for a flip and 9 + level for a backflip, so
    /// a front flip at level 2 gives 7. The level also indexes the score table, whose points go
    /// straight into tricksQty with no weight applied.
    /// </summary>
    void JumpTrick(JumpType type)
    {
        // This local hides the trickLevel field until it is copied there below.
        sbyte trickLevel = 1;
        sbyte currentLevel;
        ushort trickQty;
        if (type == JumpType.Back)
        {
            currentLevel = Base.profile.backFlipLevel;
            trickLevel += (sbyte)(currentLevel + 8);
            trickQty = Base.trix.BackFlip_Score[currentLevel];
            score.tricksQty += trickQty;
        }
        else if (type == JumpType.Flip)
        {
            currentLevel = Base.profile.frontFlipLevel;
            trickLevel += (sbyte)(currentLevel + 4);
            trickQty = Base.trix.FrontFlip_Score[currentLevel];
            score.tricksQty += trickQty;
        }
        else
        {
            currentLevel = Base.profile.spinLevel;
            trickLevel += currentLevel;
            trickQty = Base.trix.Spin_Score[currentLevel];
            score.tricksQty += trickQty;
        }

        this.trickLevel = trickLevel;
        animator.PlayTrick(trickLevel);
        HUD.hud.TrickScore(trickQty);
    }

    /// <summary>
    /// Sets smallJump. That blocks further jumps and keeps CheckSurfaceOn from calling DoDown on
    /// the next landing. In network games the jump is also sent to the other peers as an RPC.
    /// </summary>
    void Jump()
    {
        animator.PlayJumpUPAnimation();
        info.smallJump = true;

        if (Base.loadInfo.net)
        {
            networkView.RPC("NPCJumpAnimation", RPCMode.Others);
        }
    }

    [RPC]
    void NPCJumpAnimation()
    {
    }


    /// <summary>
    /// Does nothing while on a pipe. Otherwise it eases the rotation, then chooses one velocity
    /// mode: crash decay, parachute glide or grounded cruise.
    /// </summary>
    void FixedUpdate()
    {
        if (info.railOn) { return; }
        BaseRotate();

        if (info.fallingOn)
        {
            // While crashing, speed shrinks 4% per step (10 → 9.6 → 9.216). Below 3 the horizontal
            // motion stops, but gravity keeps acting on y.
            if (info.velocity < 3)
                cRigidbody.velocity = new Vector3(0, cRigidbody.velocity.y, 0);
            else
                cRigidbody.velocity = cRigidbody.velocity.normalized * info.velocity * 0.96f;

            // Continue sets fallingStart after a respawn. Here it zeroes pitch and roll and keeps
            // the heading.
            if (info.fallingStart)
            {
                cRigidbody.MoveRotation(Quaternion.Euler(0f, info.rotateY, 0f));
            }
            return;
        }
        else if (info.parachuteOn)
        {
            // Horizontal flight at maxSpeed with a tiny downward part. Height is pinned to
            // paraPosY each step, and gravity is off while this lasts.
            cRigidbody.velocity = new Vector3(moveDirection.x, -0.01f, moveDirection.z) * maxSpeed;
            cRigidbody.position = new Vector3(cRigidbody.position.x, paraPosY, cRigidbody.position.z);
            return;
        }
        else if (info.flyingState == UpDown.Land || info.flyingState == UpDown.Micro)
        {
            // Velocity is replaced with forward × maxSpeed, so slopes do not speed the board up.
            // After a hard landing, corVelocity is false for 1 s and the landing velocity carries
            // on.
            if (corVelocity)
                cRigidbody.velocity = moveDirection * maxSpeed;
        }

        // If the back anchor has sunk below the surface at least 1.5 s after takeoff, the body is
        // lifted 90% of the sink depth and vertical speed is cancelled. For example, distB −0.2
        // lifts it by 0.18.
        if (distB < -0.01f && Time.timeSinceLevelLoad - info.flyTime > 1.5)
        {
            Vector3 upBoard = cRigidbody.position + Vector3.up * Mathf.Abs(distB);
            cRigidbody.MovePosition(Vector3.Lerp(cRigidbody.position, upBoard, 0.9f));
            cRigidbody.velocity = new Vector3(cRigidbody.velocity.x, 0, cRigidbody.velocity.z);
        }
    }

    /// <summary>
    /// Each Euler angle moves part of the way toward targetRotation per step: 30% for yaw, 10% for
    /// pitch and roll. LerpAngle takes the short way across 0/360.
    /// </summary>
    void BaseRotate()
    {
        rigidbody.MoveRotation(
            Quaternion.Euler(
                Mathf.LerpAngle(cRigidbody.rotation.eulerAngles.x, targetRotation.eulerAngles.x, 0.1f),
                Mathf.LerpAngle(cRigidbody.rotation.eulerAngles.y, targetRotation.eulerAngles.y, 0.3f),
                Mathf.LerpAngle(cRigidbody.rotation.eulerAngles.z, targetRotation.eulerAngles.z, 0.1f)
                )
            );
    }

    /// <summary>
    /// Casts both rays, notes Springboard and Rock tags on either hit, and starts a crash when both
    /// miss. It returns front hit minus back hit as the travel direction; a ray that misses leaves
    /// its point at the origin.
    /// </summary>
    Vector3 Direction()
    {
        Vector3 surf1 = Vector3.zero;
        Vector3 surf2 = Vector3.zero;
        Vector3 upRayF = trRayForward.position + Vector3.up * upRayPoint;
        Vector3 upRayB = trRayBack.position + Vector3.up * upRayPoint;

        bool spring = false;
        bool rock = false;

        bool frontHit = Physics.Raycast(upRayF, -Vector3.up, out hitF, RAY_LENGTH, LAYER_MASK);
        if (frontHit)
        {
            surf1 = hitF.point;
            string tag = hitF.transform.tag;
            if (tag == "Springboard")
            {
                spring = true;
            }else if (tag == "Rock")
            {
                rock = true;
            }
        }
        bool backHit = Physics.Raycast(upRayB, -Vector3.up, out hitB, RAY_LENGTH, LAYER_MASK);
        if (backHit)
        {
            surf2 = hitB.point;
            string tag = hitB.transform.tag;
            if (tag == "Springboard")
            {
                spring = true;
            }else if (tag == "Rock")
            {
                rock = true;
            }
        }

        info.canDoTrick = spring;
        info.terrainRocks = rock;

        // Neither ray found ground under the board, so it is treated as a crash, once per fall.
        if (!(frontHit || backHit) && !info.fallingOn)
        {
            sounder.PlaySexSound("death", 10);
            HeadDetectCollision();
        }


        // Heights are compared by absolute value: front 10.0 and back 11.2 differ by 1.2, so the
        // vector updates, while a 2.0 step keeps the previous one. A missed ray counts as height
        // 0, so one miss over high ground keeps the old direction.
        if (Mathf.Abs(Mathf.Abs(surf2.y) - Mathf.Abs(surf1.y)) < 1.5f)
        {
            terrainVector = (surf1 - surf2);
        }
        return terrainVector;
    }

    /// <summary>
    /// Airborne means both anchors are more than 0.25 above ground, so distF 0.3 with distB 0.2
    /// still counts as grounded. In the air the state is Up for 0.7 s after flyTime and Down after
    /// that. State changes trigger landing or takeoff handling.
    /// </summary>
    bool CheckSurfaceOn(bool previous)
    {
        bool newStatus = true;
        distF = hitF.distance - upRayPoint;
        distB = hitB.distance - upRayPoint;


        Vector3 lookP;
        lookP = new Ray(cTransform.position, cRigidbody.velocity).GetPoint(10f);
        lookP = new Vector3(lookP.x, cTransform.position.y, lookP.z);

        if (distF > 0.25f && distB > 0.25f)
        {
            newStatus = false;
        }

        if (!newStatus)
        {
            if (Time.timeSinceLevelLoad - info.flyTime < 0.7)
            {
                info.flyingState = UpDown.Up;
            }
            else
            {
                info.flyingState = UpDown.Down;
            }
        }
        else
        {
            info.flyingState = UpDown.Land;
        }

        if (newStatus != previous)
        {
            if (newStatus)
            {
                // Landing 
                if (!info.smallJump)
                {
                    // Airtime since takeoff, e.g. 1.2 s. DoDown plays the landing and, when it is
                    // over 0.5 s, pauses the grounded velocity override.
                    float deltaTime = Time.timeSinceLevelLoad - info.flyTime;
                    DoDown(deltaTime);
                }
            }
            else
            {
                // A short probe from pointIn toward pointDirect, within 2.5, that finds ground
                // marks the takeoff as Micro rather than a real jump.
                if (Physics.Raycast(pointIn.position, pointDirect.position - pointIn.position, 2.5f, LAYER_MASK))
                {
                    info.flyingState = UpDown.Micro;
                }
                else
                {
                    info.flyingState = UpDown.Up;
                }

                info.flyTime = Time.timeSinceLevelLoad;
                boardSnow.SetJumpTimer();
            }
        }
        return newStatus;
    }

    /// <summary>
    /// Landing handler, ignored while on a pipe. Airtime over 0.5 s plays the landing sound and
    /// keeps FixedUpdate's speed override off for 1 s, until SetRightCorVelocity runs.
    /// </summary>
    public void DoDown(float deltaTime)
    {
        if (info.railOn) { return; }
        animator.PlayDownAnimation(deltaTime);
        info.flyingState = UpDown.Land;

        if (Base.loadInfo.net)
        {
            networkView.RPC("NPCDownAnimation", RPCMode.Others, deltaTime);
        }

        if (deltaTime > 0.5f)
        {
            Invoke("SetRightCorVelocity", 1f);
            corVelocity = false;
            sounder.PlayDownSound(deltaTime);
        }
    }

    [RPC]
    void NPCDownAnimation(float deltaTime)
    {
        
    }

    void SetRightCorVelocity()
    {
        corVelocity = true;
    }

    /// <summary>
    /// Once 0.5 s has passed since Start, it swaps in normal steering; until then turns do nothing.
    /// </summary>
    void turns_begin()
    {
        if (Time.timeSinceLevelLoad - startTime > 0.5f)
        {
            turns = new Del(turns_normal);
        }
    }

    void turns_none()
    {

    }

    private float prewAccelX;

    /// <summary>
    /// Tilt steering mixes this frame's and last frame's tilt half and half. With 0.2 both times,
    /// turn is 0.4 and the angle 20°. Tilt of 0.02 or less leaves info.turn at its old value with
    /// no angle. prewAccelX stores the raw reading.
    /// </summary>
    void turns_normal()
    {
        float turnAngle = 0;
        if (HUD.hud.control == 0)   // Управление по Goofy
        {
            float smoothAccel = Mathf.Lerp(prewAccelX, Input.acceleration.x, 0.5f);
            prewAccelX = Input.acceleration.x;
            if (Mathf.Abs(smoothAccel) > 0.02)
            {
                info.turn = (smoothAccel * 2f) + 0;
                turnAngle = info.turn * 50;
            }
        }
        else // Управление по Регуляр
        {
            // The finger that began in the right zone steers. A change of sign replaces
            // mPosition.x at once, but within one sign it only grows: moves of 5, 12, 8 hold 12,
            // then −3 gives −3. The result of ±20 at most maps to a turn of ±2 and 40°.
            foreach (Touch touch in Input.touches)
            {
                if (rightTouchZone.Contains(touch.position) && touch.phase == TouchPhase.Began)
                { rightTouchID = touch.fingerId; }

                if (touch.phase == TouchPhase.Moved && rightTouchID == touch.fingerId)
                {
                    float deltaPos = Mathf.Clamp(touch.deltaPosition.x, -20, 20);
                    if (deltaPos > 0)
                    { if (deltaPos > mPosition.x) { mPosition.x = deltaPos; } }
                    else if (deltaPos < 0)
                    { if (deltaPos < mPosition.x) { mPosition.x = deltaPos; } }
                }
                else if (touch.phase == TouchPhase.Ended && rightTouchID == touch.fingerId)
                {
                    rightTouchID = 20;
                    mPosition.x = 0;
                    if (control2panels[1])
                    {
                        control2panels[1] = false;
                        NGUITools.SetActive(HUD.hud.rightSwipeTip.gameObject, false);
                    }
                }
            }
            info.turn = mPosition.x / 10;
            turnAngle = info.turn * 20;
        }

        // During an eddy the steering is forced to a full turn in eddyDirection until eddyDuration
        // has passed since BeginEddy.
        if (eddy)
        {
            if (eddyDirection)
            {
                info.turn = 1;
                turnAngle = info.turn * 20;
            }
            else
            {
                info.turn = -1;
                turnAngle = info.turn * 20;
            }

            if (Time.timeSinceLevelLoad - eddyTime > eddyDuration)
            {
                eddy = false;
            }
        }

		Vector3 turnVector = targetRotation.eulerAngles;
		// Yaw is measured from info.rotateY, and roll leans by the turn angle, reversed while
		// animator.idleStay. While turning, pitch also drops 0.4° from the current target.
		if (Mathf.Abs (info.turn) > 0.01f) 
        {
            float turnZ = animator.idleStay ? turnVector.z - turnAngle : turnVector.z + turnAngle;
            targetRotation = Quaternion.Euler(turnVector.x - 0.4f, info.rotateY + turnAngle, turnZ);
		} 
        else
        {
			float turnZ = animator.idleStay ? turnVector.z - turnAngle : turnVector.z + turnAngle;
			targetRotation = Quaternion.Euler(turnVector.x, info.rotateY + turnAngle, turnZ);
		}
		SetRaycastPoint();
	}

	/// <summary>
	/// Shifts pointDirect sideways by half the turn, e.g. turn 0.8 puts it at x 0.4, so the takeoff
	/// probe leans into the turn.
	/// </summary>
	void SetRaycastPoint ()
	{
		Vector3 localPos = pointDirect.localPosition;
		pointDirect.localPosition = new Vector3 (info.turn / 2, localPos.y, localPos.z);
	}

    /// <summary>
    /// Turns gravity off, pins the height to posY, attaches the kite prefab and schedules the
    /// auto-off after the time set for the current parachute. Any exception turns it off again.
    /// </summary>
    public void Parashyute_on(float posY)
    {
        try
        {
            info.parachuteOn = true;
            cRigidbody.useGravity = false;
            parachuteTime = Time.timeSinceLevelLoad;
            paraPosY = posY;
            animator.ParachuteOn();
            snowKite = Instantiate(Resources.Load("Prefabs/Snowkite"),
                snowKite_point.position, snowKite_point.rotation) as GameObject;
            snowKite.transform.parent = snowKite_point;
            sounder.PlayOneSound(sounder.audios[2], sounder.click);
            score.parachuteQty++;
            Invoke("Parashyute_off", Base.bonusesTimer.parachute[Base.profile.currentParachute]);
        }
        catch
        {
            Parashyute_off();
        }
    }

    /// <summary>
    /// Cancels the pending auto-off first, so one stop does not run twice. It shows the bonus, and
    /// setting flyTime 0.5 s back leaves only 0.2 s of Up before Down. On an exception it retries
    /// after 0.5 s.
    /// </summary>
    void Parashyute_off()
    {
        try
        {
            CancelInvoke("Parashyute_off");
            info.parachuteOn = false;
            cRigidbody.useGravity = true;
            animator.ParachuteOff();
			ushort bonus = (ushort)(factors.parachute * Base.profile.currentBoard.multiplicator);
			HUD.hud.ParachuteScore(bonus);
            info.flyTime = Time.timeSinceLevelLoad - 0.5f;
            Destroy(snowKite);
        }
        catch
        {
            Invoke("Parashyute_off", 0.5f);
        }
    }

    /// <summary>
    /// Ends any parachute, then waits through physics steps until both anchors are within 0.3 of
    /// the ground before the crash runs.
    /// </summary>
    public IEnumerator Flying_HeadDetectCollision()
    {
        Parashyute_off();
        while (distB > 0.3f || distF > 0.3f)
        {
            yield return new WaitForFixedUpdate();
        }
        HeadDetectCollision();
    }

    /// <summary>
    /// Setting fallingOn blocks input in Update and switches FixedUpdate to decay. It spends one
    /// attempt. Below zero, infinite and async modes offer a continue and other modes end the run;
    /// otherwise Continue runs after 2 s. Resetting the right finger stops a finger held through
    /// the crash from steering afterwards.
    /// </summary>
    public void HeadDetectCollision()
    {
		sounder.PlaySexSound("death", 10);
        animator.FallingON(info.velocity);
        info.fallingOn = true;
        camController.dead = true;
        boardSnow.EmptyDataPosition();

        Base.loadInfo.attempts--;
        HUD.hud.UpdateAttempts();
        if (Base.loadInfo.attempts < 0 )
        {
            if (Base.loadInfo.gameType == Base.GameType.SingleInfinite || Base.loadInfo.gameType == Base.GameType.MultAsync )
            {
                HUD.hud.ShowContinueDialogue();
            }
            else
            {
				EndOfRace(2f, false);
                HUD.hud.ResultSingleScreen();
            }
        }
        else
        {
            StartCoroutine(Continue(2f));
        }
        if(HUD.hud.control > 0)
        {
           rightTouchID = 20;
            mPosition.x = 0;
        }
    }

    /// <summary>
    /// After the wait, the board is placed back on course. Tutorial games use respawnPoint when it
    /// is set; otherwise the PartController on the root of the last back hit supplies the point.
    /// Setting fallingStart makes FixedUpdate level the body.
    /// </summary>
    public IEnumerator Continue(float timeWait)
    {
        yield return new WaitForSeconds(timeWait);

        if (info.fallingOn) { yield return 0; }

        if (Base.loadInfo.gameType == Base.GameType.Tutorial && respawnPoint != Vector3.zero)
        {
            cTransform.position = respawnPoint;
        }
        else
        {
            // Respawn takes the part under the last back raycast hit on ground.
            PartController part = hitCurrent.transform.root.GetComponent<PartController>();
            cTransform.position = part.GetRespawnPoint(cTransform.position);

            if (Base.loadInfo.gameType == Base.GameType.SingleInfinite)
            {
                part.RestoreNumBlock();
            }
        }

        mainCollision.Breakeable(3f);
        info.fallingStart = true;
        animator.FallingOff();
        mainCollision.falling = false;
        camController.dead = false;
    }

	/// <summary>
	/// Saves the path after the wait when recording is on. Only a finished race also stops the
	/// board.
	/// </summary>
	public void EndOfRace (float timeWait, bool finish) 
    {
        if (Base.loadInfo.saveTrack)
        {
			StartCoroutine (EndSavePath(timeWait));
        }
		if (finish)
		{ StopMove (); }
	}

	/// <summary>
	/// Reuses the crash flag fallingOn to block input and let FixedUpdate bleed off speed.
	/// </summary>
	public void StopMove () 
    {
		mainCollision.unbrekable = true;
		StartCoroutine (animator.PlayWinAnimation());
		boardSnow.Over ();
		info.fallingOn = true;
	}

    /// <summary>
    /// A true dir forces info.turn to +1 and false to −1 for the given duration.
    /// </summary>
    public void BeginEddy(bool dir, float duration)
    {
        eddy = true;
        eddyTime = Time.timeSinceLevelLoad;
        eddyDirection = dir;
        eddyDuration = duration;
    }

    /// <summary>
    /// With railOn, Update follows pipePoint and FixedUpdate returns early, and turns_none stops
    /// steering. The HUD bonus shows after 1 s through PipeUI.
    /// </summary>
    public void BeginPipe(Transform pipePoint)
    {
        info.railOn = true;
        cRigidbody.useGravity = false;
        turns = new Del(turns_none);
        railLocator = pipePoint;
        animator.PipeOn();
        score.pipesQty++;
        Invoke("PipeUI", 1f);
    }

    void PipeUI()
    {
        ushort bonus = (ushort)(factors.pipe * Base.profile.currentBoard.multiplicator);
        HUD.hud.PipeScore(bonus);
    }


    /// <summary>
    /// Restores gravity and steering. Setting flyTime 0.7 s back makes CheckSurfaceOn report Down
    /// at once if the board is in the air.
    /// </summary>
    public void EndPipe()
    {
        info.railOn = false;
        animator.PipeOff();
        cRigidbody.useGravity = true;
        turns = new Del(turns_normal);

        info.flyTime = Time.timeSinceLevelLoad - 0.7f;
    }

	/// <summary>
	/// The bonus is the flag weight times the board multiplicator: 1000 × 2 = 2000 for a
	/// multiplicator of 2.
	/// </summary>
	public void FlagBonusOn()
	{
		score.flagsRightQty++;
		ushort bonus = (ushort)(factors.flags * Base.profile.currentBoard.multiplicator);
		HUD.hud.FlagScore(bonus);
        PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_FLAGS", true);
	}

	public void GateBonusOn()
	{
		score.gatesRightQty++;
		ushort bonus = (ushort)(factors.gates * Base.profile.currentBoard.multiplicator);
		HUD.hud.GateScore(bonus);
        PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_GATES", true);
    }

    /// <summary>
    /// Runs once a second while scoring is true. With distance 150.7, tricks 300, one pipe, one
    /// gate and multiplicator 2, the total is 1507 + 300 + 2500 + 1300 = 5607. The text shows group
    /// separators for the current culture.
    /// </summary>
    IEnumerator ScoreCalculator()
    {

        while (scoring)
        {
            ushort multiplicator = Base.profile.currentBoard.multiplicator;
            score.result = (ulong)(score.moveDistanse * factors.distance) + score.tricksQty +
                (uint)(score.pipesQty * factors.pipe * multiplicator) +
                (uint)(score.parachuteQty * factors.parachute * multiplicator) +
                score.gatesRightQty * factors.gates * multiplicator +
                score.flagsRightQty * factors.flags * multiplicator;

            scoreHUD.text = (score.result).ToString("N0");
            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Fixed per-event weights, all within ushort range.
    /// </summary>
    void SetFactorsSins()
    {
        factors.distance = 10;
        factors.pipe = 1250;
        factors.parachute = 350;
        factors.gates = 650;
        factors.flags = 1000;
    }

    /// <summary>
    /// Like HeadDetectCollision, but it plays the win animation instead of the fall, offers no
    /// continue dialogue and waits 3 s before Continue.
    /// </summary>
    public void HeadDetectCollision_Tutotial()
    {
        StartCoroutine(animator.PlayWinAnimation());
        info.fallingOn = true;
        camController.dead = true;
        boardSnow.EmptyDataPosition();

        Base.loadInfo.attempts--;
        HUD.hud.UpdateAttempts();
        if (Base.loadInfo.attempts < 0)
        {
            EndOfRace(2f, false);
            HUD.hud.ResultSingleScreen();
        }
        else
        {
            StartCoroutine(Continue(3f));
        }
        if (HUD.hud.control > 0)
        {
            rightTouchID = 20;
            mPosition.x = 0;
        }
    }

    /// <summary>
    /// Index 0 is the left (jump) hint and index 1 the right (steer) hint. Both stay false unless
    /// Awake sets them.
    /// </summary>
    private bool[] control2panels = new bool[2];
    /// <summary>
    /// 20 means no finger is tracked in that zone.
    /// </summary>
    private int rightTouchID = 20;
    private int leftTouchID = 20;

    [System.NonSerialized]
    public bool controlIsActive = true;

    /// <summary>
    /// Samples while tracking is true. It stores world position and the raw quaternion components
    /// rather than Euler angles, along with the state flags and the pending trick code.
    /// </summary>
    IEnumerator DepositTimer()
    {
        while (tracking)
        {
            // The recorder only writes while sec02 is below 3998, keeping the last two slots for
            // the gap and the end marker; sec02 starts at 4000, so nothing is recorded until
            // StartSavePath resets it to 0. Samples are taken every 0.2 s, about 800 s of run.
            if (sec02 < 3998)
            {
                float[] pos = new float[] {base.transform.position.x,
                    base.transform.position.y, base.transform.position.z};
                float[] rot = new float[] {base.transform.rotation.x, 
                    base.transform.rotation.y, base.transform.rotation.z,
                    base.transform.rotation.w};
                traffic[sec02] = new NPCtracker.MoveData(pos, rot, 
                    info.smallJump, info.fallingOn, info.railOn,
                    info.parachuteOn, trickLevel);
                trickLevel = 0;
                sec02++;
            }
            yield return new WaitForSeconds(0.2f);
        }
    }

    /// <summary>
    /// Starts recording from slot 0. Calling it again restarts and overwrites earlier samples.
    /// </summary>
    public void StartSavePath()
    {
        sec02 = 0;
    }



    /// <summary>
    /// After the wait, stops sampling and writes the end marker. It then builds a header from the
    /// profile name, a timestamp, the score counters and the whole array, and saves it under
    /// persistentDataPath/Tracks. The file name is the location with "place" removed, then variant
    /// parts, start point, a dash and a month-day-time stamp.
    /// </summary>
    public IEnumerator EndSavePath(float timeWait)
    {
        yield return new WaitForSeconds(timeWait);
        tracking = false;
        // The end marker goes one slot past the last increment, leaving one unwritten slot between
        // the last sample and the marker, where the reader stops; without any recording it takes
        // the last slot.
        sec02 = Mathf.Min(sec02, 3998) + 1;
        float[] pos = new float[] { -1f, -1f, -1f };
        float[] rot = new float[] { -1f, -1f, -1f, -1f };
        traffic[sec02] = new NPCtracker.MoveData(pos, rot, false, false, false, 
            false, 0);

        NPCtracker.Header savedData = new NPCtracker.Header(Base.profile.name,
            System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 
            score.moveDistanse, score.moveTime, score.coinsQty,
            score.pipesQty, score.parachuteQty,
            score.tricksQty, score.flagsRightQty, score.gatesRightQty, 
            traffic);

        string fileName = Base.loadInfo.location.Replace("place", string.Empty) +
            Base.loadInfo.variantParts + Base.loadInfo.startPoint + "-" +
            System.DateTime.Now.ToString("MMdd-HHmmss") + ".txt";
        string path = Application.persistentDataPath + "/Tracks";
        if (!System.IO.Directory.Exists(path))
        {
            System.IO.Directory.CreateDirectory(path);
        }
        path = System.IO.Path.Combine(path, fileName);

        Saver.BinarySave(savedData, path);

        Debug.Log("Path saved: " + fileName + "  Steps: " + sec02);
    }



    /// <summary>
    /// Only the writing side is handled here. Position, velocity and rotation are sent in that
    /// order, so the reader must read them in the same order.
    /// </summary>
    void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo netInfo)
    {
        if (stream.isWriting)
        {
            Vector3 position = cTransform.position;
            Vector3 velocity = cRigidbody.velocity;
            Quaternion rotation = cTransform.rotation;

            stream.Serialize(ref position);
            stream.Serialize(ref velocity);
            stream.Serialize(ref rotation);

        }
    }
}
