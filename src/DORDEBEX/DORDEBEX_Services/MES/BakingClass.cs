namespace DORDEBEX_Services
{
    public class BakingClass
    {
    }
}
