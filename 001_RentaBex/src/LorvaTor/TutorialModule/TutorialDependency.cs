/*
 * Base for tutorial prerequisites stored as ScriptableObject assets: Init clears the satisfied
 * flag before calling the subclass Initialize, and Verify reports that flag unless overridden.
 */
using UnityEngine;

namespace LorvaTor.TutorialModule
{ 
    [System.Serializable]
    public abstract class TutorialDependency : ScriptableObject
    {
        public delegate void OnDependencySatisfied();

        protected bool mIsSatisfied;
        protected abstract void Initialize();

        public abstract void Cease();

        public void Init()
        {
            mIsSatisfied = false;
            this.Initialize();
        }
        public virtual bool Verify() { return mIsSatisfied;}

    }
}
