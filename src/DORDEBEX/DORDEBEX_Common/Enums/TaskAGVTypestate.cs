/*
 * Two AGV task states: Create is 0 and WaitStockOut is 1.
 */
namespace DORDEBEX_Common
{
    public enum TaskAGVTypestate
    {
        Create,
        WaitStockOut,
    }
}
