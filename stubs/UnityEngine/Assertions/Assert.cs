// Stand-in for the Unity engine: UnityEngine.Assertions.Assert (failures are logged, as in a player build).
namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition) { IsTrue(condition, null); }

        /// <summary>
        /// A failure only logs through Debug.LogAssertion; there is no raiseExceptions switch as in
        /// Unity to make it throw.
        /// </summary>
        public static void IsTrue(bool condition, string message)
        {
            if (!condition)
            {
                Debug.LogAssertion("Assertion failed. " + message);
            }
        }

        public static void IsFalse(bool condition) { IsTrue(!condition, null); }

        public static void IsFalse(bool condition, string message) { IsTrue(!condition, message); }

        public static void IsNotNull(object value) { IsTrue(value != null, null); }

        public static void IsNotNull(object value, string message) { IsTrue(value != null, message); }

        public static void IsNull(object value) { IsTrue(value == null, null); }

        public static void IsNull(object value, string message) { IsTrue(value == null, message); }
    }
}
