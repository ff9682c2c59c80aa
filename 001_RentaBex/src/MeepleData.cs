
/// <summary>
/// One meeple in play: who owns it (null for neutral figures), its type, the slot it stands on and
/// the object that shows it.
/// </summary>
public class MeepleData
{
    public CarcPlayer Owner { get; set; }
    public EMeepleType MeepleType { get; set; }
    public MeepleSlot MeepleSlot { get; set; }

    private Meeple m_MeepleObject;

    /// <summary> The object that shows this meeple; it takes the meeple's type. </summary>
    public Meeple MeepleObject
    {
        get { return m_MeepleObject; }
        set
        {
            m_MeepleObject = value;
            if (m_MeepleObject != null)
            {
                m_MeepleObject.MeepleType = MeepleType;
            }
        }
    }

    public MeepleData()
    {
    }

    public MeepleData(CarcPlayer aOwner, EMeepleType aMeepleType, Meeple aMeepleObject)
    {
        Owner = aOwner;
        MeepleType = aMeepleType;
        MeepleObject = aMeepleObject;
    }

    public override string ToString()
    {
        return "MeepleData{" + MeepleType + "}";
    }
}
