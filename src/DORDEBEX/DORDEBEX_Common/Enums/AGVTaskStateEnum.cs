/*
 * Ten AGV task state names, numbered 0 to 9 in declaration order, so inserting a member shifts
 * every later value.
 */
namespace DORDEBEX_Common
{
    public enum AGVTaskStateEnum
    {
        Complete,
        Create,
        Execute,
        Executing,
        ExecutingEnd,
        FinishedEnd,
        FinishedStart,
        NoStart,
        WaitForAgvHandle,
        WaitLoading,
    }
}
