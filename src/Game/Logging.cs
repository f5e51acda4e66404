namespace Telnenex.SailCraft.Game
{
	/// <summary>
	/// Logging settings shown by the debug overlay.
	/// </summary>
	public static class Logging
	{
		public static class Config
		{
			/// <summary>
			/// The logging threshold, which the overlay names: 0 All, 10 Warn, 20 Debug, 30 Error,
			/// 40 Critical, 50 None. Nothing changes it, so it stays at All.
			/// </summary>
			public static int Disabled = 0;
		}
	}
}
