/*
 * Enumerations for ad placement on screen and a user's gender.
 */
namespace GoogleMobileAds.Api
{
	public enum AdPosition
	{
		Top = 0,
		Bottom = 1,
		TopLeft = 2
	}

	public enum Gender
	{
		Unknown = 0,
		Male = 1,
		Female = 2
	}
}
