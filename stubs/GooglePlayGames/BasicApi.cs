// Stands in for the Play Games plug-in's common request types (GooglePlayGames.BasicApi).
namespace GooglePlayGames.BasicApi
{
	public enum DataSource
	{
		ReadCacheOrNetwork,
		ReadNetworkOnly
	}

	public enum ResponseStatus
	{
		Success,
		NotAuthorized
	}
}
