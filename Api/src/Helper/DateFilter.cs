/*
 * Named date ranges whose implicit values run from yesterday = 0 to thisyear = 7.
 */
namespace Api.Helper
{
    public enum DateFilter
    {
        yesterday,//0
        today,//1
        lastweek,//2
        thisweek,//3
        lastmonth,//4
        thismonth,//5
        lastyear,//6
        thisyear
    };//7

}
