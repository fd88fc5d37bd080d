namespace DORDEBEX_Common.CutomerModel
{
    public class ResultMaterstateUp
    {
    }
}
