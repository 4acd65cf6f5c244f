/*
 * Drives a rider's legacy Animation component as a stack of layers. A looping base clip sits under
 * additive clips on layers 1 to 5, which are driven by weights or by normalizedTime taken from the
 * transform's tilt and from MoveController.info; trick, landing and jump clips sit on higher
 * layers. Start_fromMC caches and configures every state and must run first. The public
 * playAnimations delegate holds the routine for the current mode. The On methods for tricks,
 * falling, parachute and pipe swap that delegate and toggle the cloth and vibration layers, and
 * the Off methods restore playAnimations_Normal.
 */
using UnityEngine;
using System.Collections;

public class Animator_OWN : MonoBehaviour 
{

    private Transform cTransform;
    private Animation cAnimation;

    private MoveController moveController;

    public delegate void Del();
    /// <summary>
    /// Current animation routine for the active mode. Start_fromMC sets it to playAnimations_Normal
    /// and the mode methods below replace it, so invoking it runs whichever mode was entered last.
    /// </summary>
    public Del playAnimations;

    /// <summary>
    /// When false, AddLeanAnimations disables the four correction clips and AddSpeedIdle eases the
    /// speed pose back to its start instead of following velocity.
    /// </summary>
    [System.NonSerialized]
    public bool idleStay = true;

    // АНИМАЦИИ СТОЯНИЯ
    private AnimationState idleR;
    private AnimationState idle_of_speed;
    private AnimationState random_ravnovesie;
    private AnimationState cloth_anim_add;
    private AnimationState fall;
    private AnimationState add_hi_speed_vibrate;
    private AnimationState falling_short;

    private AnimationState leanB;
    private AnimationState leanF;

    private AnimationState driveL;
    private AnimationState driveR;

    private AnimationState leanCCW;
    private AnimationState leanCW;

    private AnimationState down;
    private AnimationState down_hard;

    private AnimationState rail_move_idle;

    // ПАРАШЮТ
    private AnimationState parashute_idle;


    // ТРИКИ
    private AnimationState new_jump_backflip;
    private AnimationState new_jump_backflip_grab;
    private AnimationState new_jump_fakie_flair_180;
    private AnimationState new_jump_flip;
    private AnimationState new_jump_flip_grab;
    private AnimationState new_jump_misty_flip_180;
    private AnimationState new_jump_misty_flip_360;
    private AnimationState new_jump_moebius_360;
    private AnimationState new_jump_spin;
    private AnimationState new_jump_spin_grab;
    private AnimationState new_jump_switch;
    private AnimationState new_jump_switch_grab;

    /// <summary>
    /// Stance blend: goofy and regular sum to 1 while the Set*Stand coroutines run, and they end at
    /// 1/0 or 0/1. goofy multiplies the lean, drive and CCW/CW values, so at regular stance those
    /// corrections scale to zero.
    /// </summary>
    private float goofy = 1;
    private float regular;
    /// <summary>
    /// Fraction of the remaining gap closed on each call in the lean and speed smoothing, so a pose
    /// moves 10% of the way to its target per call.
    /// </summary>
    private float indexLean = 0.1f;

    /// <summary>
    /// Jump-up clip on layer 7; the stance coroutines swap it between the R and L clips.
    /// </summary>
    [System.NonSerialized]
    public  AnimationState UP_final;

    /// <summary>
    /// Holds leanF, leanB, driveL and driveR in that order, so setup, enable and disable can loop
    /// over them.
    /// </summary>
    private AnimationState[] corrections = new AnimationState[4];

    private ownIkLimb IKleft;
    private ownIkLimb IKright;


