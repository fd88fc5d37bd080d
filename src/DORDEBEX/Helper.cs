namespace DORDEBEX
{
    public static class Helper
    {
    }
}
