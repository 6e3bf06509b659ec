/*
 * Plays a car's legacy Animation clips by ECarAnimation value. The static constructor fills two
 * tables, normal and retro, that give each value a clip name, layer and weight. Awake resolves
 * both tables to AnimationStates on this object's Animation and applies those settings, and Start
 * reads once whether retro mode is on, which decides the table Play uses. The CurrentAnimation
 * setter keeps a higher-layer clip reported as current while it still plays, and a pause listener
 * freezes or resumes every state.
 */
using System.Collections.Generic;
using com.branevia.retroracers.model.item.game.extras;
using UnityEngine;

/// <summary>
/// Class responsible for the car animations, such as collisions, drifts, props and shakes.
/// </summary>
public class CarAnimationController : MonoBehaviour, ICarAnimationController
{
    /// <summary>
    /// The static mapper between CarAnimation and CarAnimationInfo.
    /// </summary>
    private static Dictionary<ECarAnimation, CarAnimationInfo> m_animationMapper;

    /// <summary>
    /// The static mapper between CarAnimation and CarAnimationInfo in the Retro Mode.
    /// </summary>
    private static Dictionary<ECarAnimation, CarAnimationInfo> m_retroAnimationMapper;

    /// <summary>
    /// Layer order is shared by the Animation component, where higher layers receive weight first,
    /// and by the CurrentAnimation setter. Props outrank collisions, which outrank drifts and car
    /// selection, and shakes sit on negative layers below all of them.
    /// </summary>
    private const int ROLL_LAYER = 6;

    private const int PROP_STRONG_LAYER = 5;

    private const int PROP_MEDIUM_LAYER = 4;

    private const int PROP_WEAK_LAYER = 3;

    private const int COLLISION_LAYER = 2;

    private const int DRIFT_LAYER = 1;

    private const int SELECT_LAYER = 0;

    private const int SHAKE_STRONG_LAYER = -1;

    private const int SHAKE_MEDIUM_LAYER = -2;

    private const int SHAKE_WEAK_LAYER = -3;


    /// <summary>
    /// Clip names looked up on the Animation component; a name with no clip there leaves that value
    /// with a null state.
    /// </summary>
    private const string COLLISION_BACK = "collision_back";

    private const string COLLISION_FRONT = "collision_front";

    private const string COLLISION_LEFT = "collision_left";

    private const string COLLISION_RIGHT = "collision_right";

    /// <summary>
    /// Retro variants are used in place of the plain clips when retro mode is on.
    /// </summary>
    private const string RETRO_COLLISION_BACK = "collision_back_retro";

    private const string RETRO_COLLISION_FRONT = "collision_front_retro";

    private const string RETRO_COLLISION_LEFT = "collision_left_retro";

    private const string RETRO_COLLISION_RIGHT = "collision_right_retro";


    private const string PROP_STRONG_LEFT = "prop_strong_left";

    private const string PROP_STRONG_RIGHT = "prop_strong_right";

    private const string PROP_STRONG_LEFT_RETRO = "prop_strong_left_retro";

    private const string PROP_STRONG_RIGHT_RETRO = "prop_strong_right_retro";


    private const string PROP_MEDIUM_LEFT = "prop_medium_left";

    private const string PROP_MEDIUM_RIGHT = "prop_medium_right";

    private const string PROP_MEDIUM_LEFT_RETRO = "prop_medium_left_retro";

    private const string PROP_MEDIUM_RIGHT_RETRO = "prop_medium_right_retro";


    private const string PROP_WEAK_LEFT = "prop_weak_left";

    private const string PROP_WEAK_RIGHT = "prop_weak_right";

    private const string PROP_WEAK_LEFT_RETRO = "prop_weak_left_retro";

    private const string PROP_WEAK_RIGHT_RETRO = "prop_weak_right_retro";


    /// <summary>
    /// Drift, select, shake and start-fail clips have no retro variant, so both tables name the
    /// same clip for them and share one AnimationState.
    /// </summary>
    private const string DRIFT_START_LEFT = "drift_start_left";

