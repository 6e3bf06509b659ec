/*
 * A scene-level singleton that holds inspector-assigned race assets and hands them out through
 * read-only properties: player and enemy car data, collision and nitro settings, car, ghost and UI
 * prefabs, minimap markers and collision particles. Awake registers the first instance in the
 * static Instance and removes this component from any later duplicate. OnDestroy clears the
 * reference only for the registered instance. Because of ExecuteInEditMode the registration also
 * happens in the editor, while particle pooling is limited to play mode.
 */
using System;

using UnityEngine;


[ExecuteInEditMode]
public class ResourceMapper : MonoBehaviour {
    /// <summary>
    /// Null until an instance's Awake runs and again after that instance is destroyed; reading it
    /// outside that span gives null.
    /// </summary>
    public static ResourceMapper Instance;

	[Header("Player")]
    [SerializeField] [CarModel] private GameObject m_playerStartingCar;
    [SerializeField] private CarData m_basePlayerData;
    [SerializeField] private CarMotorSoundsDataList m_motorSoundsData;
    [SerializeField] private DriftFrictionData m_driftFrictionData;
    [SerializeField] private SlopeEngineData m_baseSlopeEngineData;
    [SerializeField] private CollisionData m_playerCollisionData;
    [SerializeField] private Transform m_anotherPlayerCarPrefab;
    [SerializeField] private Transform m_ghostCarPrefab;
    [SerializeField] private GameObject m_carUI;
    [SerializeField] private GameObject m_carBoostEffect;
    [SerializeField] private Material m_noFuelMaterial;

	[Header("Enemies")]
    [SerializeField] private Transform m_enemyCarPrefab;
	[SerializeField] private GameObject m_enemyDebugPrefab;
    [SerializeField] private CollisionData m_enemyCollisionData;
    [SerializeField] private NitroEngineData m_enemyNitroData;

	[Header("General")]
    [SerializeField] private CarModelDataList m_carModelList;
    [SerializeField] private NitroEngineData m_basicNitroData;
    [SerializeField] private GameObject m_imageFlasherPrefab;
    [SerializeField] private GameObject m_creditsPrefab;
    [SerializeField] private MinimapPrefabList m_minimapPrefabs;
    [SerializeField] private ParticlePrefabs m_particlePrefabs;

    public CarData BasePlayerData { get { return m_basePlayerData; } }

    public CarMotorSoundsDataList MotorSoundsData { get { return m_motorSoundsData; } }

	public GameObject PlayerStartingCar { get { return m_playerStartingCar; } }

    public Transform EnemyCarPrefab { get { return m_enemyCarPrefab; } }

    public Transform AnotherPlayerCarPrefab { get { return m_anotherPlayerCarPrefab; } }

    public Transform GhostCarPrefab { get { return m_ghostCarPrefab; } }

    public GameObject CarUI { get { return m_carUI; } }

    public GameObject CarBoostEffect { get { return m_carBoostEffect; } }

    public Material NoFuelMaterial { get { return m_noFuelMaterial; } }

    public CarModelDataList CarModelList { get { return m_carModelList; } }

    public NitroEngineData BaseNitroData { get { return m_basicNitroData; } }

    public NitroEngineData EnemyNitroData { get { return m_enemyNitroData; } }

    public SlopeEngineData BaseSlopeEngineData { get { return m_baseSlopeEngineData; } }

    public DriftFrictionData DriftFrictionData { get { return m_driftFrictionData; } }

	public MinimapPrefabList MinimapPrefabs { get { return m_minimapPrefabs; } }

	/// <summary>
	/// Serialized so the inspector edits its fields inline; since it is a struct, MinimapPrefabs
	/// returns a copy, and changing that copy leaves the stored value as it is.
	/// </summary>
	[Serializable]
	public struct MinimapPrefabList {
		public GameObject PlayerBluePrefab;
		public GameObject PlayerRedPrefab;
		public GameObject PlayerGreenPrefab;
		public GameObject PlayerPurplePrefab;
		public GameObject EnemyPrefab;
		public GameObject GasPrefab;
		public GameObject FirstPlacePrefab;
		public GameObject GhostPrefab;
	}

	/// <summary>
	/// Unlike the private fields above, these are public and can be reassigned by any caller at
	/// runtime.
	/// </summary>
	[Header("Coin replacements")]
	public GameObject OriginalCoinPrefab;
	public GameObject BoostCoinPrefab;
	public GameObject GoldenCoinPrefab;

	public GameObject EnemyDebugInfoPrefab { get { return m_enemyDebugPrefab; } }

	public GameObject ImageFlasherPrefab                    { get { return m_imageFlasherPrefab; } }

    public CollisionData PlayerCollisionData                { get { return m_playerCollisionData; } }

    public CollisionData EnemyCollisionData                 { get { return m_enemyCollisionData; } }

    public ResourceMapper.ParticlePrefabs Particles { get {return m_particlePrefabs;} } 

    private void Awake() {
        if (Instance != null && Instance != this) {
            // Destroy(this) removes only this component; the duplicate's GameObject and its other
            // components remain.
            Destroy(this);
            return;
        }

        Instance = this;

		if(Application.isPlaying) {
        	// Pools are created only by the registered instance, and only in play mode, each with
        	// the argument 5.
        	m_particlePrefabs.FrontalCollisionParticle.CreatePool(5);
        	m_particlePrefabs.LateralCollisionParticle.CreatePool(5);
		}
    }

    private void OnDestroy() {
        // Without this check, a duplicate removed in Awake would null out the live instance's
        // reference when it is destroyed.
        if (Instance == this) {
            Instance = null;
        }
    }

    [Serializable]
    public struct ParticlePrefabs {
        public GameObject FrontalCollisionParticle;
        public GameObject LateralCollisionParticle;
    }
}
