using Unity.Entities;

/// <summary>The index of a target in the collision matrix.</summary>
public struct TargetDamageBufferElement : IBufferElementData
{
    public int Value;

    public static implicit operator int(TargetDamageBufferElement element) => element.Value;
    public static implicit operator TargetDamageBufferElement(int value) => new TargetDamageBufferElement { Value = value };
}
