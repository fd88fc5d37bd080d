using System;

namespace DORDEBEX_Entity.DomainModels
{
    public class bill_pda_groupdisk
    {
    }
}
