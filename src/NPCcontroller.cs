using UnityEngine;

public class NPCcontroller : MonoBehaviour{

    [System.NonSerialized]
    public Vector3 velocity;

    [System.NonSerialized]
    public bool fallingOn;
    [System.NonSerialized]
    public bool onSurface;
    [System.NonSerialized]
    public float turn;
    private bool jump;

    private bool idleStay;
    private bool fallingCont;


    private ownIkLimb IKleft;
    private ownIkLimb IKright;

    private string jump_name;

    public float shadowLerpIndex;
    
    public bool terrainRocks;
    
    private Vector3 lastPos;

    private AnimationState idleR;
    private AnimationState idleL;
    private AnimationState UP_final;

    private AnimationState idle_of_speed;
    private AnimationState L_idle_of_speed;
    private AnimationState random_ravnovesie;

    private AnimationState falling;
    private AnimationState falling_short;
    private AnimationState anim_fallig;
    private AnimationState down;
    private AnimationState down_hard;

    public string sex;

    // Use this for initialization
    void Start () {

        IKleft = transform.Find("ikLeft").GetComponent<ownIkLimb>();
        IKright = transform.Find("ikRight").GetComponent<ownIkLimb>();

        idleR = animation["idle_R"];
        idleR.wrapMode = WrapMode.Loop;

        idleL = animation["idle_L"];
        idleL.wrapMode = WrapMode.Loop;

        UP_final = animation["jump_UP_idle_final_R"];
        // Layer 7 is the highest used here, so jump and fall clips override the idles on layer 0,
        // speed idles on 1, balance on 2 and landing on 5.
        UP_final.layer = 7;

        idle_of_speed = animation["add_idle_of_speed"];
        idle_of_speed.layer = 1;	
        idle_of_speed.blendMode = AnimationBlendMode.Blend;
        idle_of_speed.wrapMode = WrapMode.PingPong;

        idle_of_speed.weight = 1;
        idle_of_speed.enabled = true;

        L_idle_of_speed = animation["L_add_idle_of_speed"];
        L_idle_of_speed.layer = 1;
        L_idle_of_speed.blendMode = AnimationBlendMode.Blend;
        L_idle_of_speed.wrapMode = WrapMode.PingPong;

        L_idle_of_speed.weight = 1;
        L_idle_of_speed.enabled = true;

        random_ravnovesie = animation["add_random_ravnovesie"];
        random_ravnovesie.layer = 2;
        random_ravnovesie.blendMode = AnimationBlendMode.Blend;
        random_ravnovesie.wrapMode = WrapMode.Loop;

        // Balance starts at zero weight and is faded in by AddSpeedIdle.
        random_ravnovesie.weight = 0;
        random_ravnovesie.enabled = true;


        //FALLING
        falling = animation["falling"];
        falling.wrapMode = WrapMode.Once;
        falling.layer = 7;

        falling_short = animation["falling_short"];
        falling_short.wrapMode = WrapMode.Once;
        falling_short.layer = 7;

        down = animation["add_down_R"];
        down.layer = 5;
        down.blendMode = AnimationBlendMode.Blend;
        down.wrapMode = WrapMode.Once;
        down.weight = 0;
        down.enabled = false;

        down_hard = animation["add_down_hard"];
        down_hard.layer = 5;
        down_hard.blendMode = AnimationBlendMode.Blend;
        down_hard.wrapMode = WrapMode.Once;
        down_hard.weight = 0;
        down_hard.enabled = false;
    }
    // Update is called once per frame
    void Update () {

        // NetMove runs first so the velocity below is measured from the position it just applied.
        NetMove();

        // Speed from frame displacement: 0.5 units in 0.02 s gives 25 units/s.
        velocity = (transform.position - lastPos) / Time.deltaTime;
        lastPos = transform.position;
        turn = transform.eulerAngles.z;

		// fallingCont latches so a fall starts once; CanFalling clears it 3 s after the fall clip
		// ends.
		if (fallingOn && !fallingCont)
        {
            fallingCont = true;
            FallingON(velocity.magnitude);
        }
        else
        {
            // Positive means moving along the facing; a zero velocity normalizes to zero, gives 0
            // and picks the left idle.
            float idleCheck = Vector3.Dot(transform.forward.normalized, velocity.normalized);
            if (idleCheck > 0)
            {
                idleStay = true;
                animation.CrossFade(idleR.name, 0.8f);
                // The jump clip follows the chosen side, so a later NPCJumpAnimation plays the
                // matching one.
                UP_final = animation["jump_UP_idle_final_R"];
                UP_final.layer = 7;
            }
            else
            {
                idleStay = false;
                animation.CrossFade(idleL.name, 0.8f);

                UP_final = animation["jump_UP_idle_final_L"];
                UP_final.layer = 7;
            }

            AddSpeedIdle();
        }

    }

