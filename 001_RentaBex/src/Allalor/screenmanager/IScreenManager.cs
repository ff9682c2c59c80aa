/*
 * Declares attaching a screen by identifier, given the previous screen and optional data, and
 * removing one.
 */
namespace allalor.screenmanager
{
	public interface IScreenManager
	{
		BaseScreen AttachScreen(EScreen aReferenceIdentifier, EScreen aLastScreen, object aInfosForScreen = null, bool aCanScreenStack = true);
		void RemoveScreen(BaseScreen aScreen);
	}
}
