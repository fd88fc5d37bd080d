/*
 * Declares an empty stacker class; its imported namespaces are not referenced.
 */
using HslCommunication;
using DORDEBEX_Common;
using DORDEBEX_Entity.DomainModels;
using TORVOBEX.WCSClient;

namespace TORVOBEX.EquipBaseInfo
{
    public class StackBaseInfo
    {
       
    }
}