    private const string DRIFT_START_RIGHT = "drift_start_right";


    private const string SELECT_CAR = "select_car";

    private const string SHAKE_MEDIUM = "shake_medium";

    private const string SHAKE_STRONG = "shake_strong";

    private const string SHAKE_WEAK = "shake_weak";

    private const string START_FAIL = "start_fail";


    /// <summary>
    /// The internal mapper from one of the CarAnimation to their respective AnimationState.
    /// </summary>
    private Dictionary<ECarAnimation, AnimationState> m_stateMapper;

    /// <summary>
    /// The internal mapper from one of the CarAnimation to their respective Retro Mode AnimationState.
    /// </summary>
    private Dictionary<ECarAnimation, AnimationState> m_retroStateMapper;

    /// <summary>
    /// The Animation component attached to the owner GameObject.
    /// </summary>
    private Animation m_animation;

    /// <summary>
    /// Mapper between the animation and their names.
    /// </summary>
    private Dictionary<AnimationState, string> _stateNames;

    /// <summary>
    /// Read once in Start; later changes to the setting do not switch tables for this controller.
    /// </summary>
    private bool _isRetroModeEnabled;

    /// <summary>
    /// The current animation being played.
    /// </summary>
    public ECarAnimation _currentAnimation { get; set; }

    /// <summary>
    /// The current animation being played.
    /// </summary>
    public ECarAnimation CurrentAnimation
    {
        get { return _currentAnimation; }
        private set
        {
            // Accepts the new value when current is Idle, when the current clip has stopped, or
            // when the new clip's layer is higher. Example: with PropStrongLeft (layer 5) playing,
            // Play(CollisionFront) (layer 2) still crossfades its clip, but CurrentAnimation stays
            // PropStrongLeft. Layers are equal in both tables, so the normal table serves retro
            // clips too.
            if ((_currentAnimation == ECarAnimation.Idle) || !IsPlaying(_currentAnimation)
                || m_animationMapper[value].Layer > m_animationMapper[_currentAnimation].Layer)
            {
                _currentAnimation = value;
            }
        }
    }

    /// <summary>
    /// Creates animation map.
    /// </summary>
    private static void CreateAnimationMap()
    {
        // Add throws on a duplicate key, so each ECarAnimation value appears once. Every value
        // that Awake iterates needs an entry here and in the retro table.
        m_animationMapper = new Dictionary<ECarAnimation, CarAnimationInfo>();
        m_animationMapper.Add(ECarAnimation.CollisionBack, new CarAnimationInfo(COLLISION_BACK, COLLISION_LAYER, 1));
        m_animationMapper.Add(ECarAnimation.CollisionFront, new CarAnimationInfo(COLLISION_FRONT, COLLISION_LAYER, 1));
        m_animationMapper.Add(ECarAnimation.CollisionLeft, new CarAnimationInfo(COLLISION_LEFT, COLLISION_LAYER, 1));
        m_animationMapper.Add(ECarAnimation.CollisionRight, new CarAnimationInfo(COLLISION_RIGHT, COLLISION_LAYER, 1));
        m_animationMapper.Add(ECarAnimation.DriftStartLeft, new CarAnimationInfo(DRIFT_START_LEFT, DRIFT_LAYER, 1));
        m_animationMapper.Add(ECarAnimation.DriftStartRight, new CarAnimationInfo(DRIFT_START_RIGHT, DRIFT_LAYER, 1));
        m_animationMapper.Add(ECarAnimation.SelectCar, new CarAnimationInfo(SELECT_CAR, SELECT_LAYER, 1));
        m_animationMapper.Add(ECarAnimation.ShakeStrong, new CarAnimationInfo(SHAKE_STRONG, SHAKE_STRONG_LAYER, 1));
        m_animationMapper.Add(ECarAnimation.ShakeMedium, new CarAnimationInfo(SHAKE_MEDIUM, SHAKE_MEDIUM_LAYER, 1));
        m_animationMapper.Add(ECarAnimation.ShakeWeak, new CarAnimationInfo(SHAKE_WEAK, SHAKE_WEAK_LAYER, 1));
        m_animationMapper.Add(ECarAnimation.PropStrongLeft,
            new CarAnimationInfo(PROP_STRONG_LEFT, PROP_STRONG_LAYER, 1));
        m_animationMapper.Add(ECarAnimation.PropStrongRight,
            new CarAnimationInfo(PROP_STRONG_RIGHT, PROP_STRONG_LAYER, 1));
        m_animationMapper.Add(ECarAnimation.PropMediumLeft,
            new CarAnimationInfo(PROP_MEDIUM_LEFT, PROP_MEDIUM_LAYER, 1));
        m_animationMapper.Add(ECarAnimation.PropMediumRight,
            new CarAnimationInfo(PROP_MEDIUM_RIGHT, PROP_MEDIUM_LAYER, 1));
        m_animationMapper.Add(ECarAnimation.PropWeakLeft, new CarAnimationInfo(PROP_WEAK_LEFT, PROP_WEAK_LAYER, 1));
        m_animationMapper.Add(ECarAnimation.PropWeakRight, new CarAnimationInfo(PROP_WEAK_RIGHT, PROP_WEAK_LAYER, 1));

        // Idle uses a clip literally named "Idle" on layer 0; if the Animation lacks it, its state
        // is null and Play(Idle) does nothing.
        m_animationMapper.Add(ECarAnimation.Idle, new CarAnimationInfo("Idle", 0, 1));
        m_animationMapper.Add(ECarAnimation.StartFail, new CarAnimationInfo(START_FAIL, COLLISION_LAYER, 1));
    }

