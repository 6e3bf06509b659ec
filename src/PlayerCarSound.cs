/*
 * Adds and initializes the engine, tire, hit and nitro sound components for a PlayerCar on this
 * GameObject, once per instance. When game results are shown it stops the engine and tire fade
 * layers. On destroy it unsubscribes from the game, detaches the hit and nitro listeners and
 * destroys all four components.
 */
using UnityEngine;

public class PlayerCarSound : MonoBehaviour
{

    private PlayerEngineSound m_engine;
    private PlayerCarTireSound m_tires;
    private PlayerCarHitSound m_hit;
    private PlayerCarNitroSound m_nitro;
    private bool m_init;

    public PlayerEngineSound EngineSound { get { return m_engine; } }

    public void Initialize(PlayerCar p_car)
    {
        // Guards against a second call adding another set of components and another results
        // subscription.
        if (m_init) return;
        m_engine = gameObject.AddComponent<PlayerEngineSound>();
        m_engine.Initialize(p_car);

        m_tires = gameObject.AddComponent<PlayerCarTireSound>();
        m_tires.Initialize(p_car);
        
        m_hit = gameObject.AddComponent<PlayerCarHitSound>();
        m_hit.Initialize(p_car);

        m_nitro = gameObject.AddComponent<PlayerCarNitroSound>();
        m_nitro.Initialize(p_car);


        m_init = true;
        RRApplication.Instance.Game.onResultsShown += HandleGameFinish;

    }

    private void HandleGameFinish()
    {
        m_engine.StopAllSources();
        m_tires.StopAllSources();
    }

    void Update()
    {
        if (!m_init) return;

    }

    void OnDestroy()
    {
        // Unsubscribes only when Initialize subscribed and the application and game objects are
        // still present.
        if (m_init && RRApplication.Instance != null && RRApplication.Instance.Game != null)
            RRApplication.Instance.Game.onResultsShown -= HandleGameFinish;
        if (m_engine != null)
            Destroy(m_engine);
        if (m_tires != null)
            Destroy(m_tires);
        if(m_hit != null){
            m_hit.RemoveListeners();
            Destroy(m_hit);
        }
        if(m_nitro != null){
            m_nitro.RemoveListeners();
            Destroy(m_nitro);
        }
    }

}
