/*
 * Drives the Animator from each frame's movement and keeps a PlayerState in step with the state
 * actually playing on layer 0. UpdateAnimation chooses walking, blocking, idling or a frozen walk
 * from the MovePerFrame it is given. FixedUpdate then watches transition starts and state entries
 * to play or mute sounds through playerAudio and to set the player state. AnimMode 0 selects the
 * glad variants and any other value the gloomy ones, and idle variants are chosen at random
 * together with the sound name played later.
 */
using UnityEngine;

public class PlayerAnimator : MonoBehaviour
{
    /// <summary>
    /// Full-path hashes compared with nameHash in FixedUpdate and ChangeDirection; they must match
    /// the layer 0 state names in the controller.
    /// </summary>
    public static int IDLE_STATE_HASH = Animator.StringToHash("Base Layer.IdleBlendTree");
    public static int BLOCK_STATE_HASH = Animator.StringToHash("Base Layer.BlockBlendTree");
    public static int WALK_GLAD_FORWARD_HASH = Animator.StringToHash("Base Layer.WalkGladForward");
    public static int WALK_GLAD_BACK_HASH = Animator.StringToHash("Base Layer.WalkGladBack");
    public static int WALK_GLOOMY_FORWARD_HASH = Animator.StringToHash("Base Layer.WalkGloomyForward");
    public static int WALK_GLOOMY_BACK_HASH = Animator.StringToHash("Base Layer.WalkGloomyBack");    
    public static int FLATTEN_STATE_HASH = Animator.StringToHash("Base Layer.Flatten");

    public Animator animator;

    public PlayerAudio playerAudio;

    /// <summary>
    /// 0 for glad and 1 for gloomy; Idle and Block write it back into AnimMode.
    /// </summary>
    private float _currentAnimMode;

    private AnimatorStateInfo _currentAnimatorState;
    private AnimatorStateInfo _prevAnimatorState;
    private AnimatorStateInfo _nextAnimatorState;
    /// <summary>
    /// The last transition target already handled, so each transition is reacted to once rather
    /// than on every fixed step.
    /// </summary>
    private AnimatorStateInfo _cachedNextAnimatorState;

    private PlayerState _currentPlayerState = PlayerState.WALK;
    public PlayerState currentPlayerState
    {
        get { return _currentPlayerState; }
    }

    /// <summary>
    /// Set when a transition to idle begins, with that moment's AnimMode kept in head; SetGladState
    /// and SetGloomyState re-pick the idle variant if the mode has changed since.
    /// </summary>
    private bool _switch;

    private bool _forwardDirection = true;
    private bool _animForward = true;

    private float head;

    /// <summary>
    /// Makes StopWalking run once per stop rather than on every still frame.
    /// </summary>
    private bool _stopped = true;

    /// <summary>
    /// Movement speed that maps to animator speed 1: 35 units per second plays at 0.5 and 140 at 2.
    /// </summary>
    private float _unitsPerSecond = 70f;

    private string _idleSound = string.Empty;

    void Start()
    {
        Idle();
    }

    /// <summary>
    /// With length 0.7 over a 0.02 s frame, speed is 35 units per second. Movement walks; an
    /// obstacle blocks unless notBlock is set; a still frame while the touch collector is the
    /// active listener calls Walking with speed 0, freezing the walk pose; any other still frame
    /// stops walking once.
    /// </summary>
    public void UpdateAnimation(MovePerFrame mpf)
    {
        var speed = mpf.length / Time.deltaTime;
        var isForward = mpf.forward;

        if (mpf.length > 0)
        {
            // StartWalking leaves the animator at speed 0, and Walking sets the real speed in the
            // same call.
            StartWalking();
            Walking(speed, isForward);
            _stopped = false;
        }
        else if (mpf.obstacle)
        {
            if (!mpf.notBlock)
            {
                Block();
            }
            else
            {
                // Clears walking and picks an idle variant without setting the state; FixedUpdate
                // sets IDLE once the idle state is entered.
                if (_currentPlayerState != PlayerState.IDLE)
                {
                    animator.speed = 1f;
                    animator.SetBool("IsWalking", false);
                    ConfigureIdleAnim();
                }
            }
        }
        else if (InputManager.instance.activeListener is PlayerTouchCollector)
        {
            Walking(speed, isForward);
        }
        else 
        {
            if (!_stopped)
            {
                _stopped = true;
                StopWalking();
            }
        }
    }

    public void Setup()
    {
    }

