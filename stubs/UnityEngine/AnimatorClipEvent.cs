// Stand-in for the Unity engine: an animation event of an Animator controller's clip (the controller asset's data).
namespace UnityEngine
{
    [System.Serializable]
    public class AnimatorClipEvent
    {
        /// <summary>The parameter whose setting plays the clip.</summary>
        public string Parameter;
        /// <summary>The value that plays it (a trigger is set to true).</summary>
        public bool Value = true;
        /// <summary>The method the clip's event calls when the clip ends.</summary>
        public string Message;
        /// <summary>The event comes a frame later, after the code that set the parameter has gone on.</summary>
        public bool NextFrame;
        /// <summary>With no parameter: the clip the controller starts with, which plays when the animator is added to a shown object.</summary>
        public bool OnStart;
    }
}
