/*
 * Reports whether the current time lies between today's start and end shop times, inclusive; a
 * bare "08:30" parses as today at 08:30.
 */
using System;

namespace Api.Helper
{
    public class CheckLoginTime
    {
       /// <summary>
       /// 检测有效时间
       /// </summary>
       /// <returns></returns>
        public static bool check_login()
        {
            DateTime.TryParse(Appsetting.Start_shop_time, out DateTime Dt_start);
            DateTime.TryParse(Appsetting.End_shop_time, out DateTime Dt_end);
            return DateTime.Now >= Dt_start && DateTime.Now <= Dt_end;
        }
    }
}
