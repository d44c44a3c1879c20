using UnityEngine;

/// <summary>
/// The baked animation clips of one unit type: each clip's length by animation id, and where the attack clip hits.
/// </summary>
public class BakedAnimationsAsset : ScriptableObject
{
    /// <summary>
    /// Fraction of the attack clip, from 0 to 1, at which the hit lands.
    /// </summary>
    public float[] AnimationLengths = { 2f, 1f, 1f, 1.5f };

    public float AttackHitNormalizedTime = 0.5f;
}