    /// <summary>
    /// Caches components and looks up every clip by name. A missing clip or a missing
    /// ikLeft/ikRight child throws here, and every other member relies on the fields set here.
    /// Additive states that start enabled at weight 0 add nothing until later code raises their
    /// weight.
    /// </summary>
    public void Start_fromMC()
    {
        this.cTransform = this.transform;
        this.cAnimation = this.animation;
        this.playAnimations = playAnimations_Normal;    // делегат меняющий анимации

        this.moveController = GetComponent<MoveController>();
        IKleft = transform.Find("ikLeft").GetComponent<ownIkLimb>();
        IKright = transform.Find("ikRight").GetComponent<ownIkLimb>();


        idleR = cAnimation["idle_R"];
        idleR.wrapMode = WrapMode.Loop;

        rail_move_idle = cAnimation["rail_move_idle_R"];
        rail_move_idle.wrapMode = WrapMode.Loop;

        parashute_idle = cAnimation["parashute_idle_R"];
        parashute_idle.wrapMode = WrapMode.Loop;

        falling_short = cAnimation["falling_short"];
        falling_short.wrapMode = WrapMode.Once;
        falling_short.layer = 7;
        falling_short.speed = 1.3f;

        random_ravnovesie = cAnimation["add_random_ravnovesie"];
        random_ravnovesie.layer = 2;
        random_ravnovesie.blendMode = AnimationBlendMode.Additive;
        random_ravnovesie.wrapMode = WrapMode.Loop;
        random_ravnovesie.weight = 0;
        random_ravnovesie.enabled = true;


        cloth_anim_add = cAnimation["cloth_anim_add"];
        cloth_anim_add.layer = 2;
        cloth_anim_add.blendMode = AnimationBlendMode.Additive;
        cloth_anim_add.wrapMode = WrapMode.Loop;
        cloth_anim_add.weight = 0;
        cloth_anim_add.enabled = true;

        add_hi_speed_vibrate = cAnimation["add_hi_speed_vibrate"];
        add_hi_speed_vibrate.layer = 2;
        add_hi_speed_vibrate.blendMode = AnimationBlendMode.Additive;
        add_hi_speed_vibrate.wrapMode = WrapMode.Loop;
        add_hi_speed_vibrate.weight = 0;
        add_hi_speed_vibrate.enabled = true;


        // ClampForever holds the pose at whatever normalizedTime AddFallAnimation sets, and
        // starting at 0 gives the clip's first frame.
        fall = cAnimation["add_fall_R"];
        fall.layer = 4;				// выше чем корректировка наклонов
        fall.blendMode = AnimationBlendMode.Additive;
        fall.wrapMode = WrapMode.ClampForever;
        fall.weight = 1;
        fall.normalizedTime = 0;
        fall.enabled = true;

        idle_of_speed = cAnimation["add_idle_of_speed"];
        idle_of_speed.layer = 1;
        idle_of_speed.blendMode = AnimationBlendMode.Additive;
        idle_of_speed.wrapMode = WrapMode.ClampForever;
        idle_of_speed.weight = 1;
        idle_of_speed.enabled = true;

        leanF = cAnimation["add_cor_lean_F"];
        corrections[0] = leanF;

        leanB = cAnimation["add_cor_lean_B"];
        corrections[1] = leanB;

        driveL = cAnimation["add_cor_drive_L"];
        corrections[2] = driveL;

        driveR = cAnimation["add_cor_drive_R"];
        corrections[3] = driveR;

        leanCCW = cAnimation["add_cor_lean_CCW"];
        leanCCW.layer = 3;
        leanCCW.blendMode = AnimationBlendMode.Additive;
        leanCCW.wrapMode = WrapMode.ClampForever;
        leanCCW.weight = 0;
        leanCCW.enabled = true;

        leanCW = cAnimation["add_cor_lean_CW"];
        leanCW.layer = 3;
        leanCW.blendMode = AnimationBlendMode.Additive;
        leanCW.wrapMode = WrapMode.ClampForever;
        leanCW.weight = 0;
        leanCW.enabled = true;

        // Shared setup for the four corrections: layer 2 at full weight, with their pose picked by
        // the normalizedTime that AddLeanAnimations sets.
        foreach (AnimationState anim in corrections)
        {
            anim.layer = 2;
            anim.blendMode = AnimationBlendMode.Additive;
            anim.wrapMode = WrapMode.ClampForever;
            anim.weight = 1;
            anim.enabled = true;
        }

        // down and down_hard start disabled at weight 0. PlayDownAnimation picks one, sets its
        // weight and enables it, and WrapMode.Once lets it finish by itself.
        down = cAnimation["add_down_R"];
        down.layer = 5;
        down.blendMode = AnimationBlendMode.Additive;
        down.wrapMode = WrapMode.Once;
        down.weight = 0;
        down.enabled = false;

        UP_final = cAnimation["jump_UP_idle_final_R"]; // R L :)
        UP_final.layer = 7;

        down_hard = cAnimation["add_down_hard"];
        down_hard.layer = 5;
        down_hard.blendMode = AnimationBlendMode.Additive;
        down_hard.wrapMode = WrapMode.Once;
        down_hard.weight = 0;
        down_hard.enabled = false;
        
        // TRICKS
        float trickSpeed = 0.8f;  // СКОРОСТЬ АНИМАЦИИ ТРИКОВ
        
        new_jump_backflip = cAnimation["new_jump_backflip"];
        new_jump_backflip.layer = 6;
        new_jump_backflip.blendMode = AnimationBlendMode.Blend;
        new_jump_backflip.wrapMode = WrapMode.Once;
        new_jump_backflip.weight = 0;
		new_jump_backflip.speed = trickSpeed;
        new_jump_backflip.enabled = false;

        new_jump_backflip_grab = cAnimation["new_jump_backflip_grab"];
        new_jump_backflip_grab.layer = 6;
        new_jump_backflip_grab.blendMode = AnimationBlendMode.Blend;
        new_jump_backflip_grab.wrapMode = WrapMode.Once;
        new_jump_backflip_grab.weight = 0;
		new_jump_backflip_grab.speed = trickSpeed;
        new_jump_backflip_grab.enabled = false;

        new_jump_fakie_flair_180 = cAnimation["new_jump_fakie_flair_180"];
        new_jump_fakie_flair_180.layer = 6;
        new_jump_fakie_flair_180.blendMode = AnimationBlendMode.Blend;
        new_jump_fakie_flair_180.wrapMode = WrapMode.Once;
        new_jump_fakie_flair_180.weight = 0;
		new_jump_fakie_flair_180.speed = trickSpeed;
        new_jump_fakie_flair_180.enabled = false;

        new_jump_flip = cAnimation["new_jump_flip"];
        new_jump_flip.layer = 6;
        new_jump_flip.blendMode = AnimationBlendMode.Blend;
        new_jump_flip.wrapMode = WrapMode.Once;
        new_jump_flip.weight = 0;
		new_jump_flip.speed = trickSpeed;
        new_jump_flip.enabled = false;

        new_jump_flip_grab = cAnimation["new_jump_flip_grab"];
        new_jump_flip_grab.layer = 6;
        new_jump_flip_grab.blendMode = AnimationBlendMode.Blend;
        new_jump_flip_grab.wrapMode = WrapMode.Once;
        new_jump_flip_grab.weight = 0;
		new_jump_flip_grab.speed = trickSpeed;
        new_jump_flip_grab.enabled = false;

        new_jump_misty_flip_180 = cAnimation["new_jump_misty_flip_180"];
        new_jump_misty_flip_180.layer = 6;
        new_jump_misty_flip_180.blendMode = AnimationBlendMode.Blend;
        new_jump_misty_flip_180.wrapMode = WrapMode.Once;
        new_jump_misty_flip_180.weight = 0;
		new_jump_misty_flip_180.speed = trickSpeed;
        new_jump_misty_flip_180.enabled = false;

        new_jump_misty_flip_360 = cAnimation["new_jump_misty_flip_360"];
        new_jump_misty_flip_360.layer = 6;
        new_jump_misty_flip_360.blendMode = AnimationBlendMode.Blend;
        new_jump_misty_flip_360.wrapMode = WrapMode.Once;
        new_jump_misty_flip_360.weight = 0;
		new_jump_misty_flip_360.speed = trickSpeed;
        new_jump_misty_flip_360.enabled = false;

        new_jump_moebius_360 = cAnimation["new_jump_moebius_360"];
        new_jump_moebius_360.layer = 6;
        new_jump_moebius_360.blendMode = AnimationBlendMode.Blend;
        new_jump_moebius_360.wrapMode = WrapMode.Once;
        new_jump_moebius_360.weight = 0;
		new_jump_moebius_360.speed = trickSpeed;
        new_jump_moebius_360.enabled = false;

        new_jump_spin = cAnimation["new_jump_spin"];
        new_jump_spin.layer = 6;
        new_jump_spin.blendMode = AnimationBlendMode.Blend;
        new_jump_spin.wrapMode = WrapMode.Once;
        new_jump_spin.weight = 0;
		new_jump_spin.speed = trickSpeed;
        new_jump_spin.enabled = false;

        new_jump_spin_grab = cAnimation["new_jump_spin_grab"];
        new_jump_spin_grab.layer = 6;
        new_jump_spin_grab.blendMode = AnimationBlendMode.Blend;
        new_jump_spin_grab.wrapMode = WrapMode.Once;
        new_jump_spin_grab.weight = 0;
		new_jump_spin_grab.speed = trickSpeed;
        new_jump_spin_grab.enabled = false;

        new_jump_switch = cAnimation["new_jump_switch"];
        new_jump_switch.layer = 6;
        new_jump_switch.blendMode = AnimationBlendMode.Blend;
        new_jump_switch.wrapMode = WrapMode.Once;
        new_jump_switch.weight = 0;
		new_jump_switch.speed = trickSpeed;
        new_jump_switch.enabled = false;

        new_jump_switch_grab = cAnimation["new_jump_switch_grab"];
        new_jump_switch_grab.layer = 6;
        new_jump_switch_grab.blendMode = AnimationBlendMode.Blend;
        new_jump_switch_grab.wrapMode = WrapMode.Once;
        new_jump_switch_grab.weight = 0;
		new_jump_switch_grab.speed = trickSpeed;
        new_jump_switch_grab.enabled = false;
    }


