namespace DORDEBEX_Services
{
    public class MESback
    {
    }
}
