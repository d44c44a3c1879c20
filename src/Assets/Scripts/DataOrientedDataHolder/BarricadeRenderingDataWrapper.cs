/*
 * Proxy letting GameObjects author a BarricadeRenderingData shared component.
 */
using Unity.Entities;

public class BarricadeRenderingDataWrapper : SharedComponentDataProxy<BarricadeRenderingData>
{
}