    /// <summary>
    /// Reacts to two separate moments: the start of a transition to a new target, and the entry
    /// into a new current state once no transition is running.
    /// </summary>
    void FixedUpdate()
    {
        _currentAnimatorState = animator.GetCurrentAnimatorStateInfo(0);
        _nextAnimatorState = animator.GetNextAnimatorStateInfo(0);

        bool isInTransition = animator.IsInTransition(0);
       
        if (isInTransition && _nextAnimatorState.nameHash != _cachedNextAnimatorState.nameHash)
        {
            if (_nextAnimatorState.nameHash == IDLE_STATE_HASH)
            {
                _switch = true;
                head = animator.GetFloat("AnimMode");
                ConfigureIdleAnim();
            } 
            else if (_nextAnimatorState.nameHash == BLOCK_STATE_HASH)
            {
                playerAudio.Block();
            } 
            else if (_nextAnimatorState.nameHash == FLATTEN_STATE_HASH)
            {
                playerAudio.Mute();
            }

            _cachedNextAnimatorState = _nextAnimatorState;
        }

        if (_currentAnimatorState.nameHash != _prevAnimatorState.nameHash && !isInTransition)
        {
            if (_currentAnimatorState.nameHash == IDLE_STATE_HASH)
            {
                _switch = false;
                _currentPlayerState = PlayerState.IDLE;
            }
            else if (_currentAnimatorState.nameHash == WALK_GLAD_FORWARD_HASH)
            {
                playerAudio.Mute();
            }
            else if (_currentAnimatorState.nameHash == WALK_GLAD_BACK_HASH)
            {
                playerAudio.Mute();                
            }
            else if (_currentAnimatorState.nameHash == WALK_GLOOMY_FORWARD_HASH)
            {
                playerAudio.Mute();
            }
            else if (_currentAnimatorState.nameHash == WALK_GLOOMY_BACK_HASH)
            {
                playerAudio.Mute();
            }
            else if (_currentAnimatorState.nameHash == BLOCK_STATE_HASH)
            {                
                // Both bools are cleared on entry so the block is not triggered again.
                animator.SetBool("IsWalking", false);
                animator.SetBool("Block", false);
                _currentPlayerState = PlayerState.BLOCK;
            }
            else if (_currentAnimatorState.nameHash == FLATTEN_STATE_HASH)
            {
                playerAudio.Mute();
                _currentPlayerState = PlayerState.FLATTEN;
            }
        }

        // Updated on every step, so each state entry is seen only once.
        _prevAnimatorState = _currentAnimatorState;
    }

    /// <summary>
    /// Applies only when coming from another state; the walk bools are set with speed 0 until
    /// Walking sets the speed.
    /// </summary>
    public void StartWalking()
    {
        if (_currentPlayerState != PlayerState.WALK)
        {
            animator.SetBool("Block", false);
            animator.SetBool("IsWalking", true);
            animator.speed = 0f;
            _currentPlayerState = PlayerState.WALK;
        }
    }

    /// <summary>
    /// Does nothing outside WALK, so after a block the speed stays as it is until StartWalking runs
    /// again.
    /// </summary>
    public void Walking(float speed, bool forward)
    {        
        if (_currentPlayerState == PlayerState.WALK)
        {
            if (forward != _forwardDirection)
            {
                ChangeDirection();
            }
            animator.speed = ClampSpeed(speed / _unitsPerSecond);

            _forwardDirection = forward;
        }
    }

    public void WaitWalking()
    {          
        if ( _currentPlayerState == PlayerState.WALK )
        {
            animator.speed = 0f;
        }
    }

    /// <summary>
    /// Both branches restore normal speed and go to idle unless the player is blocked.
    /// </summary>
    public void StopWalking()
    {            
        if ( _currentPlayerState == PlayerState.WALK )
        {
            animator.speed = 1f;
            if (_currentPlayerState != PlayerState.BLOCK)
                Idle();
            return;
        }
        else
        {
            animator.speed = 1f;
            if (_currentPlayerState != PlayerState.BLOCK)
                Idle();
        }
    }

    /// <summary>
    /// The animator parameters are set only on the first call, while the state is set on every
    /// call.
    /// </summary>
    public void Block()
    {
        if (_currentPlayerState != PlayerState.BLOCK)
        {
            animator.SetFloat("AnimMode", _currentAnimMode);
            animator.speed = 1f;
            animator.SetBool("Block", true);
            animator.SetBool("IsWalking", false);
            ConfigureIdleAnim();
        }
        _currentPlayerState = PlayerState.BLOCK;
    }

    /// <summary>
    /// Unlike the notBlock path, this sets IDLE at once rather than waiting for FixedUpdate.
    /// </summary>
    public void Idle()
    {
        animator.SetFloat("AnimMode", _currentAnimMode);
        animator.SetBool("Block", false);
        animator.SetBool("IsWalking", false);
        animator.speed = 1f;
        _currentPlayerState = PlayerState.IDLE;
    }
    

    public void Taunt()
    {        
        ConfigureTauntAnim();
        PlayIdleSound();
    }    

