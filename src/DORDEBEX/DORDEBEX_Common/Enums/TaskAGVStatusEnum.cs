/*
 * Two AGV task status values: Create is 0 and WaitStockOut is 1.
 */
namespace DORDEBEX_Common
{
    public enum TaskAGVStatusEnum
    {
        Create,
        WaitStockOut,
    }
}
