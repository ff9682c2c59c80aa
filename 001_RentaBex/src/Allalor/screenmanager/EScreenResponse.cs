/*
 * Lists the byte-sized results a screen can report, with None as zero.
 */
namespace allalor.screenmanager
{
	public enum EScreenResponse : byte
	{
		None = 0, 
		Close,
		Okay, 
		Cancel
	}
}
