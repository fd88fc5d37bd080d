/*
 * Task state values: Create is 0 and WaitStockOut is 1.
 */
namespace DORDEBEX_Common
{
    public enum TaskState
    {
        Create,
        WaitStockOut,
    }
}
