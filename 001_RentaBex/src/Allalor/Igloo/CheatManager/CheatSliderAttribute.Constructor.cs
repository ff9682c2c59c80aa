/*
 * Constructor of the partial slider cheat attribute: passes category and title to the base, stores
 * the slider minimum, maximum, start value and percent flag, and sets the order.
 */
namespace Allalor.Igloo.CheatManager
{
    public partial class CheatSliderAttribute
    {
        public CheatSliderAttribute(string aCategory, string aTitle, float aMinSlider, float aMaxSlider, float aDefaultValue, bool aUsePercent, int aOrder = 0)
            : base(aCategory, aTitle)
        {
            minSlider = aMinSlider;
            maxSlider = aMaxSlider;
            defaultValue = aDefaultValue;
            usePercent = aUsePercent;
            order = aOrder;
        }
    }
}
