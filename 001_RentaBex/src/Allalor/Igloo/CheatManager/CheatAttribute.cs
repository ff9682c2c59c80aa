using System;

namespace Allalor.Igloo.CheatManager
{
    /// <summary>
    /// Marks a static method or property as a cheat, listed by CheatManager under Category with
    /// Title. With Validation set, the member is instead the bool check that decides whether the
    /// cheat of the same Category and Title is available. DefaultParams are the first values shown
    /// for the method's parameters; Order sorts cheats inside a category.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true)]
    public class CheatAttribute : Attribute
    {
        public CheatAttribute(string aCategory, string aTitle, bool aValidation = false, object[] aDefaultParams = null)
        {
            category = aCategory;
            title = aTitle;
            validation = aValidation;
            defaultParams = aDefaultParams;
        }

        public string Category
        {
            get { return category; }
        }

        public string Title
        {
            get { return title; }
        }

        public bool Validation
        {
            get { return validation; }
        }

        public object[] DefaultParams
        {
            get { return defaultParams; }
        }

        public int Order
        {
            get { return order; }
            set { order = value; }
        }

        protected string category;
        protected string title;
        protected bool validation;
        protected object[] defaultParams;
        protected int order;
    }
}
