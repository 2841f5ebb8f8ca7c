/*
 * Builds a positional argument array for a method's ParameterInfo list from a dictionary of named
 * request values. Each parameter is looked up by its name. A missing or null entry throws
 * RenritroException when the parameter carries NotNullAttribute or the NotNull flag is set;
 * otherwise a string gets "" and any other type stays null. Present values are converted by
 * declared type: string, char, int, decimal and DateTime are parsed from ToString(), and other
 * reference types are deserialized from JSON with JsonConvert. Every conversion failure throws
 * RenritroException with RestType.RestError.
 */
using Api.Helper.Attributes;
using Api.Helper.Exceptions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Api.Helper
{
    public static class Check
    {

        /// <summary>
        /// Returns the enum's underlying integer as text, e.g. a member with value 2 gives "2".
        /// </summary>
        public static string RestValue(RestType key)
        {
            return ((int)key).ToString();
        }

        public static object[] CheckParameters(System.Reflection.ParameterInfo[] parameters, Dictionary<string, object> pars_dic, bool NotNull)
        {
            // A null dictionary yields null rather than an array, so callers must handle a null
            // result.
            if (pars_dic == null)
            {
                return null;
            }


            // Slot i matches parameters[i], which is the positional order a reflection invoke
            // expects.
            object[] pars = new object[parameters.Length];

            for (int i = 0; i < parameters.Length; i++)
            {
                string parKey = parameters[i].Name;


                // A key that is present but holds null is treated exactly like an absent key.
                if (!pars_dic.TryGetValue(parKey, out object value) || pars_dic[parKey] == null)
                {
                    //检测元数据中的非空特性
                    if (parameters[i].GetCustomAttribute(typeof(NotNullAttribute)) != null || NotNull)
                    {
                        throw new RenritroException(RestType.RestError, "参数" + parameters[i].Name + "不可以为空");
                    }
                    else
                    {
                        //如果是string参数空,设置默认值
                        if (parameters[i].ParameterType.Equals(typeof(string)))
                        {
                            // Only string parameters receive a default; a missing optional int or
                            // DateTime leaves null in its slot.
                            pars[i] = "";
                        }
                    }
                    continue;
                }

                Type type = parameters[i].ParameterType;
                //是字符串
                if (type.Equals(typeof(string)))
                {
                    string str_par = pars_dic[parKey]?.ToString() ?? "";
                    // Any value containing a single quote is rejected, e.g. "O'Neil" throws the
                    // forbidden-character error.
                    if (str_par.Contains("'"))
                    {
                        throw new RenritroException(RestType.RestError, "存在禁止字符");
                    }
                    pars[i] = pars_dic[parKey]?.ToString() ?? "";
                }
                //是字符
                else if (type.Equals(typeof(char)))
                {
                    char value_char;
                    // char.TryParse succeeds only for text of exactly one character, so "ab" or ""
                    // throws.
                    if (char.TryParse(pars_dic[parKey].ToString(), out value_char))
                    {
                        pars[i] = value_char;
                    }
                    else
                    {
                        throw new RenritroException(RestType.RestError, "参数" + parameters[i].Name + "字符格式有误");
                    }
                }
                //是自然数
                else if (type.Equals(typeof(int)))
                {
                    int value_int;
                    // "12.5" fails int.TryParse and throws, and so do values outside the int
                    // range.
                    if (int.TryParse(pars_dic[parKey].ToString(), out value_int))
                    {
                        pars[i] = value_int;
                    }
                    else
                    {
                        throw new RenritroException(RestType.RestError, "参数" + parameters[i].Name + "数字格式有误");
                    }
                }
                //是decimal
                else if (type.Equals(typeof(decimal)))
                {
                    decimal value_dec;
                    if (decimal.TryParse(pars_dic[parKey].ToString(), out value_dec))
                    {
                        pars[i] = value_dec;
                    }
                    else
                    {
                        throw new RenritroException(RestType.RestError, "参数" + parameters[i].Name + "数字格式有误");
                    }
                }
                //是日期
                else if (type.Equals(typeof(DateTime)))
                {

                    DateTime value_date;
                    // Parsing uses the current culture, so the same text can read differently on
                    // servers with different regional settings.
                    if (DateTime.TryParse(pars_dic[parKey].ToString(), out value_date))
                    {
                        pars[i] = value_date;
                    }
                    else
                    {
                        throw new RenritroException(RestType.RestError, "参数" + parameters[i].Name + "日期格式有误");
                    }
                }
                //是类
                else if (type.IsClass)
                {
                    string value_class = pars_dic[parKey].ToString();
                    try
                    {
                        pars[i] = JsonConvert.DeserializeObject(value_class, type);
                    }
                    catch (Exception)
                    {
                        throw new RenritroException(RestType.RestError, "参数" + parameters[i].Name + "无法转化为" + type.Name);
                    }

                }
                else if (type.IsGenericType)
                {
                    string value_class = pars_dic[parKey].ToString();
                    try
                    {
                        pars[i] = JsonConvert.DeserializeObject(value_class, type);
                    }
                    catch (Exception)
                    {
                        throw new RenritroException(RestType.RestError, "参数" + parameters[i].Name + "无法转化为List");
                    }
                }
            }

            return pars;
        }


    }
}
