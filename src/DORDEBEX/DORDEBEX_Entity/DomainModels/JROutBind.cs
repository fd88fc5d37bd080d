using System;

namespace DORDEBEX_Entity.DomainModels
{
    public class JROutBind
    {
    }
}
