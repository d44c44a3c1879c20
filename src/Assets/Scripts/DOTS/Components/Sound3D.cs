/*
 * Plain struct queued into FMODManager.SoundsToPlay; SoundType maps to E_SoundType.
 */
using Unity.Mathematics;

public struct Sound3D
{
    public int SoundType;
    public float3 WorldPosition;
    public int UnitType;
}