    void PlayZeroStayAnimations()
    {
        idle_of_speed.enabled = false;
        L_idle_of_speed.enabled = false;
        random_ravnovesie.enabled = false;
    }

    [RPC]
    void NPCJumpAnimation()
    {
        PlayJumpUPAnimation();
    }


    [RPC]
    void NPCDownAnimation(float deltaTime)
    {
        AnimationState down;
        if (deltaTime < 1)
        {
            down = this.down;
            // Soft landing: 0.15 maps to weight 0.5; values at or below -0.7 give 0.
            down.weight = Mathf.InverseLerp(-0.7f, 1, deltaTime);
        }
        else
        {
            down = this.down_hard;
            // Hard landing: 1 gives about 0.13; 3 and above give 1.
            down.weight = Mathf.InverseLerp(0.7f, 3, deltaTime);
            if (deltaTime > 3)
            {
                // Above 3 the pain voice plays 8 times in 10, otherwise the landing voice 3 times
                // in 10.
                PlaySexSound("pain", 7);
            }
            else
            {
                PlaySexSound("down", 2);
            }
        }

        down.wrapMode = WrapMode.Once;
        down.enabled = true;

    }

    void AddSpeedIdle()
    {
        float runValue = velocity.magnitude;
        idle_of_speed.enabled = true;
        L_idle_of_speed.enabled = true;

        if (idleStay)
        {
            // InverseLerp clamps speed into 0..1 over 0..35, so 17.5 gives 0.5; each frame closes
            // 30% of the gap while the other side eases back to 0.
            idle_of_speed.normalizedTime = Mathf.Lerp(idle_of_speed.normalizedTime, Mathf.InverseLerp(0, 35, runValue), 0.3f);
            L_idle_of_speed.normalizedTime = Mathf.Lerp(L_idle_of_speed.normalizedTime, 0, 0.3f);
        }
        else
        {
            L_idle_of_speed.normalizedTime = Mathf.Lerp(L_idle_of_speed.normalizedTime, Mathf.InverseLerp(0, 35, runValue), 0.3f);
            idle_of_speed.normalizedTime = Mathf.Lerp(idle_of_speed.normalizedTime, 0, 0.3f);

        }

        random_ravnovesie.enabled = true;
        // Balance sway fades in below 15 units/s and out at or above it, closing 10% of the gap
        // per frame.
        if (runValue < 15)
        {
            random_ravnovesie.weight = Mathf.Lerp(random_ravnovesie.weight, 1, 0.1f);
        }
        else
        {
            random_ravnovesie.weight = Mathf.Lerp(random_ravnovesie.weight, 0, 0.1f);
        }

    }

    void PlayJumpUPAnimation()
    {
        
        // Stopping first makes a repeated jump restart from the beginning; StopSameLayer also ends
        // a falling clip on layer 7.
        if (animation.IsPlaying(UP_final.name))
        {
            animation.Stop(UP_final.name);
        }
        animation.CrossFade(UP_final.name, 0.1f, PlayMode.StopSameLayer);
    }

    void FallingON(float speed)
    {
        // 20 units/s separates the long fall clip from the short one.
        if (speed > 20)
        {
            anim_fallig = falling;
        }
        else
        {
            anim_fallig = falling_short;
        }
        animation.CrossFade(anim_fallig.name);
        // IK is switched off for the fall and brought back by IKreturn once the clip has played.
        IKleft.transition = 0f;
        IKright.transition = 0f;
        Invoke("FallingOff", anim_fallig.length);
    }

    void FallingOff()
    {
        // Cancels a running IKreturn so two repeats never stack.
        CancelInvoke("IKreturn");
        Invoke("CanFalling", 3f);
        InvokeRepeating("IKreturn", 0.1f, 0.01f);
    }

    void CanFalling()
    {
        fallingCont = false;
    }

    void IKreturn()
    {
        // Each call closes 10% of the gap; starting from 0, about 34 calls pass 0.97.
        IKleft.transition = Mathf.Lerp(IKleft.transition, 1, 0.1f);
        IKright.transition = Mathf.Lerp(IKright.transition, 1, 0.1f);
        if (IKleft.transition > 0.97f)
        {
            CancelInvoke("IKreturn");
        }
    }

    public void PlaySexSound(string type, int probability)
    {
        // Range(0, 10) gives 0..9 and the sound plays when the roll is at most probability, so 7
        // plays 8 times in 10 and 2 plays 3 times in 10.
        if (Random.Range(0, 10) > probability)
        {
            return;
        }

                string voice;
                    // The clip number is 1..4, giving paths such as Sounds/<sex>/pain_3.
                    voice = string.Format("Sounds/{0}/{1}_{2}",sex,  type, Random.Range(1, 5));
                audio.PlayOneShot((AudioClip)Resources.Load(voice), 1F);
    }


