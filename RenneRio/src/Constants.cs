namespace RenneRio
{
	/// <summary>
	/// Server addresses; both end in '/', since the paths are appended to them directly.
	/// MasterApiAddress is a setting that points at the master server; BaseApiAddress is the
	/// household's server, the ServerUrl that the master answers at sign-in.
	/// </summary>
	public static class Constants
	{
		public static string MasterApiAddress { get; set; } = "http://127.0.0.1:5080/master/";
		public static string BaseApiAddress { get; set; } = "";
	}
}
