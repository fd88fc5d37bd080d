/*
 * Task status values: Create is 0, WaitBind is 1 and WaitStockOut is 2.
 */
namespace DORDEBEX_Common
{
    public enum TaskStatusEnum
    {
        Create,
        WaitBind,
        WaitStockOut,
    }
}
