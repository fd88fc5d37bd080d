/*
 * Equipment state values: Normal is 0 and Stop is 1.
 */
namespace DORDEBEX_Common
{
    public enum EquipmentState
    {
        Normal,
        Stop,
    }
}