    /// <summary>
    /// Creates Retro Mode animation map
    /// </summary>
    private static void CreateRetroAnimationMap()
    {
        m_retroAnimationMapper = new Dictionary<ECarAnimation, CarAnimationInfo>();
        m_retroAnimationMapper.Add(ECarAnimation.CollisionBack,
            new CarAnimationInfo(RETRO_COLLISION_BACK, COLLISION_LAYER, 1));
        m_retroAnimationMapper.Add(ECarAnimation.CollisionFront,
            new CarAnimationInfo(RETRO_COLLISION_FRONT, COLLISION_LAYER, 1));
        m_retroAnimationMapper.Add(ECarAnimation.CollisionLeft,
            new CarAnimationInfo(RETRO_COLLISION_LEFT, COLLISION_LAYER, 1));
        m_retroAnimationMapper.Add(ECarAnimation.CollisionRight,
            new CarAnimationInfo(RETRO_COLLISION_RIGHT, COLLISION_LAYER, 1));
        m_retroAnimationMapper.Add(ECarAnimation.DriftStartLeft,
            new CarAnimationInfo(DRIFT_START_LEFT, DRIFT_LAYER, 1));
        m_retroAnimationMapper.Add(ECarAnimation.DriftStartRight,
            new CarAnimationInfo(DRIFT_START_RIGHT, DRIFT_LAYER, 1));
        m_retroAnimationMapper.Add(ECarAnimation.SelectCar, new CarAnimationInfo(SELECT_CAR, SELECT_LAYER, 1));
        m_retroAnimationMapper.Add(ECarAnimation.ShakeStrong,
            new CarAnimationInfo(SHAKE_STRONG, SHAKE_STRONG_LAYER, 1));
        m_retroAnimationMapper.Add(ECarAnimation.ShakeMedium,
            new CarAnimationInfo(SHAKE_MEDIUM, SHAKE_MEDIUM_LAYER, 1));
        m_retroAnimationMapper.Add(ECarAnimation.ShakeWeak, new CarAnimationInfo(SHAKE_WEAK, SHAKE_WEAK_LAYER, 1));
        m_retroAnimationMapper.Add(ECarAnimation.PropStrongLeft,
            new CarAnimationInfo(PROP_STRONG_LEFT_RETRO, PROP_STRONG_LAYER, 1));
        m_retroAnimationMapper.Add(ECarAnimation.PropStrongRight,
            new CarAnimationInfo(PROP_STRONG_RIGHT_RETRO, PROP_STRONG_LAYER, 1));
        m_retroAnimationMapper.Add(ECarAnimation.PropMediumLeft,
            new CarAnimationInfo(PROP_MEDIUM_LEFT_RETRO, PROP_MEDIUM_LAYER, 1));
        m_retroAnimationMapper.Add(ECarAnimation.PropMediumRight,
            new CarAnimationInfo(PROP_MEDIUM_RIGHT_RETRO, PROP_MEDIUM_LAYER, 1));
        m_retroAnimationMapper.Add(ECarAnimation.PropWeakLeft,
            new CarAnimationInfo(PROP_WEAK_LEFT_RETRO, PROP_WEAK_LAYER, 1));
        m_retroAnimationMapper.Add(ECarAnimation.PropWeakRight,
            new CarAnimationInfo(PROP_WEAK_RIGHT_RETRO, PROP_WEAK_LAYER, 1));

        m_retroAnimationMapper.Add(ECarAnimation.Idle, new CarAnimationInfo("Idle", 0, 1));
        m_retroAnimationMapper.Add(ECarAnimation.StartFail, new CarAnimationInfo(START_FAIL, COLLISION_LAYER, 1));
    }

