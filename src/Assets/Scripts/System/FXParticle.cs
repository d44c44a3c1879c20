using System.Collections;
using UnityEngine;

/// <summary>
/// A pooled particle effect: when enabled it plays after its start delay, then goes back to the ParticleManager's pool.
/// </summary>
public class FXParticle : MonoBehaviour
{
    public ParticleFXType FXType;

    [HideInInspector]
    public float StartDelay;

    private ParticleSystem _particleSystem;

    private void Awake()
    {
        _particleSystem = GetComponent<ParticleSystem>();
    }

    private void OnEnable()
    {
        StartCoroutine(PlayCoroutine());
    }

    private IEnumerator PlayCoroutine()
    {
        yield return new WaitForSeconds(StartDelay);
        _particleSystem.Play();
        yield return new WaitForSeconds(_particleSystem.duration);
        ParticleManager.Instance.ReputParticleFXInPool(this);
    }
}
