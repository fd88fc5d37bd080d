/*
 * Declares an empty conveyor line class with no members.
 */
namespace TORVOBEX.EquipBaseInfo
{
    public class ConveyorLineInfo
    {
    }
}
