using System;

namespace DORDEBEX_Entity.DomainModels
{
    public class bill_group_stock
    {
    }
}
