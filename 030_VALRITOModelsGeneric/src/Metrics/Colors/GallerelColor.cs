namespace VALRITO.Models.Generic.Metrics.Colors
{
  // https://getbootstrap.com/docs/4.2/utilities/colors/
  public enum GallerelColor
  {
    // Contextual colors
    //.bg-primary
    Gallerel_Primary = 1,

    //.bg-secondary
    Gallerel_Secondary = 3,

    //.bg-success
    Gallerel_Success = 8,

    //.bg-info
    Gallerel_Info = 12,

    //.bg-warning
    Gallerel_Warning = 10,

    //.bg-danger
    Gallerel_Danger = 6,

    //.bg-light
    Gallerel_Light = 4,

    //.bg-dark
    Gallerel_Dark = 2,

    // Background
    //.bg-brown
    Gallerel_F_Brown = 1,

    //.bg-brown-alt
    Gallerel_F_Brown_Alt = 2,

    //.bg-white
    Gallerel_F_White = 3,

    //.bg-white-alt
    Gallerel_F_White_Alt = 4,

    //.bg-red
    Gallerel_F_Red = 5,

    //.bg-red-alt
    Gallerel_F_Red_Alt = 6,

    //.bg-green
    Gallerel_F_Green = 7,

    //.bg-green-alt
    Gallerel_F_Green_Alt = 8,

    //.bg-orange
    Gallerel_F_Orange = 9,

    //.bg-orange-alt
    Gallerel_F_Orange_Alt = 10,

    //.bg-blue
    Gallerel_F_Blue = 11,

    //.bg-blue-alt
    Gallerel_F_Blue_Alt = 12,


    // Additional colors
    //.bg-blue
    Blue = 13,

    //.bg-indigo
    Indigo = 14,

    //.bg-purple
    Purple = 15,

    //.bg-pink
    Pink = 16,

    //.bg-red
    Red = 17,

    //.bg-orange
    Orange = 18,

    //.bg-yellow
    Yellow = 19,

    //.bg-green
    Green = 20,

    //.bg-teal
    Teal = 21,

    //.bg-cyan
    Cyan = 22,

    //.bg-white
    White = 23,

    //.bg-gray
    Gray = 24,

    //.bg-gray-dark
    GrayDark = 25,

    //.bg-black
    Black = 26
  }
}
