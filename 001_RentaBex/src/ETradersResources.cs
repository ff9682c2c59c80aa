
/// <summary>
/// The goods of the Traders and Builders. None follows the goods, so their values run from 0 and
/// None is their number.
/// </summary>
public enum ETradersResources
{
    Wine,
    Grain,
    Cloth,
    None,
}
