using System;

namespace DORDEBEX_Entity.DomainModels
{
    public class base_ware_location
    {
    }
}
