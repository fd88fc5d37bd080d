/*
 * Supply pallet type with one member, Diaphragm, value 0.
 */
namespace DORDEBEX_Common
{
    public enum SupplyPalletTypeEnum
    {
        Diaphragm,
    }
}
