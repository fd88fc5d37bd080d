namespace DORDEBEX_Services
{
    public static class MESAPIInvoke
    {
    }
}
