/*
 * None = 0 comes first, making iOS = 1 and Android = 2.
 */
namespace GameAnalyticsSDK
{
	public enum GAPlatform
	{
		None, iOS, Android
	}
}
