/*
 * Declares the single call that hands a screen its setup data as an untyped object.
 */
namespace allalor.screenmanager
{
	public interface IBaseScreen
	{
		void SetInfos(object aInfos);
	}
}
