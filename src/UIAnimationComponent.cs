/*
 * Plays named clips of the GameObject's Animation component forward or backward at 1x or 2x speed.
 * After a clip it can either deactivate the object or send an EventTrigger submit once playback
 * stops. Those follow-ups run as coroutines started by name that poll Animation.isPlaying every
 * frame, and they share the m_coroutineRunning flag. OnEnable invokes a serialized event when
 * play-on-enable is set.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class UIAnimationComponent : MonoBehaviour {

    [SerializeField]
    private bool                                            m_playOnEnable = false;

    [SerializeField]
    private UnityEvent											m_runEvent = null;

    private Animation                                            m_animation = null;
    /// <summary>
    /// Fetched lazily, so calls that arrive before Awake still find the component.
    /// </summary>
    private Animation                                           AnimationRef
    {
        get
        {
            if (m_animation == null)
            {
                m_animation = gameObject.GetComponent<Animation>();
            }
            return m_animation;
        }
    }

    /// <summary>
    /// Shared by both coroutines: it is set true when either starts and false when either finishes.
    /// </summary>
    private bool                                            m_coroutineRunning = false;

	void Awake () {
        m_animation = gameObject.GetComponent<Animation>();
    }

    void OnEnable()
    {
        // Only the serialized event runs here; no clip is played directly.
        if (m_playOnEnable)
            if (m_runEvent != null)
                m_runEvent.Invoke();
    }

    public void PlayForward1x(string p_clipName)
    {
        AnimationRef[p_clipName].speed = 1f;
        AnimationRef.Rewind(p_clipName);
        AnimationRef.Play(p_clipName);
    }

    public void PlayForward2x(string p_clipName)
    {
        AnimationRef[p_clipName].speed = 2f;
        AnimationRef.Rewind(p_clipName);
        AnimationRef.Play(p_clipName);
    }

    public void PlayBackward1x(string p_clipName)
    {
        // Backward play starts from the clip end (normalized time 1) with a negative speed, so no
        // Rewind is needed.
        AnimationRef[p_clipName].normalizedTime = 1f;
        AnimationRef[p_clipName].speed = -1f;
        AnimationRef.Play(p_clipName);
    }

    public void PlayBackward2x(string p_clipName)
    {
        AnimationRef[p_clipName].normalizedTime = 1f;
        AnimationRef[p_clipName].speed = -2f;
        AnimationRef.Play(p_clipName);
    }

    public void PlayForward1xAndDeactivate(string p_clipName)
    {
        AnimationRef[p_clipName].speed = 1f;
        AnimationRef.Rewind(p_clipName);
        AnimationRef.Play(p_clipName);

        RunDeactivationCoroutine();
    }

    public void PlayForward2xAndDeactivate(string p_clipName)
    {
        AnimationRef[p_clipName].speed = 2f;
        AnimationRef.Rewind(p_clipName);
        AnimationRef.Play(p_clipName);

        RunDeactivationCoroutine();
    }

    public void PlayBackward1xAndDeactivate(string p_clipName)
    {
        AnimationRef[p_clipName].normalizedTime = 1f;
        AnimationRef[p_clipName].speed = -1f;
        AnimationRef.Play(p_clipName);

        RunDeactivationCoroutine();
    }

    public void PlayBackward2xAndDeactivate(string p_clipName)
    {
        AnimationRef[p_clipName].normalizedTime = 1f;
        AnimationRef[p_clipName].speed = -2f;
        AnimationRef.Play(p_clipName);

        RunDeactivationCoroutine();
    }

    public void PlayForward1xAndSubmit(string p_clipName)
    {
        AnimationRef[p_clipName].speed = 1f;
        AnimationRef.Rewind(p_clipName);
        AnimationRef.Play(p_clipName);

        RunSubmitCoroutine();
    }

    public void PlayForward2xAndSubmit(string p_clipName)
    {
        AnimationRef[p_clipName].speed = 2f;
        AnimationRef.Rewind(p_clipName);
        AnimationRef.Play(p_clipName);

        RunSubmitCoroutine();
    }

    public void PlayBackward1xAndSubmit(string p_clipName)
    {
        AnimationRef[p_clipName].normalizedTime = 1f;
        AnimationRef[p_clipName].speed = -1f;
        AnimationRef.Play(p_clipName);

        RunSubmitCoroutine();
    }

    public void PlayBackward2xAndSubmit(string p_clipName)
    {
        AnimationRef[p_clipName].normalizedTime = 1f;
        AnimationRef[p_clipName].speed = -2f;
        AnimationRef.Play(p_clipName);

        RunSubmitCoroutine();
    }

    public void PlayForward2xAndStopDeactivation(string p_clipName)
    {
        AnimationRef[p_clipName].speed = 2f;
        AnimationRef.Rewind(p_clipName);
        AnimationRef.Play(p_clipName);

        // Cancels any pending deactivation, so the object stays active after this clip.
        StopDeactivationCoroutine();
    }

    public void StopAnimation(string p_clipName)
    {
        AnimationRef.Stop(p_clipName);
    }

    private void StopDeactivationCoroutine()
    {
        if (m_coroutineRunning)
        {
            // Stopping by name matches the name-based StartCoroutine calls in this class.
            StopCoroutine("DeactivateAfterAnimation");
            m_coroutineRunning = false;
        }
    }

    private void RunDeactivationCoroutine()
    {
        if (!m_coroutineRunning)
        {
            StopCoroutine("DeactivateAfterAnimation");
        }

        // A coroutine cannot start on an inactive or disabled component, so nothing is scheduled
        // in that case.
        if (isActiveAndEnabled)
            StartCoroutine("DeactivateAfterAnimation");
    }

    private IEnumerator DeactivateAfterAnimation()
    {
        m_coroutineRunning = true;

        do
        {
            // Waits at least one frame before checking. isPlaying is true while any clip on the
            // component plays, not just the one requested.
            yield return null;
        } while (AnimationRef.isPlaying);

        gameObject.SetActive(false);

        m_coroutineRunning = false;
    }
    
    private void RunSubmitCoroutine()
    {
        // Stops an earlier pending submit before starting a new one.
        if (m_coroutineRunning)
        {
            StopCoroutine("SubmitAfterAnimation");
        }

        if (isActiveAndEnabled)
            StartCoroutine("SubmitAfterAnimation");
    }

    private IEnumerator SubmitAfterAnimation()
    {
        m_coroutineRunning = true;

        do
        {
            yield return null;
        } while (AnimationRef.isPlaying);

        EventTrigger trigger = gameObject.GetComponent<EventTrigger>();
        if (trigger != null)
        {
            // OnSubmit is called with null event data, so handlers must not rely on it.
            trigger.OnSubmit(null);
        }
        else
        {
            Debug.LogError("Error: target script for submit doesn't have an EventTrigger component.");
        }

        m_coroutineRunning = false;
    }
}
