// Stand-in for PlayFab's settings: the title id, set from the VallezaServerString setting by FServer.
namespace Valleza.PlayFab
{
	public static class PlayFabSettings
	{
		public static string TitleId { get; set; }
	}
}
