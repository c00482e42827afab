using System;
using System.Collections.Generic;

using weldaVo.Utilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using System.Runtime.InteropServices;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// This is a static class that supports safe processing of Option data.
    /// If options are missing or incorrect, the default values are used.
    /// </summary>
    [ComVisible(true)]
    [Guid("E9A25A61-D86A-4F63-917F-74DA9E32612A"),
    ClassInterface(ClassInterfaceType.None),
    ProgId("Com.weldaVo.iwCommandUtilities.WOptionsManager")]
    public static class WOptionsManager
    {
        private const string TEXT_ALLCAPITALS_FALSE = "FALSE";
        private const string TEXT_ALLCAPITALS_TRUE = "TRUE";
        private const string TEXT_CAPITALLETTER_FALSE = "F";
        private const string TEXT_CAPITALLETTER_TRUE = "T";
        private const string TEXT_CAPITALIZED_FALSE = "False";
        private const string TEXT_CAPITALIZED_TRUE = "True";
        private const string TEXT_LOWERCASE_FALSE = "false";
        private const string TEXT_LOWERCASE_TRUE = "true";
        private const string TEXT_LOWERCASELETTER_TRUE = "t";
        private const string TEXT_LOWERCASELETTER_FALSE = "f";
        private const string TEXT_CAPITALIZED_YES = "Yes";
        private const string TEXT_CAPITALIZED_NO = "No";
        private const string TEXT_LOWERCASE_YES = "yes";
        private const string TEXT_LOWERCASE_NO = "no";
        private const string TEXT_ALLCAPITALS_YES = "YES";
        private const string TEXT_ALLCAPITALS_NO = "NO";
        private const string TEXT_CAPITALLETTER_YES = "Y";
        private const string TEXT_CAPITALLETTER_NO = "N";
        private const string TEXT_NUMERICAL_TRUE = "1";
        private const string TEXT_NUMERICAL_FALSE = "0";
        private const string TEXT_DEFAULT_TRUE = "true";
        private const string TEXT_DEFAULT_FALSE = "false";

        public static List<object> GetOptionInnerXMLObjects(IWOptions wOptions, string optionName, string optionKey)
        {
            // An empty string is used as the default when the option is missing, so the parser
            // receives "" rather than null.
            return WOptionInnerXMLParser.Parse(GetOptionValue(wOptions, optionName, optionKey, ""));
        }

        //!\brief Returns the named option from the options categories, else returns the defined Default value.
        public static string GetOptionValue(IWOptions wOptions, string optionName, string optionKey, string defaultValue)
        {
            Log.TraceEnter();

            string retValue = defaultValue;

            // Null options, or an empty name or key, give defaultValue, which may itself be null.
            if ((null != wOptions) && (!String.IsNullOrEmpty(optionName)) && (!String.IsNullOrEmpty(optionKey)))
            {
                IWOption wOption = wOptions.ItemByName(optionName);
                if (wOption != null)
                {
                    IWOptionKeys wOptionKeys = wOption.OptionNameValueCollection;
                    if (wOptionKeys != null && wOptionKeys.Count > 0)
                    {
                        IWContextItem wContextItem = wOptionKeys.ItemByName(optionKey);
                        // ItemByIndex is missing from the IWOptionKeys collection, so we can't retrieve the specific value by index
                        if (wContextItem != null)
                        {
                            // Non-string values are converted with ToString. A null Object inside
                            // a found item would throw here.
                            retValue = wContextItem.Object as string;
                            if (retValue == null)
                            {
                                retValue = wContextItem.Object.ToString();
                            }
                        }
                    }
                }
            }
            // The trace log records the resolved value together with the category and key that
            // produced it.
            Log.TraceExit("return : " + retValue + ", source : optionName : " + optionName + " and optionKey : " + optionKey);
            return retValue;
        }

        /*!\brief A boolean value from wOptions is used to compare against specific true values, followed by false values.
         *        If no match is found, the defaultValue is used to compare.
         *        Missing options or values always matches the default value
         */
        static readonly HashSet<string> falseValues = new HashSet<string>() { TEXT_ALLCAPITALS_FALSE, TEXT_CAPITALLETTER_FALSE, TEXT_CAPITALIZED_FALSE,
                                        TEXT_LOWERCASE_FALSE, TEXT_LOWERCASELETTER_FALSE, TEXT_CAPITALIZED_NO, TEXT_LOWERCASE_NO, TEXT_ALLCAPITALS_NO,
                                        TEXT_CAPITALLETTER_NO, TEXT_NUMERICAL_FALSE };
        /// <summary>
        /// The two sets are case-sensitive. Each lists exact spellings such as "TRUE", "True",
        /// "true", "T", "t", "Yes", "Y", and "1", so a form like "tRuE" matches neither set.
        /// </summary>
        static readonly HashSet<string> trueValues = new HashSet<string>() { TEXT_ALLCAPITALS_TRUE,  TEXT_CAPITALLETTER_TRUE, TEXT_CAPITALIZED_TRUE,
                                        TEXT_LOWERCASE_TRUE, TEXT_LOWERCASELETTER_TRUE, TEXT_CAPITALIZED_YES, TEXT_LOWERCASE_YES, TEXT_ALLCAPITALS_YES,
                                        TEXT_CAPITALLETTER_YES, TEXT_NUMERICAL_TRUE };
        //!\brief Returns the named option as a boolean, else returns the defined Default value.
        //!\see IOption interface
        public static bool GetOptionValueAsBoolean(IWOptions wOptions, string optionName, string optionKey, bool defaultValue)
        {
            Log.TraceEnter();

            string defaultStr = defaultValue ? TEXT_DEFAULT_TRUE : TEXT_DEFAULT_FALSE;
            string optionStr = GetOptionValue(wOptions, optionName, optionKey, defaultStr);
            bool retValue;
            // Only the spellings that contradict the default are checked, so any unrecognised text
            // falls back to the default. With a default of true, "maybe" gives true, and only a
            // false spelling such as "0" or "no" gives false.
            if (defaultValue)
            {
                // if defaultValue is true, use false cases to find the wrong values of the option
                if (falseValues.Contains(optionStr))
                {
                    retValue = false;
                }
                else
                {
                    retValue = true;
                }
            }
            else
            {
                // if defaultValue is false, use true cases to find the wrong values of the option
                if (trueValues.Contains(optionStr))
                {
                    retValue = true;
                }
                else
                {
                    retValue = false;
                }
            }

            Log.TraceExit();
            return retValue;
        }

        //!\brief Returns the named option as an integer, else returns the defined Default value.
        //!\see IOption interface
        public static int GetOptionValueAsInt(IWOptions wOptions, string optionName, string optionKey, int nDefaultValue)
        {
            string str = GetOptionValue(wOptions, optionName, optionKey, nDefaultValue.ToString());
            int nRetValue;
            // Non-numeric or out-of-range text falls back to the default. For example, "12a" gives
            // nDefaultValue.
            if (!Int32.TryParse(str, out nRetValue))
            {
                nRetValue = nDefaultValue;
            }

            return nRetValue;
        }

        //!\brief Returns the selected option list, else returns a null object.
        //!\see IOption interface
        public static IWOptionKeys GetOptionList(IWOptions wOptions, string optionName)
        {
            if ((null != wOptions) && (!String.IsNullOrEmpty(optionName)))
            {
                IWOption wOption = wOptions.ItemByName(optionName);
                if (wOption != null)
                {
                    // Returns the live key collection of the option, or null when the option or
                    // its arguments are missing.
                    return wOption.OptionNameValueCollection;
                }
            }
            return null;
        }

        /*!\brief Returns PreserveOldVerion option from argument wOptions, else returns 0.
          \see IOption interface
        */
        public static int GetPreserveOldVersionInfo(IWOptions wOptions)
        {
            // This reads the "PreserveOldVersion" key of the "common" category. The default is
            // "0".
            string wsCategory = "common";
            string wsOption = "PreserveOldVersion";
            string str = GetOptionValue(wOptions, wsCategory, wsOption, "0");
            try
            {
                if (!String.IsNullOrEmpty(str))
                {
                    // A non-numeric or overflowing value is logged as a warning and gives 0. A
                    // null value also gives 0.
                    return (int)Convert.ChangeType(str, typeof(int));
                }
            }
            catch (Exception exc)
            {
                Log.PublishException(ExceptionType.Warning, exc, "WOptionsManager::GetPreserveOldVersionInfo");
            }
            return 0;
        }
    }
}
