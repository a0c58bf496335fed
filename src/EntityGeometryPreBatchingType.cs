/*
 * Whether entity geometry is pre-batched, and whether the entity then stays.
 */
namespace TE
{
    public enum EntityGeometryPreBatchingType : byte
    {
        DontBatch,
        RemoveEntityAndBatch,
        LeaveEntityAndBatch
    }
}
