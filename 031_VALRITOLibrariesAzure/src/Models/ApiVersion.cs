/*
 * Lists API versions as enum members whose names hold a date and, for some, a preview suffix.
 */
namespace VALRITO.Libraries.Azure.Models
{
    public enum ApiVersion
    {
        /// <summary>
        /// Null is zero, so an unset ApiVersion is Null.
        /// </summary>
        Null,
        V_2015_05_01,
        V_2015_08_01_preview,
        /// <summary>
        /// Member order does not follow date order, so comparing values does not compare dates.
        /// </summary>
        V_2014_09_01,
        V_2015_01_01,
        V_2015_08_01,
        V_2015_11_01,
        V_2016_03_01,
        V_2016_06_01,
        V_2016_08_01,
        V_2016_10_01,
        V_2017_04_01,
        V_2017_05_01_preview,
        V_2018_04_20,
        V_2018_06_01,
        V_2018_11_01,
        V_2019_04_01,
        V_2019_07_01,
        V_2019_06_01,
        V_2019_08_01,
        V_2019_10_01,
        V_2019_11_01,
        V_2019_12_01,
        V_2020_01_01,
        V_2020_06_01,
        V_2020_12_01,
        V_2021_05_01_preview,
        V_2021_06_01_preview,
        V_2021_08_01,
        V_2021_11_01,
        V_2022_03_01,
        V_2022_06_15,
        V_2022_08_01,
        V_2023_05_01
    }
}
