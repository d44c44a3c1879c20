/*
 * Proxy letting GameObjects author a SimpleMeshRenderingData shared component.
 */
using Unity.Entities;

namespace DataOrientedDataHolder
{
    public class SimpleMeshRenderingDataWrapper : SharedComponentDataProxy<SimpleMeshRenderingData>
    {
    }
}
