/*
 * Without None, iOS = 0 and Android = 1, so values differ from GAPlatform.
 */
namespace GameAnalyticsSDK
{
	public enum GAPlatformSignUp
	{
		iOS, Android
	}
}
