namespace allalor.screenmanager
{
	/// <summary>
	/// What a screen reports when it closes: the screen itself and how it was answered.
	/// </summary>
	public class ScreenResponse
	{
		public BaseScreen Screen { get; private set; }
		public EScreenResponse Response { get; private set; }

		public ScreenResponse(BaseScreen aScreen, EScreenResponse aResponse = EScreenResponse.Close)
		{
			Screen = aScreen;
			Response = aResponse;
		}
	}
}
