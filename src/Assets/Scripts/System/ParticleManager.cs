using UnityEngine;
using System.Collections.Generic;

public class ParticleManager : MonoBehaviour
{
    #region Singleton
    [HideInInspector]
    public static ParticleManager Instance;


    private void Awake()
    {
        Instance = this;
    }
    #endregion

    public GameObject BloodPrefab;
    public GameObject MuzzleflashSmallPrefab;
    public GameObject DustSmallPrefab;
    public GameObject BarricadeDust2x2Prefab;
    public GameObject RocketExplosionPrefab;

    private Stack<FXParticle> _bloodFXPool;
    private int _nbMaxBlood = 200;

    private Stack<FXParticle> _muzzleSmallFXPool;
    private int _nbMaxMuzzleSmall = 200;

    private Stack<FXParticle> _dustSmallPool;
    private int _nbMaxDustSmall = 200;

    private Stack<FXParticle> _barricadeDust2x2Pool;
    /// <summary>
    /// This pool holds 100 while the others hold 200, so Init creates 900 objects in all.
    /// </summary>
    private int _nbBarricadeDust2x2 = 100;

    private Stack<FXParticle> _rocketPool;
    private int _nbRocket = 200;

    private void Start()
    {
        // Pools are filled in Start, not Awake, so spawn requests made before then find no pool
        // and do nothing.
        Init();
    }

    /// <summary>
    /// Spawn the desired Particle
    /// </summary>
    /// <param name="type">Wich kind of FX Particle</param>
    /// <param name="position">Where To Spawn</param>
    /// <param name="forward">Facing Direction</param>
    /// <param name="startDelay">If we want start Delay</param>
    public void InstantiateParticleFX(ParticleFXType type, Vector3 position, Vector3 forward, float startDelay = 0f)
    {
        Stack<FXParticle> currentPool = GetPoolFromType(type);

        // An unmapped type or an empty pool drops the request silently, so at most the pool size
        // of each effect is visible at once.
        if (currentPool != null && currentPool.Count > 0)
        {
            FXParticle fX = currentPool.Pop();

            fX.transform.position = position;
            fX.transform.rotation = Quaternion.LookRotation(forward);
            fX.StartDelay = startDelay;

            // Placement and delay are set before activation so they are already in place when the
            // object turns on.
            fX.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Return a Particle FX into the right Pool
    /// </summary>
    /// <param name="particle"></param>
    public void ReputParticleFXInPool(FXParticle particle)
    {
        // The type must be one of the five pooled ones; any other yields a null pool and Push
        // throws.
        Stack<FXParticle> currentPool = GetPoolFromType(particle.FXType);

        // Deactivated before going back so every pooled object stays inactive, as InitPool leaves
        // them.
        particle.gameObject.SetActive(false);
        currentPool.Push(particle);
    }

    /// <summary>
    /// At the start get all Particles FX Prefabs and reference them into our Pools
    /// </summary>
    private void Init()
    {
        _bloodFXPool = new Stack<FXParticle>();
        InitPool(BloodPrefab, _bloodFXPool, _nbMaxBlood);

        _muzzleSmallFXPool = new Stack<FXParticle>();
        InitPool(MuzzleflashSmallPrefab, _muzzleSmallFXPool, _nbMaxMuzzleSmall);

        _dustSmallPool = new Stack<FXParticle>();
        InitPool(DustSmallPrefab, _dustSmallPool, _nbMaxDustSmall);

        _barricadeDust2x2Pool = new Stack<FXParticle>();
        InitPool(BarricadeDust2x2Prefab, _barricadeDust2x2Pool, _nbBarricadeDust2x2);

        _rocketPool = new Stack<FXParticle>();
        InitPool(RocketExplosionPrefab, _rocketPool, _nbRocket);
    }

    /// <summary>
    /// Use to Init a pool with a prefab
    /// </summary>
    /// <param name="prefab"> prefab we will instantiate </param>
    /// <param name="pool"> pool in wich we gonna push the fx </param>
    /// <param name="nbMaxParticles"> How many max particles of this type we can have at the same time </param>
    private void InitPool(GameObject prefab, Stack<FXParticle> pool, int nbMaxParticles)
    {
        FXParticle fx;

        for (int i = 0; i < nbMaxParticles; i++)
        {
            // The prefab must carry an FXParticle, or the next line throws. Instances are parented
            // under this manager.
            fx = Instantiate(prefab, transform).GetComponent<FXParticle>();
            fx.gameObject.SetActive(false);

            pool.Push(fx);
        }
    }

    /// <summary>
    /// Return the right pool wich correspond to the right particle
    /// </summary>
    /// <param name="type"></param>
    private Stack<FXParticle> GetPoolFromType(ParticleFXType type)
    {
        Stack<FXParticle> fXPool = null;

        switch (type)
        {
            case ParticleFXType.Blood:
                fXPool = _bloodFXPool;
                break;

            case ParticleFXType.Muzzleflash_Small:
                fXPool = _muzzleSmallFXPool;
                break;

            case ParticleFXType.Dust_Small:
                fXPool = _dustSmallPool;
                break;

            case ParticleFXType.Barricade_Dust_2x2:
                fXPool = _barricadeDust2x2Pool;
                break;

            case ParticleFXType.Rocket_Explosion:
                fXPool = _rocketPool;
                break;
        }

        return fXPool;
    }

}