    /// <summary>
    /// Static constructor.
    /// </summary>
    static CarAnimationController()
    {
        // Runs before any instance is created, so both tables exist before Awake reads them.
        CreateAnimationMap();
        CreateRetroAnimationMap();
    }

    /// <summary>
    /// Called when owner gameObject awakes.
    /// </summary>
    private void Awake()
    {
        m_animation = GetComponent<Animation>();
        // Without an Animation the component removes itself and returns, so the state maps and the
        // pause listener are never set up.
        if (m_animation == null)
        {
            Debug.LogWarning("[CarAnimationController] GameObject does not contain an Animation.", gameObject);
            Destroy(this);
            return;
        }

        m_stateMapper = new Dictionary<ECarAnimation, AnimationState>();
        m_retroStateMapper = new Dictionary<ECarAnimation, AnimationState>();
        _stateNames = new Dictionary<AnimationState, string>();

        // Each value is resolved in both tables, and the settings are applied to every clip found.
        // A clip shared by both tables is configured twice with the same values.
        foreach (var animation in ECarAnimation.GetValues())
        {
            var info = m_animationMapper[animation];
            // A clip missing from the Animation gives a null state. It is still stored, so Play,
            // Stop and IsPlaying skip it.
            var stateAnimation = m_animation[info.AnimationName];
            if (stateAnimation != null)
            {
                stateAnimation.layer = info.Layer;
                stateAnimation.weight = info.Weight;
                stateAnimation.blendMode = AnimationBlendMode.Blend;

                // Names are keyed by state so that Play and Stop can pass the clip name back to
                // the Animation component.
                _stateNames[stateAnimation] = stateAnimation.name;
            }

            m_stateMapper[animation] = stateAnimation;
            
            info = m_retroAnimationMapper[animation];
            stateAnimation = m_animation[info.AnimationName];
            if (stateAnimation != null)
            {
                stateAnimation.layer = info.Layer;
                stateAnimation.weight = info.Weight;
                stateAnimation.blendMode = AnimationBlendMode.Blend;

                _stateNames[stateAnimation] = stateAnimation.name;
            }
            
            m_retroStateMapper[animation] = stateAnimation;
        }

        // Set on the backing property, bypassing the setter's layer check. The pause listener
        // added next is removed in OnDestroy.
        _currentAnimation = ECarAnimation.Idle;
        TimeManager.AddPauseListener(OnPause);
    }

    void Start()
    {
        _isRetroModeEnabled =
            UserProfilePersistence.Instance.IsExtraUnlockableEnabled(ExtraUnlockable.RetroMode);
    }