    /// <summary>
    /// Normal mode: the stay pose plus the cloth and vibration layers. Cloth weight rises linearly
    /// with velocity from 30 to 50 and is clamped to 0..1, so 40 gives 0.5. Vibration stays at 0.7
    /// on a surface and loses 30% per call in the air: 0.7, 0.49, 0.343.
    /// </summary>
    public void playAnimations_Normal()
    {

        PlayStayAnimations();
        cloth_anim_add.weight = Mathf.InverseLerp(30f, 50f, moveController.info.velocity);

        if (moveController.info.onSurface)
        {
            add_hi_speed_vibrate.weight = 0.7f;
        }
        else
        {
            add_hi_speed_vibrate.weight = Mathf.Lerp(add_hi_speed_vibrate.weight, 0f, 0.3f);
        }
        
    }

    /// <summary>
    /// Trick mode: strips the additive stay layers and turns cloth and vibration off on every call,
    /// leaving the trick clip on layer 6 to pose the body.
    /// </summary>
    public void stopAllAnimations_tricks()
    {
        PlayZeroStayAnimations();
        cloth_anim_add.enabled = false;
        add_hi_speed_vibrate.enabled = false;
    }

    /// <summary>
    /// Pipe mode: cross-fades to the looping rail idle and strips the additive stay layers.
    /// </summary>
    public void stopAllAnimations_pipe()
    {
        cAnimation.CrossFade(rail_move_idle.name, 0.2f);
        PlayZeroStayAnimations();
    }

