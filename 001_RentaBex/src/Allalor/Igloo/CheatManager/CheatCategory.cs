using System;

namespace Allalor.Igloo.CheatManager
{
    /// <summary>
    /// Marks a static parameterless bool method as the check that decides whether a whole cheat
    /// category is shown.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CheatCategory : Attribute
    {
        public CheatCategory(string aCategory)
        {
            category = aCategory;
        }

        public string Category
        {
            get { return category; }
        }

        protected string category;
    }
}
