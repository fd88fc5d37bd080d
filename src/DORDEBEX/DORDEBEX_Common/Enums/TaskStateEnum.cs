/*
 * Task state enum with a single member, Create, value 0.
 */
namespace DORDEBEX_Common
{
    public enum TaskStateEnum
    {
        Create,
    }
}