    /// <summary>
    /// Falling mode only strips the stay layers, so the additive corrections stop mixing into the
    /// falling_short clip that FallingON started.
    /// </summary>
    public void stopAllAnimations_falling()
    {
        PlayZeroStayAnimations();
    }

    /// <summary>
    /// Parachute mode keeps the cloth layer following velocity as in normal mode; ParachuteOn has
    /// already disabled vibration.
    /// </summary>
    public void playAnimations_Parashyute()
    {
        cAnimation.CrossFade(parashute_idle.name, 0.2f);
        PlayZeroStayAnimations();
        cloth_anim_add.weight = Mathf.InverseLerp(30f, 50f, moveController.info.velocity);
    }

    /// <summary>
    /// Mode used by PlayWinAnimation: the normal stay pose without cloth and vibration.
    /// </summary>
    public void stopAllAnimations_stop()
    {
        PlayStayAnimations();
        cloth_anim_add.enabled = false;
        add_hi_speed_vibrate.enabled = false;
    }

    // вызывается при выбрасывании из пайпа, выпрямляет руки и ноги
    void IKreturn()
    {
        // Each call moves both IK transitions 10% of the way to 1. Starting from 0, the left limb
        // passes 0.97 after 34 calls (1 − 0.9^34 ≈ 0.972), and only then is the repeat started by
        // TricOff or FallingOff cancelled.
        IKleft.transition = Mathf.Lerp(IKleft.transition, 1f, 0.1f);
        IKright.transition = Mathf.Lerp(IKright.transition, 1f, 0.1f);

        if (IKleft.transition > 0.97f)
        {
            CancelInvoke("IKreturn");
        }
    }


    /// <summary>
    /// Builds the standing pose. It cross-fades the looping base idle, then layers on top the pitch
    /// and roll corrections from the transform's Euler x and z (range 0..360), the turn lean, the
    /// airborne fall pose and the speed pose.
    /// </summary>
    void PlayStayAnimations()
    {
        float tempZ = 0;


        cAnimation.CrossFade(idleR.name, 0.2f);

        tempZ = cTransform.eulerAngles.z;

        float tempX = cTransform.eulerAngles.x;
        AddLeanAnimations(tempX, tempZ);

        AddCCW_CWAnimations();

        AddFallAnimation();

        AddSpeedIdle();
    }

    /// <summary>
    /// Disables the additive layers that PlayStayAnimations enables; cloth, vibration and the
    /// landing clips are left to the callers.
    /// </summary>
    void PlayZeroStayAnimations()
    {
        idle_of_speed.enabled = false;
        random_ravnovesie.enabled = false;


        foreach (AnimationState anim in corrections)
        {
            anim.enabled = false;
        }

        leanCCW.enabled = false;
        leanCW.enabled = false;

        fall.enabled = false;

    }