    /// <summary>
    /// Restarts the idle state at time 0. Random.Range(0, 100) gives 0 to 99: glad splits 33/33/34
    /// across three variants and gloomy gives 20 each to five, so 45 with AnimMode 1 selects
    /// yolo_gloomy_idle4 at 0.75.
    /// </summary>
    void ConfigureTauntAnim()
    {
        int randomValue = Random.Range(0, 100);

        animator.Play(IDLE_STATE_HASH,0,.0f);
        if (animator.GetFloat("AnimMode") == 0f)
        {
            if (randomValue < 33)
            {
                _idleSound = "yolo_glad_idle1";
                animator.SetFloat("IdleRandomizer", 0f);
            }
            else if (randomValue >= 33 && randomValue < 66)
            {
                _idleSound = "yolo_glad_idle2";
                animator.SetFloat("IdleRandomizer", 0.25f);
            } 
            else if (randomValue >= 66)
            {
                _idleSound = "yolo_glad_idle4";
                animator.SetFloat("IdleRandomizer", 0.75f);
            }
        }
        else
        {
            if (randomValue < 20)
            {
                _idleSound = "yolo_gloomy_idle1";
                animator.SetFloat("IdleRandomizer", 0f);
            }
            else if (randomValue >= 20 && randomValue < 40)
            {
                _idleSound = "yolo_gloomy_idle3";
                animator.SetFloat("IdleRandomizer", 0.5f);
            }
            else if (randomValue >= 40 && randomValue < 60)
            {
                _idleSound = "yolo_gloomy_idle4";
                animator.SetFloat("IdleRandomizer", 0.75f);
            }
            else if (randomValue >= 60 && randomValue < 80)
            {
                _idleSound = "yolo_gloomy_idle5";
                animator.SetFloat("IdleRandomizer", 1f);
            } 
            else if (randomValue >= 80)
            {
                _idleSound = "yolo_happy";
                animator.SetFloat("IdleRandomizer", 1.25f);
            }
        }
    }

    /// <summary>
    /// Only chooses the variant and stores its sound name; nothing is played here. Glad splits
    /// 50/50 and gloomy has a single variant.
    /// </summary>
    void ConfigureIdleAnim()
    {
        int randomValue = Random.Range(0, 100);

        if (animator.GetFloat("AnimMode") == 0f)
        {
            if (randomValue < 50)
            {
                _idleSound = "yolo_glad_idle3";
                animator.SetFloat("IdleRandomizer", 0.5f);
            }
            else if (randomValue >= 50) 
            {
                _idleSound = "yolo_glad_idle5";
                animator.SetFloat("IdleRandomizer", 1f);
            }
        }
        else 
        {
            _idleSound = "yolo_gloomy_idle2";
            animator.SetFloat("IdleRandomizer", 0.25f);
        }
    }

    /// <summary>
    /// Caps only the top: 700 units per second gives 10, which becomes 8.
    /// </summary>
    float ClampSpeed(float speed)
    {
        if (speed > 8.0f)
            return 8.0f;
        return speed;
    }

    /// <summary>
    /// Jumps to the mirrored walk state at 1 minus the float parameter named after the current
    /// clip, so 0.3 becomes 0.7. In any other state only ForwardMove is flipped.
    /// </summary>
    void ChangeDirection()
    {
        _animForward = !_animForward;

        var currentAnimState = animator.GetCurrentAnimatorStateInfo(0);
        if (currentAnimState.nameHash == WALK_GLAD_BACK_HASH)
        {
            animator.Play(WALK_GLAD_FORWARD_HASH, 0, 1f-animator.GetFloat("Walk_Glad_Back"));
        }
        else if (currentAnimState.nameHash == WALK_GLAD_FORWARD_HASH)
        {
            animator.Play(WALK_GLAD_BACK_HASH, 0, 1f-animator.GetFloat("Walk_Glad_Forward"));
        }
        else if (currentAnimState.nameHash == WALK_GLOOMY_BACK_HASH)
        {
            animator.Play(WALK_GLOOMY_FORWARD_HASH, 0, 1f - animator.GetFloat("Walk_Gloomy_Back"));
        }
        else if (currentAnimState.nameHash == WALK_GLOOMY_FORWARD_HASH)
        {
            animator.Play(WALK_GLOOMY_BACK_HASH, 0, 1f - animator.GetFloat("Walk_Gloomy_Forward"));
        }
        animator.SetBool("ForwardMove", _animForward);
    }

    /// <summary>
    /// If an idle transition was flagged and head was not glad, the sound is muted and a new idle
    /// variant picked; the flag is cleared either way.
    /// </summary>
    void SetGladState()
    {
        _currentAnimMode = 0f;

        animator.SetFloat("AnimMode", _currentAnimMode);

        if (_switch && head != 0f)
        {
            playerAudio.Mute();
            ConfigureIdleAnim();
        }
        _switch = false;
    }

    void SetGloomyState()
    {
        _currentAnimMode = 1f;

        animator.SetFloat("AnimMode", _currentAnimMode);

        if (_switch && head != 1f)
        {
            playerAudio.Mute();
            ConfigureIdleAnim();
        }
        _switch = false;
    }

    /// <summary>
    /// The current animator speed is passed as the input for the sound's pitch.
    /// </summary>
    void Slap()
    {
        playerAudio.Slap(animator.speed);
    }

    void UnSlap()
    {
        playerAudio.UnSlap(animator.speed);
    }

    void RandomizeIdle()
    {
        _switch = false;
        ConfigureIdleAnim();
    }

    void PlayIdleSound()
    {
        playerAudio.PlayIdle(_idleSound);
    }
}
