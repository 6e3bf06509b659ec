/*
 * Plain helper, not a component, for the nitro Animation at root/sub_root/nitro under a car model.
 * InitNitroAnimation must run first and, for enemies, appends _enemies to the in and out clip
 * names. GetNitroOn returns the last value given to SetNitroOn.
 */
using UnityEngine;

public class NitroAnimationController
{
    private Animation m_animation;
    private const string m_nitroSmokeName = "nitro_smoke";
    private string m_nitroInName = "nitro_in";
    private string m_nitroOutName = "nitro_out";
    private float m_nitroSmokeDelay = 0.5f;
    private float m_lastNitroStop = 0;
    private bool _isNitroOn;

    public NitroAnimationController()
    {
    }

    public void InitNitroAnimation(Transform p_model, bool p_isEnemy)
    {
        Transform t_transform = p_model.Find("root/sub_root/nitro");
        m_animation = t_transform.GetComponent<Animation>();

        if (p_isEnemy)
        {
            m_nitroInName += "_enemies";
            m_nitroOutName += "_enemies";
        }
    }

    public void SetNitroOn(bool p_on)
    {
        _isNitroOn = p_on;
        if (p_on)
            m_animation.Play(m_nitroInName);
        else
            m_animation.Play(m_nitroOutName);
    }

    public void SetNitroSmoke()
    {
        // Stops all clips at most once per 0.5 s of level time: calls at 1.0, 1.3 and 1.6 s stop
        // at 1.0 and 1.6 only.
        if (Time.timeSinceLevelLoad - m_lastNitroStop >= m_nitroSmokeDelay)
        {
            m_animation.Stop();
            m_lastNitroStop = Time.timeSinceLevelLoad;
        }

        m_animation.Play(m_nitroSmokeName);
    }

    public bool GetNitroOn()
    {
        return _isNitroOn;
    }
}
