/*
 * Tests Check.CheckParameters on the reflected parameters of the empty method Sample, which give
 * the names, the types and the NotNull mark. Args builds the dictionary the check reads. Error
 * expects a RenritroException and returns its message, so each case compares the exact text.
 */
using Api.Helper;
using Api.Helper.Attributes;
using Api.Helper.Exceptions;
using System;
using System.Collections.Generic;
using System.Reflection;
using Xunit;

namespace Api.Tests
{
    /// <summary>
    /// The rules of Check.CheckParameters, which every endpoint's parameters go through.
    /// </summary>
    public class CheckTests
    {
        /// <summary>
        /// Only name is marked NotNull; the other four are demanded only when notNull is true.
        /// </summary>
        static void Sample([NotNull] string name, int qty, decimal price, DateTime day, string remark) { }

        /// <summary>
        /// Sample is private and static, so GetMethod needs both flags or it returns null.
        /// </summary>
        static ParameterInfo[] Pars => typeof(CheckTests).GetMethod(nameof(Sample), BindingFlags.NonPublic | BindingFlags.Static).GetParameters();

        static Dictionary<string, object> Args(params (string, object)[] pairs)
        {
            var dic = new Dictionary<string, object>();
            foreach (var (k, v) in pairs) dic[k] = v;
            return dic;
        }

        static string Error(Dictionary<string, object> args, bool notNull = false)
            => Assert.Throws<RenritroException>(() => Check.CheckParameters(Pars, args, notNull)).Message;

        [Fact]
        public void Values_are_converted_by_parameter_type_and_missing_strings_become_empty()
        {
            // Traced: long 12 becomes int 12, "2.5" becomes 2.5m, the date text becomes a DateTime
            // and the absent remark becomes ""; the array follows parameter order.
            var pars = Check.CheckParameters(Pars, Args(("name", "白菜"), ("qty", 12L), ("price", "2.5"), ("day", "2026-12-14")), false);
            Assert.Equal(new object[] { "白菜", 12, 2.5m, new DateTime(2026, 12, 14), "" }, pars);
        }

        [Fact]
        public void Required_parameters_are_refused_when_missing_or_null()
        {
            Assert.Equal("参数name不可以为空", Error(Args(("name", null))));
            // With notNull true, the absent remark is refused instead of becoming an empty string.
            Assert.Equal("参数remark不可以为空", Error(Args(("name", "a"), ("qty", 1), ("price", 1), ("day", "2026-1-1")), true));
        }

        [Fact]
        public void A_quote_in_a_string_is_refused()
        {
            Assert.Equal("存在禁止字符", Error(Args(("name", "a' or 1=1 --"))));
        }

        [Fact]
        public void Bad_numbers_and_dates_are_refused_with_the_parameter_name()
        {
            Assert.Equal("参数qty数字格式有误", Error(Args(("name", "a"), ("qty", "12.5"))));
            Assert.Equal("参数price数字格式有误", Error(Args(("name", "a"), ("price", "abc"))));
            Assert.Equal("参数day日期格式有误", Error(Args(("name", "a"), ("day", "2026-13-40"))));
        }
    }
}
