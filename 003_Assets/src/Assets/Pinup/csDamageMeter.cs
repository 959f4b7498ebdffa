/// <summary>
/// Pairs a source RID with an impact amount, both set on construction.
/// </summary>
public class csDamageMeter
{
    public csDamageMeter(int RID, float fImpact)
    {
        this.RID = RID;
        this.fImpact = fImpact;
    }
    public int RID;
    public float fImpact;
}