    //========================== NETWORKING STUFF ======================
    public struct State
    {
        internal double timestamp;
        internal Vector3 pos;
        internal Vector3 velocity;
        internal Quaternion rot;
        internal Vector3 angularVelocity;
    }

    /// <summary>
    /// Playback runs 100 ms behind network time so that two received states usually bracket it.
    /// </summary>
    double m_InterpolationBackTime = 0.1f;
    double m_ExtrapolationLimit = 0.5f;

    /// <summary>
    /// Each new state enters slot 0 and older ones shift toward slot 19.
    /// </summary>
    State[] m_BufferedState = new State[20];// Buffered states in this array
    int m_TimestampCount;   // Keep track of how many states are stored in the buffer

    void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
    {
        // Read data from remote client
        if (!stream.isWriting)
        {
            Vector3 posm = Vector3.zero;
            Vector3 velocitym = Vector3.zero;
            Quaternion rotm = Quaternion.identity;
            Vector3 angularVelocitym = Vector3.zero;

            // Read order must match the sender's write order: position, velocity, rotation.
            stream.Serialize(ref posm);
            stream.Serialize(ref velocitym);
            stream.Serialize(ref rotm);
            // Shift the buffer sideways, deleting state 20
            for (int i = m_BufferedState.Length - 1; i >= 1; i--)
            {
                m_BufferedState[i] = m_BufferedState[i - 1];
            }

            // Record current state in slot 0
            State state;
            state.timestamp = info.timestamp;
            state.pos = posm;
            state.velocity = velocitym;
            state.rot = rotm;
            state.angularVelocity = angularVelocitym;
            m_BufferedState[0] = state;

            // Update used slot count, however never exceed the buffer size
            // Slots aren't actually freed so this just makes sure the buffer is
            // filled up and that uses as much of the buffer as possible
            m_TimestampCount = Mathf.Min(m_TimestampCount + 1, m_BufferedState.Length);

            // Check if states are in order, if it is inconsistent you could reshuffel or 
            // drop the out-of-order state. Nothing is done here
            for (int i = 0; i < m_TimestampCount - 1; i++)
            {
                if (m_BufferedState[i].timestamp < m_BufferedState[i + 1].timestamp)
                    Debug.Log("State inconsistent");
            }
        }
    }

    /// <summary>
    /// Before any state arrives, slot 0 has timestamp 0, so this takes the extrapolation branch,
    /// which moves only while the gap stays under the limit.
    /// </summary>
    void NetMove()
    {
        // This is the target playback time of the rigid body
        double interpolationTime = Network.time - m_InterpolationBackTime;


        // Use interpolation if the state is old enough.
        if (m_BufferedState[0].timestamp > interpolationTime)
        {
            for (int i = 0; i < m_TimestampCount; i++)
            {
                // Find the state which matches the interpolation time (time+0.1) or use last state
                if (m_BufferedState[i].timestamp <= interpolationTime || i == m_TimestampCount - 1)
                {
                    // The state one slot newer (<100ms) than the best playback state
                    State lhs = m_BufferedState[Mathf.Max(i - 1, 0)];
                    // The best playback state (closest to 100 ms old (default time))
                    State rhs = m_BufferedState[i];

                    // Use the time between the two slots to determine if interpolation is necessary
                    double length = (lhs.timestamp - rhs.timestamp);
                    // Example: lhs at 1.20 s, rhs at 1.10 s and playback at 1.15 s give t = 0.5.
                    // The guard avoids dividing by zero when lhs and rhs are the same slot.
                    float t = 0.0F;
                    // As the time difference gets closer to 100 ms t gets closer to 1 in 
                    // which case rhs is only used
                    if (length > 0.0001)
                        t = (float)((interpolationTime - rhs.timestamp) / length);

                    // If t=0 => lhs is used directly
                    transform.position = Vector3.Lerp(rhs.pos, lhs.pos, t);
                    // Lerp and Slerp clamp t, so a negative t from the oldest slot gives rhs.
                    transform.rotation = Quaternion.Slerp(rhs.rot, lhs.rot, t);
                    return;
                }
            }
        }
        else
        {
            // Use extrapolation from the last received state and its velocity.
            State latest = m_BufferedState[0];

            float extrapolationLength = (float)(interpolationTime - latest.timestamp);
            // Don't extrapolation for more than 500 ms, you would need to do that carefully
            if (extrapolationLength < m_ExtrapolationLimit)
            {
                // A velocity of (10,0,0) over 0.2 s moves 2 units along x; rotation is not
                // extrapolated, and beyond 0.5 s the position is left where it was.
                transform.position = latest.pos + latest.velocity * extrapolationLength;
            }
        }
    }
}
