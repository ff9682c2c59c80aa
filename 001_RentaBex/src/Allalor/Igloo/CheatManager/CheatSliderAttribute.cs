/*
 * Declares a cheat attribute for methods or properties, repeatable on one member, that carries a
 * slider's minimum, maximum, default value and a percent flag.
 */
using System;

namespace Allalor.Igloo.CheatManager
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true)]
    public partial class CheatSliderAttribute : CheatAttribute
    {
        /// <summary>
        /// Forwards to another constructor of this partial class, adding a fixed true argument
        /// before the order.
        /// </summary>
        public CheatSliderAttribute(string aCategory, string aTitle, float aMinSlider, float aMaxSlider, float aDefaultValue, int aOrder = 0)
            : this(aCategory, aTitle, aMinSlider, aMaxSlider, aDefaultValue, true, aOrder) { }

        public float MinSlider
        {
            get { return minSlider; }
        }

        public float MaxSlider
        {
            get { return maxSlider; }
        }

        public float DefaultValue
        {
            get { return defaultValue; }
        }

        public bool UsePercent
        {
            get { return usePercent; }
        }

        protected float minSlider;
        protected float maxSlider;
        protected float defaultValue;
        protected bool  usePercent;
    }
}