    /// <summary>
    /// Called when owner gameObject is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        TimeManager.RemovePauseListener(OnPause);
    }

    /// <summary>
    /// Pausing sets every state's speed to 0, and resuming sets it to Time.timeScale, for example
    /// 0.5 under half-speed time.
    /// </summary>
    public void OnPause(bool p_paused)
    {
        float speed = p_paused ? 0 : Time.timeScale;

        foreach (AnimationState state in m_animation)
        {
            state.speed = speed;
        }
    }

    /// <summary>
    /// Enables current controller.
    /// </summary>
    public void Enable(bool p_enable = true)
    {
        // Switches the whole Animation component on or off; states and CurrentAnimation are left
        // as they are.
        m_animation.enabled = p_enable;
    }

    /// <summary>
    /// Disables current controller.
    /// </summary>
    public void Disable()
    {
        Enable(false);
    }

    /// <summary>
    /// Plays the specified animation.
    /// </summary>
    public void Play(ECarAnimation p_animation)
    {
        
        AnimationState stateAnimation;
        // Chooses the retro or normal state by the flag read in Start. A null state, from a clip
        // missing on the Animation, makes the call do nothing, CurrentAnimation included.
        if(_isRetroModeEnabled)
            stateAnimation = m_retroStateMapper[p_animation];
        else
            stateAnimation = m_stateMapper[p_animation];

        if (stateAnimation != null)
        {
            // CrossFade over 0.1 s in its default mode, which stops other clips on the same layer
            // as they fade out.
            m_animation.CrossFade(_stateNames[stateAnimation], 0.1f);

            CurrentAnimation = p_animation;
        }
    }

    /// <summary>
    /// Override plays the specified animation.
    /// </summary>
    public void OverridePlay(ECarAnimation p_animation)
    {
        // Stopping both variants first rewinds the clip, so the crossfade restarts it from its
        // first frame.
        Stop(p_animation);
        StopRetro(p_animation);
        Play(p_animation);
    }

    public void StopAll()
    {
        // After Stop every state is disabled, so IsPlaying is false for the current value and the
        // setter accepts Idle.
        m_animation.Stop();
        CurrentAnimation = ECarAnimation.Idle;
    }

    /// <summary>
    /// Stops the specified animation.
    /// </summary>
    public void Stop(ECarAnimation p_animation)
    {
        // Uses only the normal table; StopRetro stops a retro clip, and Stop also stops clips the
        // tables share. Idle is taken only if the setter allows it. For example, stopping
        // ShakeWeak while PropWeakLeft (layer 3) plays keeps PropWeakLeft current.
        AnimationState stateAnimation = m_stateMapper[p_animation];
        if (stateAnimation != null)
        {
            m_animation.Stop(_stateNames[stateAnimation]);
            CurrentAnimation = ECarAnimation.Idle;
        }
    }
    
    /// <summary>
    /// Stops the specified Retro Mode animation.
    /// </summary>
    public void StopRetro(ECarAnimation p_animation)
    {
        AnimationState stateAnimation = m_retroStateMapper[p_animation];
        if (stateAnimation != null)
        {
            m_animation.Stop(_stateNames[stateAnimation]);
            CurrentAnimation = ECarAnimation.Idle;
        }
    }

    /// <summary>
    /// Determines whether animation is playing.
    /// </summary>
    public bool IsPlaying(ECarAnimation p_animation)
    {
        // Checks both tables, so the answer does not depend on retro mode; a missing clip counts
        // as not playing.
        AnimationState stateAnimation = m_stateMapper[p_animation];
        AnimationState retroStateAnimation = m_retroStateMapper[p_animation];
        return (stateAnimation != null && stateAnimation.enabled)
            || (retroStateAnimation != null && retroStateAnimation.enabled);
    }

    /// <summary>
    /// Determines whether one of the animation is playing.
    /// </summary>
    public bool IsPlayingOneOf(params ECarAnimation[] p_animations)
    {
        // Queries every value with no early exit; an empty list gives false.
        bool oneIsPlaying = false;
        for (int i = 0; i < p_animations.Length; i++)
        {
            oneIsPlaying |= IsPlaying(p_animations[i]);
        }

        return oneIsPlaying;
    }
}