    void AddSpeedIdle()
    {
        idle_of_speed.enabled = true;
        if (idleStay)
        {
            // The target pose follows velocity between 30 and 80, so 55 gives normalizedTime 0.5,
            // and it is approached 10% per call.
            idle_of_speed.normalizedTime = Mathf.Lerp(idle_of_speed.normalizedTime, Mathf.InverseLerp(30, 80, moveController.info.velocity), indexLean);
        }
        else
        {
            // при повороте
            idle_of_speed.normalizedTime = Mathf.Lerp(idle_of_speed.normalizedTime, 0, 0.3f);
        }

        random_ravnovesie.enabled = true;
        // Balance sway fades in only when the rider is neither rising nor falling and is slower
        // than 15; otherwise it fades out. Both move 10% per call.
        if (moveController.info.flyingState != MoveController.UpDown.Up && moveController.info.flyingState != MoveController.UpDown.Down && moveController.info.velocity < 15f)
        {
            random_ravnovesie.weight = Mathf.Lerp(random_ravnovesie.weight, 1f, 0.1f);

        }
        else
        {
            random_ravnovesie.weight = Mathf.Lerp(random_ravnovesie.weight, 0f, 0.1f);
        }
    }


    /// <summary>
    /// Poses the pitch and roll corrections. Get180Angel maps a pitch of 350° to −10°. leanB clamps
    /// that to 0..60 and gets 0, while leanF clamps it to −60..0 and gets InverseLerp(0, −60, −10)
    /// ≈ 0.17. Each value is eased 10% per call and scaled by goofy.
    /// </summary>
    void AddLeanAnimations(float angelX, float angelZ)
    {
        foreach (AnimationState anim in corrections)
        {
            if (idleStay)
            {
                anim.enabled = true;
                anim.normalizedTime = 0;
            }
            else
            {
                anim.enabled = false;
            }
        }


        // Наклоны - changed on 180
        float zeroAngel = 0f;    // level ground is the reference for the rider's own pitch
        // With zeroAngel at 0 these are plain +60 and −60, the pitch that gives a full lean pose.
        float forwardAngel = Get180Angel(zeroAngel + 60f);
        float backAngel = Get180Angel(zeroAngel - 60f);
        leanB.normalizedTime = Mathf.Lerp(leanB.normalizedTime, Mathf.InverseLerp(zeroAngel, forwardAngel, Mathf.Clamp(Get180Angel(angelX), zeroAngel, forwardAngel)), indexLean) * goofy;
        leanF.normalizedTime = Mathf.Lerp(leanF.normalizedTime, Mathf.InverseLerp(zeroAngel, backAngel, Mathf.Clamp(Get180Angel(angelX), backAngel, zeroAngel)), indexLean) * goofy;

        // Наклон влево и вправо
        if (angelZ < 180)
        {
            // Roll under 180 drives driveL, which reaches full at 90°, so 45° gives 0.5. Otherwise
            // driveR rises from 359.9° toward 270°, so 315° gives about 0.5. Only the side in use
            // is written on a given call.
            driveL.normalizedTime = Mathf.InverseLerp(0, 90, angelZ) * goofy;
        }
        else
        {
            driveR.normalizedTime = Mathf.InverseLerp(359.9f, 270, angelZ) * goofy;
        }
    }

    /// <summary>
    /// Folds an angle above 180 down by 360. Values at or below 180, including negatives, pass
    /// through unchanged, so 200 gives −160 and −60 stays −60.
    /// </summary>
    float Get180Angel(float angel)
    {
        if (angel > 180)
        {
            angel -= 360;
        }
        return angel;
    }

    // НАКЛОНЫ CW и CCW
    void AddCCW_CWAnimations()
    {
        // The sign of the turn input picks which lean weight rises. A positive turn pulls leanCCW
        // toward turn, and a negative turn pulls leanCW toward |turn|. The other side, or both
        // sides at zero turn, decays toward 0. Each weight moves 10% per call and is scaled by
        // goofy.
        float lerpR = 0.1f;
        leanCCW.enabled = true;
        leanCW.enabled = true;
        if (moveController.info.turn > 0)
        {
            leanCCW.weight = Mathf.Lerp(leanCCW.weight, moveController.info.turn, lerpR) * goofy;
            leanCW.weight = Mathf.Lerp(leanCW.weight, 0, lerpR) * goofy;
        }
        else if (moveController.info.turn < 0)
        {
            leanCW.weight = Mathf.Lerp(leanCW.weight, Mathf.Abs(moveController.info.turn), lerpR) * goofy;
            leanCCW.weight = Mathf.Lerp(leanCCW.weight, 0, lerpR) * goofy;
        }
        else
        {
            leanCCW.weight = Mathf.Lerp(leanCCW.weight, 0, lerpR) * goofy;
            leanCW.weight = Mathf.Lerp(leanCW.weight, 0, lerpR) * goofy;
        }
    }

