/*
 * AGV work type enum with one member, Car, value 0.
 */
namespace DORDEBEX_Common
{
    public enum AGVWorkTypeEnum
    {
        Car,
    }
}
