// Stand-in for the PC store SDK (Galaxy.Api): the user session; never signed in.
namespace Galaxy.Api
{
    public class IUser
    {
        public bool SignedIn()
        {
            return false;
        }

        public bool IsLoggedOn()
        {
            return false;
        }
    }
}
