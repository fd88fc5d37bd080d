/*
 * Seven operation kinds, numbered 0 to 6 in declaration order.
 */
namespace DORDEBEX_Common
{
    public enum OperateType
    {
        Cancel,
        Completed,
        Create,
        Delete,
        Error,
        Finshed,
        Replace,
    }
}
