// Stand-in for the Unity engine: AnimationEvent.
namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public string stringParameter { get; set; } = string.Empty;
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
        public string functionName { get; set; } = string.Empty;
        public float time { get; set; }
        public SendMessageOptions messageOptions { get; set; }
        public bool isFiredByLegacy { get { return false; } }
        /// <summary>
        /// Always true here, unlike Unity, which reports whether an Animator fired the event.
        /// </summary>
        public bool isFiredByAnimator { get { return true; } }
        public AnimationState animationState { get { return null; } }
        public AnimatorStateInfo animatorStateInfo { get { return new AnimatorStateInfo(0); } }
    }
}