    void AddFallAnimation()
    {
        fall.enabled = true;
        // Seconds since info.flyTime, measured on the level-load clock.
        float time = Time.timeSinceLevelLoad - moveController.info.flyTime;

        if (moveController.info.onSurface)
        {
            fall.normalizedTime = Mathf.Lerp(fall.normalizedTime, 0, 0.05f);
        }
        else if (Mathf.Abs(moveController.info.turn) > 0.05f)
        {
            fall.normalizedTime = Mathf.Lerp(fall.normalizedTime, 0, 0.05f);
        }
        else
        {
            // When airborne and not turning, the pose follows air time up to a cap of 0.55, so 0.3
            // s gives a target of 0.3, eased 5% per call. On a surface or while turning, it eases
            // back toward 0.
            fall.normalizedTime = Mathf.Lerp(fall.normalizedTime, Mathf.Clamp(Mathf.InverseLerp(0, 1, time), 0, 0.55f), 0.05f);
        }
    }


    // TRICKS START
    void TricON(float offTime)
    {
        // Enters trick mode. The delegate stops the stay layers, trickOn is set, both IK blends
        // drop to 0, and TricOff is scheduled after offTime seconds.
        playAnimations = stopAllAnimations_tricks;
        moveController.info.trickOn = true;
        IKleft.transition = 0f;
        IKright.transition = 0f;
        Invoke("TricOff", offTime);

    }

    /// <summary>
    /// Leaves trick mode. Any running IKreturn repeat is cancelled before a new one starts, so two
    /// never stack. Normal mode, cloth and vibration then return and trickOn clears.
    /// </summary>
    void TricOff()
    {
        CancelInvoke("IKreturn");
        InvokeRepeating("IKreturn", 0.1f, 0.01f);
        playAnimations = playAnimations_Normal;
        cloth_anim_add.enabled = true;
        add_hi_speed_vibrate.enabled = true;
        moveController.info.trickOn = false;
    }

    /// <summary>
    /// Maps trick codes 1 to 11 to their clips; any other code, including 0 or a negative value,
    /// selects moebius 360. Each case makes its achievement unlock call before the playing check,
    /// so a repeated request still makes the call. The clip length becomes the delay until TricOff.
    /// </summary>
    public void PlayTrick(sbyte trick)
    {
        string trickName = string.Empty;
        float time = 0;
        switch (trick)
        {
            case 1:
                trickName = new_jump_spin.name;
                time = new_jump_spin.length;
                PlayGameServices.unlockAchievement("YOUR_ACHIEVEMENT_ID_SPIN", true);  // SPIN
                break;
            case 2:
                trickName = new_jump_spin_grab.name;
                time = new_jump_spin_grab.length;
                PlayGameServices.unlockAchievement("YOUR_ACHIEVEMENT_ID_SPIN_GRAB", true);  // SPIN GRAB
                break;
            case 3:
                trickName = new_jump_switch.name;
                time = new_jump_switch.length;
                PlayGameServices.unlockAchievement("YOUR_ACHIEVEMENT_ID_SWITCH", true);  // SWITCH
                break;
            case 4:
                trickName = new_jump_switch_grab.name;
                time = new_jump_switch_grab.length;
                PlayGameServices.unlockAchievement("YOUR_ACHIEVEMENT_ID_SWITCH_GRAB", true);  // SWITCH GRAB
                break;
            case 5:
                trickName = new_jump_flip.name;
                time = new_jump_flip.length;
                PlayGameServices.unlockAchievement("YOUR_ACHIEVEMENT_ID_FLIP", true);  // FLIP
                break;
            case 6:
                trickName = new_jump_flip_grab.name;
                time = new_jump_flip_grab.length;
                PlayGameServices.unlockAchievement("YOUR_ACHIEVEMENT_ID_FLIP_GRAB", true);  // FLIP GRAB
                break;
            case 7:
                trickName = new_jump_misty_flip_180.name;
                time = new_jump_misty_flip_180.length;
                PlayGameServices.unlockAchievement("YOUR_ACHIEVEMENT_ID_MISTY_FLIP_180", true);  // MISTY FLIP 180
                break;
            case 8:
                trickName = new_jump_misty_flip_360.name;
                time = new_jump_misty_flip_360.length;
                PlayGameServices.unlockAchievement("YOUR_ACHIEVEMENT_ID_MISTY_FLIP_360", true);  // MISTY FLIP 360
                break;
            case 9:
                trickName = new_jump_backflip.name;
                time = new_jump_backflip.length;
                PlayGameServices.unlockAchievement("YOUR_ACHIEVEMENT_ID_BACK_FLIP", true);  // BACK FLIP
                break;
            case 10:
                trickName = new_jump_backflip_grab.name;
                time = new_jump_backflip_grab.length;
                PlayGameServices.unlockAchievement("YOUR_ACHIEVEMENT_ID_BACK_FLIP_GRAB", true);  // BACK FLIP GRAB
                break;
            case 11:
                trickName = new_jump_fakie_flair_180.name;
                time = new_jump_fakie_flair_180.length;
                PlayGameServices.unlockAchievement("YOUR_ACHIEVEMENT_ID_FAKIE_FLAIR_180", true);  // FAKIE FLAIR 180				
                break;
            default:  // MOEBIUS 360
                trickName = new_jump_moebius_360.name;
                time = new_jump_moebius_360.length;
                PlayGameServices.unlockAchievement("YOUR_ACHIEVEMENT_ID_MOEBIUS_360", true);  // MOEBIUS 360
                break;
        }

        // A trick that is already playing is not restarted and does not reschedule TricOff.
        if (!cAnimation.IsPlaying(trickName))
        {
            cAnimation.CrossFade(trickName, 0.1f);
            TricON(time);
        }
    }


