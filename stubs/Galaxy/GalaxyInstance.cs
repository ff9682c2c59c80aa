// Stand-in for the PC store SDK (Galaxy.Api): entry point; nothing is owned and no user is signed in.
using System;

namespace Galaxy.Api
{
    public static class GalaxyInstance
    {
        private static readonly IApps s_Apps = new IApps();
        private static readonly IUser s_User = new IUser();

        /// <summary>Base of the errors the SDK throws.</summary>
        public class Error : Exception
        {
            public Error()
            {
            }

            public Error(string message)
                : base(message)
            {
            }
        }

        public static IApps Apps()
        {
            return s_Apps;
        }

        public static IUser User()
        {
            return s_User;
        }
    }
}
