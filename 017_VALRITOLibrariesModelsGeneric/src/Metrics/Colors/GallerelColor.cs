/*
 * Bootstrap-based color choices; the theme members take numbers 1 to 12, and the plain colors run
 * from 13 to 26.
 */
namespace VALRITO.Libraries.Models.Generic.Metrics.Colors
{
	// https://getbootstrap.com/docs/4.1/utilities/colors/ - color based on BootStrap
	public enum GallerelColor
	{
		Gallerel_Primary = 1,
		Gallerel_Secondary = 3,
		Gallerel_Success = 8,
		Gallerel_Info = 12,
		Gallerel_Warning = 10,
		Gallerel_Danger = 6,
		Gallerel_Light = 4,
		Gallerel_Dark = 2,
		/// <summary>
		/// These repeat the values above, so Gallerel_Primary and Gallerel_F_Brown are both 1, and
		/// turning a number back into a name may give either.
		/// </summary>
		Gallerel_F_Brown = 1,
		Gallerel_F_Brown_Alt = 2,
		Gallerel_F_White = 3,
		Gallerel_F_White_Alt = 4,
		Gallerel_F_Red = 5,
		Gallerel_F_Red_Alt = 6,
		Gallerel_F_Green = 7,
		Gallerel_F_Green_Alt = 8,
		Gallerel_F_Orange = 9,
		Gallerel_F_Orange_Alt = 10,
		Gallerel_F_Blue = 11,
		Gallerel_F_Blue_Alt = 12,

		Blue = 13,
		Indigo = 14,
		Purple = 15,
		Pink = 16,
		Red = 17,
		Orange = 18,
		Yellow = 19,
		Green = 20,
		Teal = 21,
		Cyan = 22,
		White = 23,
		Gray = 24,
		GrayDark = 25,
		Black = 26,
	}
}