    // TRICKS END

    // Падение PlayerBroken.cs
    public void FallingON(float speed)
    {
        // Rewinds falling_short so each fall starts from its first frame. It then switches to
        // falling mode, drops the IK blends to 0 and turns cloth and vibration off; FallingOff
        // undoes this.
        falling_short.enabled = true;
        falling_short.normalizedTime = 0f;
        cAnimation.CrossFade(falling_short.name);

        playAnimations = stopAllAnimations_falling;

        IKleft.transition = 0f;
        IKright.transition = 0f;

        cloth_anim_add.enabled = false;
        add_hi_speed_vibrate.enabled = false;
    }

    /// <summary>
    /// Ends the fall: clears the falling flags on info, restores normal mode with cloth and
    /// vibration, and restarts the IK easing the same way TricOff does.
    /// </summary>
    public void FallingOff()
    {
        falling_short.enabled = false;
        moveController.info.fallingOn = false;
        moveController.info.fallingStart = false;
        playAnimations = playAnimations_Normal;
        cloth_anim_add.enabled = true;
        add_hi_speed_vibrate.enabled = true;
        CancelInvoke("IKreturn");
        InvokeRepeating("IKreturn", 0.1f, 0.01f);
    }

    // Параши
    public void ParachuteOn()
    {
        // Fades a running jump-up clip to weight 0 over 0.3 s, so it stops holding the pose under
        // the parachute idle.
        if (animation.IsPlaying(UP_final.name))
        {
            animation.Blend(UP_final.name, 0f, 0.3f);
        }
        playAnimations = playAnimations_Parashyute;
        add_hi_speed_vibrate.enabled = false;
    }

    /// <summary>
    /// Restores normal mode. ParachuteOn left cloth enabled, and vibration comes back here.
    /// </summary>
    public void ParachuteOff()
    {
        playAnimations = playAnimations_Normal;
        cloth_anim_add.enabled = true;
        add_hi_speed_vibrate.enabled = true;
    }

    // Трубы
    public void PipeOn()
    {
        // Pipe mode plus a 0.2 s fade of the jump-up clip, issued whether or not that clip is
        // playing. Cloth and vibration stay off until PipeOff.
        playAnimations = stopAllAnimations_pipe;
        animation.Blend(UP_final.name, 0f, 0.2f);
        cloth_anim_add.enabled = false;
        add_hi_speed_vibrate.enabled = false;
    }

    /// <summary>
    /// Returns to normal mode with cloth and vibration. Unlike TricOff and FallingOff, it does not
    /// start IKreturn.
    /// </summary>
    public void PipeOff()
    {
        playAnimations = playAnimations_Normal;
        cloth_anim_add.enabled = true;
        add_hi_speed_vibrate.enabled = true;
    }


    /// <summary>
    /// Picks the landing reaction by deltaTime. Below 0.7 it uses the light clip with weight
    /// InverseLerp(−0.7, 1, dt), so 0.15 gives 0.5. From 0.7 it uses the hard clip with weight
    /// InverseLerp(0.4, 1.5, dt), so 0.7 gives about 0.27, and adds a voice: above 1 the pain set
    /// at probability 10, which always plays, otherwise the down set at probability 1.
    /// </summary>
    public void PlayDownAnimation(float deltaTime)
    {
        AnimationState anim;


        if (deltaTime < 0.7f)
        {
            anim = down;
            anim.weight = Mathf.InverseLerp(-0.7f, 1, deltaTime);
        }

        else
        {
            anim = down_hard;
            anim.weight = Mathf.InverseLerp(0.4f, 1.5f, deltaTime);

            if (deltaTime > 1f)
            {
                moveController.sounder.PlaySexSound("pain", 10);
            }
            
            else
            {
                moveController.sounder.PlaySexSound("down", 1);
            }
        }

        // Once makes the enabled clip play through and stop; the other landing clip is left as it
        // was.
        anim.wrapMode = WrapMode.Once;
        anim.enabled = true;
    }


    /// <summary>
    /// Restarts the jump-up clip. Stopping it first makes the CrossFade begin from the start, and
    /// StopSameLayer stops other layer-7 states such as falling_short. SmallJumpOff is scheduled
    /// 0.2 s after the clip length.
    /// </summary>
    public void PlayJumpUPAnimation()
    {
        UP_final.speed = 0.6f;
        if (cAnimation.IsPlaying(UP_final.name))
            cAnimation.Stop(UP_final.name);
        cAnimation.CrossFade(UP_final.name, 0.1f, PlayMode.StopSameLayer);
        Invoke("SmallJumpOff", UP_final.length + 0.2f);
    }

    /// <summary>
    /// Ends a small jump: clears info.smallJump and passes a fixed 0.7 to moveController.DoDown.
    /// </summary>
    private void SmallJumpOff()	// функция кранения, происходит когда закончилась анимация маленького прыжка
    {
        moveController.info.smallJump = false;
        moveController.DoDown(0.7f);
    }

    /// <summary>
    /// Win sequence coroutine. It switches to the stop mode and polls every 0.01 s until
    /// win_to_tired finishes, then cross-fades to the tired idle over 3 s. Over 100 steps it scales
    /// the rigidbody's speed by 0.93 each time, leaving about 0.0007 of the start, and eases audio
    /// source 0 toward silence before stopping it. SoundsController.sounder must already be set by
    /// SoundsController.Start.
    /// </summary>
    public IEnumerator PlayWinAnimation()
    {
        playAnimations = stopAllAnimations_stop;
        animation.CrossFade("win_to_tired", 1f, PlayMode.StopAll);
        while (animation.IsPlaying("win_to_tired"))
        {
            yield return new WaitForSeconds(0.01f);
        }

        animation.CrossFade("win_to_tired_idle", 3f);


        for (int i = 0; i < 100; i++)
        {

            float speed = rigidbody.velocity.magnitude; // сохраняю и скорость для отлеживания её в некоторых случаях
            rigidbody.velocity = rigidbody.velocity.normalized * speed * 0.93f;
            SoundsController.sounder.audios[0].volume = Mathf.Lerp(SoundsController.sounder.audios[0].volume, 0, 0.1f);
            yield return new WaitForSeconds(0.01f);
        }
        SoundsController.sounder.audios[0].Stop();
    }


    /// <summary>
    /// Switches to goofy stance. It loads the R jump-up clip on layer 7 and eases goofy toward 1 by
    /// 5% per step, keeping regular = 1 − goofy. From 0 it passes 0.98 after 77 steps, and then
    /// both values snap to exact numbers.
    /// </summary>
    public IEnumerator SetGoofyStand()
    {
        UP_final = cAnimation["jump_UP_idle_final_R"];
        UP_final.layer = 7;
        while (goofy < 0.98f)
        {
            goofy = Mathf.Lerp(goofy, 1, 0.05f);
            regular = 1 - goofy;
            yield return new WaitForSeconds(0.01f);
        }
        goofy = 1;
        regular = 0;
    }

    /// <summary>
    /// Mirror of SetGoofyStand using the L clip. goofy ends at 0, which zeroes the lean, drive and
    /// turn corrections it scales.
    /// </summary>
    public IEnumerator SetRegularStand()
    {
        UP_final = cAnimation["jump_UP_idle_final_L"];
        UP_final.layer = 7;
        while (regular < 0.98f)
        {
            regular = Mathf.Lerp(regular, 1, 0.05f);
            goofy = 1 - regular;
            yield return new WaitForSeconds(0.01f);
        }
        goofy = 0;
        regular = 1;
    }
}
