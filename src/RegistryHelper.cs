using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Microsoft.Win32;
using System.IO;
using System.Security;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace GalsaTor
{
    /// <summary>
    /// Management class for the the software registry. Contains both normal and potentially 
    /// dangerous methods, so don't expose this class to non-admin users!
    /// </summary>
    public abstract class RegistryHelper
    {

        /// <summary>
        /// Maximum length of registry path segment, as imposed by MS .. .
        /// </summary>
        private const int MaxSubKeyPathLen = 255;


        /// <summary>
        /// Ensures that the given candidate for a registry value name
        /// is valid. If not, some corrections are made.
        /// </summary>
        /// <param name="candidateName">The candidate name to be tested.</param>
        /// <returns>A valid registry name derived from the candidate.</returns>
        /// <exception cref="System.ArgumentException">
        /// If <paramref name="candidateName"/> is null or zero-length.
        /// </exception>
        /// <remarks>
        /// Since MS does not clearly specify what characters are allowed in 
        /// registry value names, this function uses a grey-list approach, 
        /// disallowing escape sequences, control characters and the 
        /// registry path separator.
        /// </remarks>
        internal static string MakeValidName(string candidateName)
        {
            if (candidateName == null)
            {
                throw new ArgumentNullException(
                    "candidateName",
                    "Please provide a candidate for the registry value name."
                );
            }

            // The blank test uses the trimmed text, but the trimmed text is only used for this
            // test. A name with spaces around it keeps those spaces in the result.
            if (candidateName.Trim().Length == 0)
            {
                throw new ArgumentException(
                    "Please provide a non-blank candidate for the registry value name.",
                    "candidateName"
                );
            }

            StringBuilder result = new StringBuilder(candidateName.Length);
            foreach (char c in candidateName)
            {
                // char.IsControl covers the C0 and C1 control ranges, so tab, newline and the like
                // are all replaced.
                if ((c == '\\') || (char.IsControl(c)))
                {
                    result.Append('_');
                }
                else
                {
                    result.Append(c);
                }
            }

            return result.ToString();
        }

        #region public accessors


        /// <summary>
        /// Get a registry value from the current user part of the software registry.
        /// </summary>
        /// <param name="valueName">Name of the state variable to get</param>
        /// <param name="subKeyPath">Path within the registry where the variable is defined</param>
        /// <returns>The value of the variable, or null if no such value exists</returns>
        public static object GetValue(
            string valueName,
            string subKeyPath
        )
        {
            int libCallDepth = 1;
            // The public overloads take the value name before the path. The private core takes
            // root key, path, then name. Keep this order in mind when adding overloads, because
            // both middle arguments are strings and swapping them still compiles.
            return GetValue(Registry.CurrentUser, subKeyPath, valueName, libCallDepth);
        }


        /// <summary>
        /// Get a registry value from the   given location in the software registry.
        /// </summary>
        /// <param name="valueName">Name of the state variable to get</param>
        /// <param name="subKeyPath">Path within the registry where the variable is defined</param>
        /// <param name="rootKey">Key to use as root</param>
        /// <returns>The value of the variable, or null if no such value exists</returns>
        public static object GetValue(
            string valueName,
            string subKeyPath,
            RegistryKey rootKey
        )
        {
            int libCallDepth = 1;
            return GetValue(rootKey, subKeyPath, valueName, libCallDepth);
        }


        /// <summary>
        /// Get a registry string value from the   current user part of the software registry.
        /// If no such value exists, a default value is returned.
        /// </summary>
        /// <param name="valueName">Name of the state variable to get</param>
        /// <param name="subKeyPath">Path within the registry where the variable is defined</param>
        /// <param name="defaultValue">Value to return if no such value from registry</param>
        /// <returns>Value of the registry variable, or default value if no such value</returns>
		public static string GetString(string valueName, string subKeyPath, string defaultValue)
		{
            int libCallDepth = 1;
            return GetString(valueName, subKeyPath, defaultValue, Registry.CurrentUser, libCallDepth);
        }

        public static string GetString(
            string[] valueNames,
            string subKeyPath,
            string defaultValue
        )
        {
            int libCallDepth = 1;
            return GetString(valueNames, subKeyPath, defaultValue, Registry.CurrentUser, libCallDepth);
        }


        /// <summary>
        /// Get a registry string value from the   given location in the software registry.
        /// If no such value exists, a default value is returned.
        /// </summary>
        /// <param name="valueName">Name of the state variable to get</param>
        /// <param name="subKeyPath">Path within the registry where the variable is defined</param>
        /// <param name="rootKey">Key to use as root</param>
        /// <param name="defaultValue">Value to return if no such value from registry</param>
        /// <returns>Value of the registry variable, or default value if no such value</returns>
        public static string GetString(
            string valueName,
            string subKeyPath,
            string defaultValue,
            RegistryKey rootKey
        )
        {
            int libCallDepth = 1;
            return GetString(valueName, subKeyPath, defaultValue, rootKey, libCallDepth);
        }


        public static string GetString(
            string[] valueNames,
            string subKeyPath,
            string defaultValue,
            RegistryKey rootKey
        )
        {
            int libCallDepth = 1;
            return GetString(valueNames, subKeyPath, defaultValue, rootKey, libCallDepth);
        }


        /// <summary>
        /// Implementation of GetString.
        /// </summary>
        internal static string GetString(
            string valueName,
            string subKeyPath,
            string defaultValue,
            RegistryKey rootKey,
            int libCallDepth
        )
        {
            libCallDepth++;
            // The "as string" cast makes a value stored with a non-string kind, such as a DWord,
            // read as missing, so the default is returned. REG_EXPAND_SZ values also come back as
            // strings.
            string result = GetValue(rootKey, subKeyPath, valueName, libCallDepth) as string;
            if (result == null)
            {
                return defaultValue;
            }
            else
            {
                return result;
            }
        }


        /// <summary>
        /// Implementation of GetString.
        /// </summary>
        internal static string GetString(
            string[] valueNames,
            string subKeyPath,
            string defaultValue,
            RegistryKey rootKey,
            int libCallDepth
        )
        {
            libCallDepth++;
            // An empty name array is rejected here, before any key is opened. The core GetValue
            // checks it again.
            if (valueNames.Length == 0)
            {
                throw new ArgumentException(
                    "Please provide a name for the registry string value to be retrieved"
                );
            }
            // The names are tried in array order. The first one that holds any value wins, even if
            // that value is not a string. In that case the cast fails and the default is returned,
            // without looking at later names.
            string result = GetValue(rootKey, subKeyPath, valueNames, libCallDepth) as string;
            if (result == null)
            {
                return defaultValue;
            }
            else
            {
                return result;
            }
        }


        /// <summary>
        /// Set a registry string value in the current user part of the   registry.
        /// </summary>
        /// <param name="value">Value to set</param>
        /// <param name="valueName">Name of registry value variable</param>
        /// <param name="subKeyPath">Path within the registry where the variable defined</param>
        public static void SetString(
            string value,
            string valueName,
            string subKeyPath
        )
        {
            int libCallDepth = 1;
            SetString(value, valueName, subKeyPath, Registry.CurrentUser, libCallDepth);
        }


        /// <summary>
        /// Set a registry string value in the current user part of the software registry.
        /// </summary>
        /// <param name="value">Value to set</param>
        /// <param name="valueNames">
        ///    List of possible names for the registry value. If the
        ///    value already exists under any of these names, it is changed.
        /// </param>
        /// <param name="subKeyPath">Path within the registry where the variable defined</param>
        public static void SetString(
            string value,
            string[] valueNames,
            string subKeyPath
        )
        {
            int libCallDepth = 1;
            SetString(value, valueNames, subKeyPath, Registry.CurrentUser, libCallDepth);
        }


        /// <summary>
        /// Set a registry string value in the  given location of the software  registry.
        /// </summary>
        /// <param name="value">Value to set</param>
        /// <param name="valueName">Name of registry value variable</param>
        /// <param name="subKeyPath">Path within the registry where the variable defined</param>
        /// <param name="rootKey">Key to use as root in search</param>
        public static void SetString(
            string value,
            string valueName,
            string subKeyPath,
            RegistryKey rootKey
        )
        {
            int libCallDepth = 1;
            SetString(value, valueName, subKeyPath, rootKey, libCallDepth);
        }


        /// <summary>
        /// Set a registry string value in the given location of the software registry.
        /// </summary>
        /// <param name="value">Value to set</param>
        /// <param name="valueNames">
        ///    List of possible names for the registry value. If the
        ///    value already exists under any of these names, it is changed.
        /// </param>
        /// <param name="subKeyPath">Path within the registry where the variable defined</param>
        /// <param name="rootKey">Key to use as root in search</param>
        public static void SetString(
            string value,
            string[] valueNames,
            string subKeyPath,
            RegistryKey rootKey
        )
        {
            int libCallDepth = 1;
            SetString(value, valueNames, subKeyPath, rootKey, libCallDepth);
        }


        /// <summary>
        /// Implementation of public SetString.
        /// </summary>
        internal static void SetString(
            string value,
            string valueName,
            string subKeyPath,
            RegistryKey rootKey,
            int libCallDepth
        )
        {
            libCallDepth++;
            // A null string is refused here because SetValueOK treats null as a request to delete
            // the value.
            if (value == null)
            {
                throw new ArgumentNullException(
                    "value",
                    "Cannot set a registry string value to null"
                );
            }
            SetValueOK(rootKey, value, valueName, subKeyPath, RegistryValueKind.String, libCallDepth);
        }


        /// <summary>
        /// Implementation of public SetString.
        /// </summary>
        internal static void SetString(
            string value,
            string[] valueNames,
            string subKeyPath,
            RegistryKey rootKey,
            int libCallDepth
        )
        {
            libCallDepth++;
            if (value == null)
            {
                throw new ArgumentNullException(
                    "value",
                    "Cannot set a registry string value to null"
                );
            }
            // This check runs before the null-value test in SetValueOK, so an empty name list
            // throws even when the value is valid.
            if (valueNames.Length == 0)
            {
                throw new ArgumentException(
                    "Please provide a name for the registry binary value to be set"
                );
            }
            // The value goes to the first name that can be written. Every later name in the list
            // then has its value deleted, so only one copy is left.
            SetValueOK(rootKey, value, valueNames, subKeyPath, RegistryValueKind.String, libCallDepth);
        }


        /// <summary>
        /// Get a registry DateTime value from the   current user part of the software registry.
        /// If no such value exists, a default value is returned.
        /// </summary>
        /// <param name="valueName">Name of the state variable to get</param>
        /// <param name="subKeyPath">Path within the registry where the variable is defined</param>
        /// <param name="defaultValue">Value to return if no such value from registry</param>
        /// <returns>Value of the registry variable, or default value if no such value</returns>
        public static DateTime GetDateTime(
            string valueName,
            string subKeyPath,
            DateTime defaultValue
        )
        {
            int libCallDepth = 1;
            return GetDateTime(valueName, subKeyPath, defaultValue, Registry.CurrentUser, libCallDepth);
        }


        /// <summary>
        /// Implementation of GetDateTime.
        /// </summary>
        internal static DateTime GetDateTime(
            string valueName,
            string subKeyPath,
            DateTime defaultValue,
            RegistryKey rootKey,
            int libCallDepth
        )
        {
            libCallDepth++;
            // The date is stored as text, so a missing value, a non-string value or an unreadable
            // value all come back as null here and lead to the default.
            string sValue = GetString(valueName, subKeyPath, null, rootKey, libCallDepth);
            // Any text that does not parse as a date, including one with out-of-range parts, gives
            // null rather than an exception.
            DateTime? dtValue = StringToDateTime(sValue, libCallDepth);

            if (dtValue == null)
            {
                return defaultValue;
            }
            else
            {
                return (DateTime)dtValue;
            }
        }


        /// <summary>
        /// Set a registry DateTime value in the   current user part of the software registry.
        /// </summary>
        /// <param name="value">Value to set</param>
        /// <param name="valueName">Name of registry value variable</param>
        /// <param name="subKeyPath">Path within the registry where the variable defined</param>
        public static void SetDateTime(
            DateTime value,
            string valueName,
            string subKeyPath
        )
        {
            int libCallDepth = 1;
            RegistryKey rootKey = Registry.CurrentUser;
            // Dates are always written through the string path in the format made by
            // DateTimeToString. The DateTimeKind is not stored, so a value reads back as
            // Unspecified.
            SetString(DateTimeToString(value), valueName, subKeyPath, rootKey, libCallDepth);
        }


        /// <summary>
        /// Set a registry DateTime value in the given location of the software registry.
        /// </summary>
        /// <param name="value">Value to set</param>
        /// <param name="valueName">Name of registry value variable</param>
        /// <param name="subKeyPath">Path within the registry where the variable defined</param>
        /// <param name="rootKey">Registry key to use as root in search</param>
        internal static void SetDateTime(
            DateTime value,
            string valueName,
            string subKeyPath,
            RegistryKey rootKey,
            int libCallDepth
        )
        {
            libCallDepth++;
            string sValue = DateTimeToString(value);
            SetString(sValue, valueName, subKeyPath, rootKey, libCallDepth);
        }


        /// <summary>
        /// Parse a string created by <code>DateTimeToString<code> to a DateTime object.
        /// </summary>
        private static DateTime? StringToDateTime(
            string value,
            int libCallDepth
        )
        {
            libCallDepth++;
            // Null means the value was missing or unreadable. The caller turns it into the
            // default.
            if (value == null)
            {
                return null;
            }

            // The pattern expects year/month/day, optional whitespace, then hour:minute:second and
            // a fraction. The fraction group is required, so text without it does not match.
            Regex dtRe = new Regex("^(\\d+)/(\\d+)/(\\d+)\\s*(\\d+):(\\d+):(\\d+)(.\\d+)$");
            Match dtMatch = dtRe.Match(value);

            if (!dtMatch.Success)
            {
                return null;
            }

            try
            {
                // The groups are read in capture order by incrementing one counter, so the order
                // of these lines must follow the order of the pattern.
                int grp = 1;
                int yr = Int32.Parse(dtMatch.Groups[grp++].Value);
                int month = Int32.Parse(dtMatch.Groups[grp++].Value);
                int day = Int32.Parse(dtMatch.Groups[grp++].Value);
                int hour = Int32.Parse(dtMatch.Groups[grp++].Value);
                int min = Int32.Parse(dtMatch.Groups[grp++].Value);
                int sec = Int32.Parse(dtMatch.Groups[grp++].Value);
                // The fraction group still includes its leading separator. It is parsed as a
                // double and scaled to milliseconds, which is exact enough for the cast to give
                // every three-digit value back. For example ".005" gives 0.005 × 1000, read as
                // 5 ms. InvariantCulture keeps '.' as the decimal point whatever the thread
                // culture is.
                int ms = (int)(Double.Parse(dtMatch.Groups[grp++].Value, CultureInfo.InvariantCulture) * 1000);

                // The DateTime constructor throws on out-of-range parts, such as a month of 13.
                // The catch below turns that into null.
                return new DateTime(yr, month, day, hour, min, sec, ms);
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Convert a DateTime object to a string representation.
        /// </summary>
        private static string DateTimeToString(
            DateTime value
        )
        {
            // Fields are not zero-padded, except milliseconds, which are always three digits. For
            // example 5 ms is written as ".005", which StringToDateTime reads back as 5.
            // InvariantCulture keeps the separators fixed across locales, and the read side
            // depends on that.
            return String.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2} {3}:{4}:{5}.{6:000}",
                value.Year,
                value.Month,
                value.Day,
                value.Hour,
                value.Minute,
                value.Second,
                value.Millisecond
            );
        }


        /// <summary>
        /// Get a registry integer value from the   current user part of the software registry.
        /// If no such value exists, a default value is returned.
        /// </summary>
        /// <param name="valueName">Name of the state variable to get</param>
        /// <param name="subKeyPath">Path within the registry where the variable is defined</param>
        /// <param name="defaultValue">Value to return if no such value from registry</param>
        /// <returns>Value of the registry variable, or default value if no such value</returns>
        public static int GetInt(
            string valueName,
            string subKeyPath,
            int defaultValue
        )
        {
            int libCallDepth = 1;
            return GetInt(valueName, subKeyPath, defaultValue, Registry.CurrentUser, libCallDepth);
        }


        /// <summary>
        /// Get a registry integer value from the   current user part of the software registry.
        /// If no such value exists, a default value is returned.
        /// </summary>
        /// <param name="valueNames">
        ///    List of possible names for the registry value. The
        ///    first existing value found in this array is returned. If no existing
        ///    values are found, the default value is returned.
        /// </param>
        /// <param name="subKeyPath">Path within the registry where the variable is defined</param>
        /// <param name="defaultValue">Value to return if no such value from registry</param>
        /// <returns>Value of the registry variable, or default value if no such value</returns>
        public static int GetInt(
            string[] valueNames,
            string subKeyPath,
            int defaultValue
        )
        {
            int libCallDepth = 1;
            return GetInt(valueNames, subKeyPath, defaultValue, Registry.CurrentUser, libCallDepth);
        }


        /// <summary>
        /// Get a registry integer value from the   given location in the software registry.
        /// If no such value exists, a default value is returned.
        /// </summary>
        /// <param name="valueName">Name of the state variable to get</param>
        /// <param name="subKeyPath">Path within the registry where the variable is defined</param>
        /// <param name="rootKey">Key to use as root</param>
        /// <param name="defaultValue">Value to return if no such value from registry</param>
        /// <returns>Value of the registry variable, or default value if no such value</returns>
        public static int GetInt(
            string valueName,
            string subKeyPath,
            int defaultValue,
            RegistryKey rootKey
        )
        {
            int libCallDepth = 1;
            return GetInt(valueName, subKeyPath, defaultValue, rootKey, libCallDepth);
        }


        /// <summary>
        /// Get a registry integer value from the   given location in the software registry.
        /// If no such value exists, a default value is returned.
        /// </summary>
        /// <param name="valueNames">
        ///    List of possible names for the registry value. The
        ///    first existing value found in this array is returned. If no existing
        ///    values are found, the default value is returned.
        /// </param>
        /// <param name="subKeyPath">Path within the registry where the variable is defined</param>
        /// <param name="defaultValue">Value to return if no such value from registry</param>
        /// <param name="rootKey">Key to use as root</param>
        /// <returns>Value of the registry variable, or default value if no such value</returns>
        public static int GetInt(
            string[] valueNames,
            string subKeyPath,
            int defaultValue,
            RegistryKey rootKey
        )
        {
            int libCallDepth = 1;
            return GetInt(valueNames, subKeyPath, defaultValue, rootKey, libCallDepth);
        }


        /// <summary>
        /// Implementation of GetInt.
        /// </summary>
        internal static int GetInt(
            string valueName,
            string subKeyPath,
            int defaultValue,
            RegistryKey rootKey,
            int libCallDepth
        )
        {
            libCallDepth++;
            // Only a DWord value unboxes to int. A QWord, a string such as "5", or a binary value
            // all give null, so the default is returned.
            int? result = GetValue(rootKey, subKeyPath, valueName, libCallDepth) as int?;
            if (result == null)
            {
                return defaultValue;
            }
            else
            {
                return (int)result;
            }
        }


        /// <summary>
        /// Implementation of GetInt.
        /// </summary>
        private static int GetInt(
            string[] valueNames,
            string subKeyPath,
            int defaultValue,
            RegistryKey rootKey,
            int libCallDepth
        )
        {
            libCallDepth++;
            if (valueNames.Length == 0)
            {
                throw new ArgumentException(
                    "Please provide a name for the registry int value to be retrieved"
                );
            }
            // As with strings, the first name that holds any value decides the result. If that
            // value is not a DWord, the default is returned.
            int? result = GetValue(rootKey, subKeyPath, valueNames, libCallDepth) as int?;
            if (result == null)
            {
                return defaultValue;
            }
            else
            {
                return (int)result;
            }
        }


        /// <summary>
        /// Set a registry integer value in the current user part of the software registry.
        /// </summary>
        /// <param name="value">Value to set</param>
        /// <param name="valueName">Name of registry value variable</param>
        /// <param name="subKeyPath">Path within the registry where the variable defined</param>
        public static void SetInt(
            int value,
            string valueName,
            string subKeyPath
        )
        {
            int libCallDepth = 1;
            SetInt(value, valueName, subKeyPath, Registry.CurrentUser, libCallDepth);
        }


        /// <summary>
        /// Set a registry int value in the current user part of the software registry.
        /// </summary>
        /// <param name="value">Value to set</param>
        /// <param name="valueNames">
        ///    List of possible names for the registry value. If the
        ///    value already exists under any of these names, it is changed.
        /// </param>
        /// <param name="subKeyPath">Path within the registry where the variable defined</param>
        public static void SetInt(
            int value,
            string[] valueNames,
            string subKeyPath
        )
        {
            int libCallDepth = 1;
            // This overload checks the array and calls SetValueOK itself instead of going through
            // a core SetInt for arrays.
            if (valueNames.Length == 0)
            {
                throw new ArgumentException(
                    "Please provide a name for the registry int value to be set"
                );
            }
            RegistryKey rootKey = Registry.CurrentUser;
            // Stored as RegistryValueKind.DWord, which is the kind that GetInt and GetBool can
            // read back as int.
            SetValueOK(rootKey, value, valueNames, subKeyPath, RegistryValueKind.DWord, libCallDepth);
        }


        /// <summary>
        /// Set a registry int value in the   given location of the software  registry.
        /// </summary>
        /// <param name="value">Value to set</param>
        /// <param name="valueName">Name of registry value variable</param>
        /// <param name="subKeyPath">Path within the registry where the variable defined</param>
        /// <param name="rootKey">Key to use as root in search</param>
        public static void SetInt(
            int value,
            string valueName,
            string subKeyPath,
            RegistryKey rootKey
        )
        {
            int libCallDepth = 1;
            SetInt(value, valueName, subKeyPath, rootKey, libCallDepth);
        }


        /// <summary>
        /// Set a registry int value in the   given location of the software   registry.
        /// </summary>
        /// <param name="value">Value to set</param>
        /// <param name="valueNames">
        ///    List of possible names for the registry value. If the
        ///    value already exists under any of these names, it is changed.
        /// </param>
        /// <param name="subKeyPath">Path within the registry where the variable defined</param>
        /// <param name="rootKey">Key to use as root in search</param>
        public static void SetInt(
            int value,
            string[] valueNames,
            string subKeyPath,
            RegistryKey rootKey
        )
        {
            int libCallDepth = 1;
            if (valueNames.Length == 0)
            {
                throw new ArgumentException(
                    "Please provide a name for the registry int value to be set"
                );
            }
            SetValueOK(rootKey, value, valueNames, subKeyPath, RegistryValueKind.DWord, libCallDepth);
        }


        /// <summary>
        /// Implementation of public SetInt.
        /// </summary>
        internal static void SetInt(
            int value,
            string valueName,
            string subKeyPath,
            RegistryKey rootKey,
            int libCallDepth
        )
        {
            libCallDepth++;
            SetValueOK(rootKey, value, valueName, subKeyPath, RegistryValueKind.DWord, libCallDepth);
        }


        /// <summary>
        /// Get a registry bool value from the   current user part of the software registry.
        /// If no such value exists, a default value is returned.
        /// </summary>
        /// <param name="valueName">Name of the state variable to get</param>
        /// <param name="subKeyPath">Path within the registry where the variable is defined</param>
        /// <param name="defaultValue">Value to return if no such value from registry</param>
        /// <returns>Value of the registry variable, or default value if no such value</returns>
        public static bool GetBool(
            string valueName,
            string subKeyPath,
            bool defaultValue
        )
        {
            int libCallDepth = 1;
            return GetBool(valueName, subKeyPath, defaultValue, Registry.CurrentUser, libCallDepth);
        }


        /// <summary>
        /// Get a registry bool value from the   current user part of the software registry.
        /// If no such value exists, a default value is returned.
        /// </summary>
        /// <param name="valueNames">
        ///    List of possible names for the registry value. The
        ///    first existing value encountered is returned. If no existing
        ///    values found, the default value is returned.
        /// </param>
        /// <param name="subKeyPath">Path within the registry where the variable is defined</param>
        /// <param name="defaultValue">Value to return if no such value from registry</param>
        /// <returns>Value of the registry variable, or default value if no such value</returns>
        public static bool GetBool(
            string[] valueNames,
            string subKeyPath,
            bool defaultValue
        )
        {
            int libCallDepth = 1;
            return GetBool(valueNames, subKeyPath, defaultValue, Registry.CurrentUser, libCallDepth);
        }


        /// <summary>
        /// Get a registry bool value from the   given location in the software
        /// registry. If no such value exists, a default value is returned.
        /// </summary>
        /// <param name="valueName">Name of the state variable to get</param>
        /// <param name="subKeyPath">Path within the registry where the variable is defined</param>
        /// <param name="defaultValue">Value to return if no such value from registry</param>
        /// <param name="rootKey">Key to use as root</param>
        /// <returns>Value of the registry variable, or default value if no such value</returns>
        public static bool GetBool(
            string valueName,
            string subKeyPath,
            bool defaultValue,
            RegistryKey rootKey
        )
        {
            int libCallDepth = 1;
            return GetBool(valueName, subKeyPath, defaultValue, rootKey, libCallDepth);
        }


        /// <summary>
        /// Get a registry bool value from the   given location in the software
        /// registry. If no such value exists, a default value is returned.
        /// </summary>
        /// <param name="valueNames">
        ///    List of possible names for the registry value. The
        ///    first existing value encountered is returned. If no existing
        ///    values found, the default value is returned.
        /// </param>
        /// <param name="subKeyPath">Path within the registry where the variable is defined</param>
        /// <param name="defaultValue">Value to return if no such value from registry</param>
        /// <param name="rootKey">Key to use as root</param>
        /// <returns>Value of the registry variable, or default value if no such value</returns>
        public static bool GetBool(
            string[] valueNames,
            string subKeyPath,
            bool defaultValue,
            RegistryKey rootKey
        )
        {
            int libCallDepth = 1;
            return GetBool(valueNames, subKeyPath, defaultValue, rootKey, libCallDepth);
        }


        /// <summary>
        /// Implementation of GetBool.
        /// </summary>
        internal static bool GetBool(
            string valueName,
            string subKeyPath,
            bool defaultValue,
            RegistryKey rootKey,
            int libCallDepth
        )
        {
            libCallDepth++;
            // Booleans are stored as DWord 0 or 1. On reading, any non-zero DWord counts as true,
            // so a stored 2 also reads as true. A value of another kind gives the default.
            int? result = GetValue(rootKey, subKeyPath, valueName, libCallDepth) as int?;
            if (result == null)
            {
                return defaultValue;
            }
            // Comparing the nullable to 0 is done after the null test, so here it only sees a real
            // value.
            return (result != 0);
        }


        /// <summary>
        /// Implementation of GetBool.
        /// </summary>
        private static bool GetBool(
            string[] valueNames,
            string subKeyPath,
            bool defaultValue,
            RegistryKey rootKey,
            int libCallDepth
        )
        {
            libCallDepth++;
            if (valueNames.Length == 0)
            {
                throw new ArgumentException(
                    "Please provide a name for the bool registry value to be retrieved"
                );
            }
            int? result = GetValue(rootKey, subKeyPath, valueNames, libCallDepth) as int?;
            if (result == null)
            {
                return defaultValue;
            }
            return (result != 0);
        }


        /// <summary>
        /// Set a registry bool value in the current user part of the   registry.
        /// </summary>
        /// <param name="value">Value to set</param>
        /// <param name="valueName">Name of registry value variable</param>
        /// <param name="subKeyPath">Path within the registry where the variable defined</param>
        public static void SetBool(
            bool value,
            string valueName,
            string subKeyPath
        )
        {
            int libCallDepth = 1;
            SetBool(value, valueName, subKeyPath, Registry.CurrentUser, libCallDepth);
        }


        /// <summary>
        /// Set a registry bool value in the current user part of the   registry.
        /// </summary>
        /// <param name="value">Value to set</param>
        /// <param name="valueNames">
        ///    List of possible names for the registry value. If the
        ///    value already exists under any of these names, it is changed.
        /// </param>
        /// <param name="subKeyPath">Path within the registry where the variable defined</param>
        public static void SetBool(
            bool value,
            string[] valueNames,
            string subKeyPath
        )
        {
            int libCallDepth = 1;
            if (valueNames.Length == 0)
            {
                throw new ArgumentException(
                    "Please provide a name for the registry bool value to be set"
                );
            }
            RegistryKey rootKey = Registry.CurrentUser;
            // True is written as 1 and false as 0, which matches how the read side checks for
            // non-zero.
            int val = (value ? 1 : 0);
            SetValueOK(rootKey, val, valueNames, subKeyPath, RegistryValueKind.DWord, libCallDepth);
        }


        /// <summary>
        /// Set a registry bool value in the   given location of the software  registry.
        /// </summary>
        /// <param name="value">Value to set</param>
        /// <param name="valueName">Name of registry value variable</param>
        /// <param name="subKeyPath">Path within the registry where the variable defined</param>
        /// <param name="rootKey">Key to use as root in search</param>
        public static void SetBool(
            bool value,
            string valueName,
            string subKeyPath,
            RegistryKey rootKey
        )
        {
            int libCallDepth = 1;
            SetBool(value, valueName, subKeyPath, rootKey, libCallDepth);
        }


        /// <summary>
        /// Set a registry bool value in the   given location of the software  registry.
        /// </summary>
        /// <param name="value">Value to set</param>
        /// <param name="valueNames">
        ///    List of possible names for the registry value. If the
        ///    value already exists under any of these names, it is changed.
        /// </param>
        /// <param name="subKeyPath">Path within the registry where the variable defined</param>
        /// <param name="rootKey">Key to use as root in search</param>
        public static void SetBool(
            bool value,
            string[] valueNames,
            string subKeyPath,
            RegistryKey rootKey
        )
        {
            int libCallDepth = 1;
            if (valueNames.Length == 0)
            {
                throw new ArgumentException(
                    "Please provide a name for the registry bool value to be set"
                );
            }
            int val = (value ? 1 : 0);
            SetValueOK(rootKey, val, valueNames, subKeyPath, RegistryValueKind.DWord, libCallDepth);
        }


        /// <summary>
        /// Implementation of public SetBool.
        /// </summary>
        internal static void SetBool(
            bool value,
            string valueName,
            string subKeyPath,
            RegistryKey rootKey,
            int libCallDepth
        )
        {
            // The same 1/0 mapping as the other setters. This core method does no name check of
            // its own, so an empty name writes the key's default value.
            int val = (value ? 1 : 0);
            SetValueOK(rootKey, val, valueName, subKeyPath, RegistryValueKind.DWord, libCallDepth);
        }


        /// <summary>
        /// Get a binary registry value from the   current user part of the software registry.
        /// If no such value exists, a default value is returned.
        /// </summary>
        /// <param name="valueName">Name of the state variable to get</param>
        /// <param name="subKeyPath">Path within the registry where the variable is defined</param>
        /// <param name="defaultValue">Value to return if no such value from registry</param>
        /// <returns>Value of the registry variable, or default value if no such value</returns>
        public static byte[] GetBinary(
            string valueName,
            string subKeyPath,
            byte[] defaultValue
        )
        {
            int libCallDepth = 1;
            return GetBinary(valueName, subKeyPath, defaultValue, Registry.CurrentUser, libCallDepth);
        }


        /// <summary>
        /// Get a binary registry value from the   current user part of the software registry.
        /// If no such value exists, a default value is returned.
        /// </summary>
        /// <param name="valueNames">
        ///    List of possible names for the registry value. The
        ///    first existing value encountered is returned. If no existing
        ///    values found, the default value is returned.
        /// </param>
        /// <param name="subKeyPath">Path within the registry where the variable is defined</param>
        /// <param name="defaultValue">Value to return if no such value from registry</param>
        /// <returns>Value of the registry variable, or default value if no such value</returns>
        public static byte[] GetBinary(
            string[] valueNames,
            string subKeyPath,
            byte[] defaultValue
        )
        {
            int libCallDepth = 1;
            return GetBinary(valueNames, subKeyPath, defaultValue, Registry.CurrentUser, libCallDepth);
        }


        /// <summary>
        /// Get a binary registry value from the   given location in the software
        /// registry. If no such value exists, a default value is returned.
        /// </summary>
        /// <param name="valueName">Name of the state variable to get</param>
        /// <param name="subKeyPath">Path within the registry where the variable is defined</param>
        /// <param name="defaultValue">Value to return if no such value from registry</param>
        /// <param name="rootKey">Key to use as root</param>
        /// <returns>Value of the registry variable, or default value if no such value</returns>
        public static byte[] GetBinary(
            string valueName,
            string subKeyPath,
            byte[] defaultValue,
            RegistryKey rootKey
        )
        {
            int libCallDepth = 1;
            return GetBinary(valueName, subKeyPath, defaultValue, rootKey, libCallDepth);
        }


        /// <summary>
        /// Get a binary registry value from the   given location in the software
        /// registry. If no such value exists, a default value is returned.
        /// </summary>
        /// <param name="valueNames">
        ///    List of possible names for the registry value. The
        ///    first existing value encountered is returned. If no existing
        ///    values found, the default value is returned.
        /// </param>
        /// <param name="subKeyPath">Path within the registry where the variable is defined</param>
        /// <param name="defaultValue">Value to return if no such value from registry</param>
        /// <param name="rootKey">Key to use as root</param>
        /// <returns>Value of the registry variable, or default value if no such value</returns>
        public static byte[] GetBinary(
            string[] valueNames,
            string subKeyPath,
            byte[] defaultValue,
            RegistryKey rootKey
        )
        {
            int libCallDepth = 1;
            return GetBinary(valueNames, subKeyPath, defaultValue, rootKey, libCallDepth);
        }


        /// <summary>
        /// Implementation of GetBinary.
        /// </summary>
        private static byte[] GetBinary(
            string valueName,
            string subKeyPath,
            byte[] defaultValue,
            RegistryKey rootKey,
            int libCallDepth
        )
        {
            libCallDepth++;
            // Only REG_BINARY values unboxe as byte[]. Other kinds give the default. The default
            // array reference is returned as it is when the value is missing.
            byte[] result = GetValue(rootKey, subKeyPath, valueName, libCallDepth) as byte[];
            if (result == null)
            {
                return defaultValue;
            }
            else
            {
                return result;
            }
        }


        /// <summary>
        /// Implementation of GetBinary.
        /// </summary>
        private static byte[] GetBinary(
            string[] valueNames,
            string subKeyPath,
            byte[] defaultValue,
            RegistryKey rootKey,
            int libCallDepth
        )
        {
            libCallDepth++;
            if (valueNames.Length == 0)
            {
                throw new ArgumentException(
                    "Please provide a name for the binary registry value to be retrieved"
                );
            }
            byte[] result = GetValue(rootKey, subKeyPath, valueNames, libCallDepth) as byte[];
            if (result == null)
            {
                return defaultValue;
            }
            else
            {
                return result;
            }
        }


        /// <summary>
        /// Set a registry binary value in the   current user part of the software registry.
        /// </summary>
        /// <param name="value">Value to set</param>
        /// <param name="valueName">Name of registry value variable</param>
        /// <param name="subKeyPath">Path within the registry where the variable defined</param>
        public static void SetBinary(
            byte[] value,
            string valueName,
            string subKeyPath
        )
        {
            int libCallDepth = 1;
            SetBinary(value, valueName, subKeyPath, Registry.CurrentUser, libCallDepth);
        }


        /// <summary>
        /// Set a registry binary value in the current user part of the software registry.
        /// </summary>
        /// <param name="value">Value to set</param>
        /// <param name="valueNames">
        ///    List of possible names for the registry value. If the
        ///    value already exists under any of these names, it is changed.
        /// </param>
        /// <param name="subKeyPath">Path within the registry where the variable defined</param>
        public static void SetBinary(
            byte[] value,
            string[] valueNames,
            string subKeyPath
        )
        {
            int libCallDepth = 1;
            SetBinary(value, valueNames, subKeyPath, Registry.CurrentUser, libCallDepth);
        }

        /// <summary>
        /// Set a registry binary value in the   given location of the software  registry.
        /// </summary>
        /// <param name="value">Value to set</param>
        /// <param name="valueName">Name of registry value variable</param>
        /// <param name="subKeyPath">Path within the registry where the variable defined</param>
        /// <param name="rootKey">Key to use as root in search</param>
        public static void SetBinary(
            byte[] value,
            string valueName,
            string subKeyPath,
            RegistryKey rootKey
        )
        {
            int libCallDepth = 1;
            SetBinary(value, valueName, subKeyPath, rootKey, libCallDepth);
        }


        /// <summary>
        /// Set a registry binary value in the   given location of the software  registry.
        /// </summary>
        /// <param name="value">Value to set</param>
        /// <param name="valueNames">
        ///    List of possible names for the registry value. If the
        ///    value already exists under any of these names, it is changed.
        /// </param>
        /// <param name="subKeyPath">Path within the registry where the variable defined</param>
        /// <param name="rootKey">Key to use as root in search</param>
        public static void SetBinary(
            byte[] value,
            string[] valueNames,
            string subKeyPath,
            RegistryKey rootKey
        )
        {
            int libCallDepth = 1;
            SetBinary(value, valueNames, subKeyPath, rootKey, libCallDepth);
        }

        /// <summary>
        /// Implementation of public SetBinary.
        /// </summary>
        private static void SetBinary(
            byte[] value,
            string valueName,
            string subKeyPath,
            RegistryKey rootKey,
            int libCallDepth
        )
        {
            libCallDepth++;
            // Null is refused here because SetValueOK would turn it into a delete.
            if (value == null)
            {
                throw new ArgumentNullException(
                    "value",
                    "Cannot set a registry binary value to null"
                );
            }
            // The bytes are written as RegistryValueKind.Binary. GetBinary reads back the same
            // kind.
            SetValueOK(rootKey, value, valueName, subKeyPath, RegistryValueKind.Binary, libCallDepth);
        }


        /// <summary>
        /// Implementation of public SetBinary.
        /// </summary>
        private static void SetBinary(
            byte[] value,
            string[] valueNames,
            string subKeyPath,
            RegistryKey rootKey,
            int libCallDepth
        )
        {
            libCallDepth++;
            if (value == null)
            {
                throw new ArgumentNullException(
                    "value",
                    "Cannot set a registry binary value to null"
                );
            }
            if (valueNames.Length == 0)
            {
                throw new ArgumentException(
                    "Please provide a name for the registry string value to be set"
                );
            }
            SetValueOK(rootKey, value, valueNames, subKeyPath, RegistryValueKind.Binary, libCallDepth);
        }


        /// <summary>
        /// Delete a named value from the current user part of the software
        /// registry. Does not insist on ther value actually existing.
        /// </summary>
        /// <param name="valueName">Name of value to delete</param>
        /// <param name="subKeyPath">Path within the registry where the variable is defined</param>
        public static void DeleteValue(
            string valueName,
            string subKeyPath
        )
        {
            int libCallDepth = 1;
            // Deleting goes through the same CreateSubKey step as writing, so the key path is
            // created if it is missing, even though no value is written.
            DeleteValueOK(Registry.CurrentUser, valueName, subKeyPath, libCallDepth);
        }


        /// <summary>
        /// Delete named values from the given location of the software
        /// registry. Does not insist on ther values actually existing.
        /// </summary>
        /// <param name="valueNames">Names of values to delete</param>
        /// <param name="subKeyPath">Path within the registry where the variable is defined</param>
        /// <param name="rootKey">Starting key</param>
        public static void DeleteValue(
            string[] valueNames,
            string subKeyPath,
            RegistryKey rootKey
        )
        {
            int libCallDepth = 1;
            // Each name is deleted on its own. A failure on one name is not reported and does not
            // stop the others, because the bool from DeleteValueOK is dropped.
            if (valueNames.Length == 0)
            {
                throw new ArgumentException(
                    "Cannot delete a value for zero value names."
                );
            }
            foreach (string name in valueNames)
            {
                DeleteValueOK(rootKey, name, subKeyPath, libCallDepth);
            }
        }


        /// <summary>
        /// Delete a named value from the given location of the software
        /// registry. Does not insist on ther value actually existing.
        /// </summary>
        /// <param name="valueName">Name of value to delete</param>
        /// <param name="subKeyPath">Path within the registry where the variable is defined</param>
        /// <param name="rootKey">Location to search from</param>
        public static void DeleteValue(
            string valueName,
            string subKeyPath,
            RegistryKey rootKey
        )
        {
            int libCallDepth = 1;
            DeleteValueOK(rootKey, valueName, subKeyPath, libCallDepth);
        }


        /// <summary>
        /// Delete named values from the current user part of the software
        /// registry. Does not insist on ther values actually existing.
        /// </summary>
        /// <param name="valueNames">Names of values to delete</param>
        /// <param name="subKeyPath">Path within the registry where the variable is defined</param>
        public static void DeleteValue(
            string[] valueNames,
            string subKeyPath
        )
        {
            int libCallDepth = 1;
            if (valueNames.Length == 0)
            {
                throw new ArgumentException(
                    "Cannot delete a value for zero value names."
                );
            }
            foreach (string name in valueNames)
            {
                DeleteValueOK(Registry.CurrentUser, name, subKeyPath, libCallDepth);
            }
        }


        /// <summary>
        /// Delete a sub key from the software registry. The search is ebgun in the current
        /// user's part of the registry.
        /// </summary>
        /// <param name="subKeyPath">Path for key to delete</param>
        /// <returns>True if the key was deleted or not present, 
        /// false if key couldn't be deleted because of child keys or lack of
        /// user rights</returns>
        public static bool DeleteSubKey(
            string subKeyPath
        )
        {
            int libCallDepth = 1;
            // Only a key with no child keys can be deleted. A key that has children gives false,
            // as does a rights failure.
            return DeleteSubKeyOK(Registry.CurrentUser, subKeyPath, libCallDepth);
        }


        /// <summary>
        /// Delete a sub key from the software registry.
        /// </summary>
        /// <param name="rootKey">Key to use to root search</param>
        /// <param name="subKeyPath">Path for key to delete</param>
        /// <returns>True if the key was deleted or not present, 
        /// false if key couldn't be deleted because of child keys or lack of
        /// user rights</returns>
        public static bool DeleteSubKey(
            RegistryKey rootKey,
            string subKeyPath
        )
        {
            int libCallDepth = 1;
            return DeleteSubKeyOK(rootKey, subKeyPath, libCallDepth);
        }


        /// <summary>
        /// Get the sub-key names below a named sub key.
        /// </summary>
        /// <param name="parentKeyPath">Path of parent sub-key.</param>
        /// <returns>The names of all sub-keys.</returns>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="parentKeyPath"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// If <paramref name="parentKeyPath"/> contains too many characters.
        /// </exception>
        /// <remarks>
        /// If the sub-key referred to by <paramref name="parentKeyPath"/> doesn't exist, 
        /// or if the code doesn't have <code>Query</code> and 
        /// <code>EnumerateSubKeys</code> rights on this key, then 
        /// an empty string array is returned.
        /// </remarks>
        public static string[] GetSubKeys(
            string parentKeyPath
        )
        {
            int libCallDepth = 1;
            return GetSubKeys(parentKeyPath, Registry.CurrentUser, libCallDepth);
        }


        /// <summary>
        /// Get the sub-key names below a named sub key.
        /// </summary>
        /// <param name="parentKeyPath">Path of parent sub-key.</param>
        /// <param name="rootKey">Root key context for the search</param>
        /// <returns>The names of all sub-keys.</returns>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="parentKeyPath"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// If <paramref name="parentKeyPath"/> contains too many characters.
        /// </exception>
        /// <remarks>
        /// If the sub-key referred to by <paramref name="parentKeyPath"/> doesn't exist, 
        /// or if the code doesn't have <code>Query</code> and 
        /// <code>EnumerateSubKeys</code> rights on this key, then 
        /// an empty string array is returned.
        /// </remarks>
        public static string[] GetSubKeys(
            string parentKeyPath,
            RegistryKey rootKey
        )
        {
            int libCallDepth = 1;
            return GetSubKeys(parentKeyPath, rootKey, libCallDepth);
        }


        /// <summary>
        /// Implementation of GetSubKeys.
        /// </summary>
        private static string[] GetSubKeys(
            string parentKeyPath,
            RegistryKey rootKey,
            int libCallDepth
        )
        {
            libCallDepth++;
            string message;

            if (parentKeyPath == null)
            {
                message = "Please provide a parent path for the sub-keys to be enumerated.";
                throw new ArgumentNullException("parentKeyPath", message);
            }

            // This limit is checked against the whole path string, not against each segment, so a
            // deep path longer than 255 characters is refused even if every part is short.
            if (parentKeyPath.Length > MaxSubKeyPathLen)
            {
                message = string.Format(
                            "Please provide a parent path with no more than {0} characters.",
                            MaxSubKeyPathLen
                        );
                throw new ArgumentException(message);
            }

            string[] names = new string[0];

            RegistryKey parentKey = null;
            try
            {
                // OpenSubKey returns null for a missing key and for one that cannot be read
                // because of rights, so both cases give the empty array.
                parentKey = OpenSubKey(rootKey, parentKeyPath, libCallDepth);
                if (parentKey == null)
                {
                    return names;
                }
                return parentKey.GetSubKeyNames();
            }
            catch (System.Security.SecurityException)
            {
                return names;
            }
            catch (ObjectDisposedException ode)
            {
                throw new ArgumentException(
                    "Please provide an open root key, closed keys cannot be accessed", 
                    "rootKey",
                    ode
                );
            }
            finally
            {
                // The opened key is closed on every path, including the early returns inside the
                // try.
                if (parentKey != null)
                {
                    parentKey.Close();
                }
            }
        }


        /// <summary>
        /// Get the value names at a key in the software registry.
        /// </summary>
        /// <param name="keyPath">The path to the key whose values are to be enumerated</param>
        /// <returns>The value names. If no value names are found, the array will have zero-length.</returns>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="keyPath"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// If <paramref name="keyPath"/> contains too many characters.
        /// </exception>
        /// <remarks>
        /// If the key referred to by <paramref name="keyPath"/> doesn't exist or the code doesn't 
        /// have <code>Query</code> and<code>EnumerateSubKeys</code> rights on the key, then an empty 
        /// string array is returned.
        /// </remarks>
        public static string[] GetValueNames(
            string keyPath
        )
        {
            int libCallDepth = 1;
            return GetValueNames(keyPath, Registry.CurrentUser, libCallDepth);
        }


        /// <summary>
        /// Get the value names at a key in the software registry.
        /// </summary>
        /// <param name="keyPath">The path to the key whose values are to be enumerated</param>
        /// <param name="rootKey">Key to use as root in each search</param>
        /// <returns>The value names. If no value names are found, the array will have zero-length.</returns>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="keyPath"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// If <paramref name="keyPath"/> contains too many characters.
        /// </exception>
        /// <remarks>
        /// If the key referred to by <paramref name="keyPath"/> doesn't exist or the code doesn't 
        /// have <code>Query</code> and<code>EnumerateSubKeys</code> rights on the key, then an empty 
        /// string array is returned.
        /// </remarks>
        public static string[] GetValueNames(
            string keyPath,
            RegistryKey rootKey
        )
        {
            int libCallDepth = 1;
            return GetValueNames(keyPath, rootKey, libCallDepth);
        }


        /// <summary>
        /// Implementation of GetValueNames.
        /// </summary>
        private static string[] GetValueNames(
            string keyPath,
            RegistryKey rootKey,
            int libCallDepth
        )
        {
            libCallDepth++;
            string message;

            if (keyPath == null)
            {
                message = "Please provide a key for the values to be enumerated.";
                throw new ArgumentNullException("keyPath", message);
            }

            if (keyPath.Length > MaxSubKeyPathLen)
            {
                message = string.Format(
                            "Please provide a key path with no more than {0} characters.",
                            MaxSubKeyPathLen
                        );
                throw new ArgumentException(message, "keyPath");
            }

            string[] names = new string[0];
            RegistryKey key = null;

            try
            {
                key = OpenSubKey(rootKey, keyPath, libCallDepth);
                if (key == null)
                {
                    return names;
                }
                // This returns the names the key reports. A key that has only its default value
                // set may report an empty name for it.
                return key.GetValueNames();
            }
            catch (SecurityException)
            {
                return names;
            }
            catch (ObjectDisposedException ode)
            {
                throw new ArgumentException(
                    "Please provide an open root key, closed keys cannot be accessed", 
                    "rootKey",
                    ode
                );
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }


        /// <summary>
        /// Gets the type of the registry value, indicating what exactly is stored.
        /// </summary>
        /// <param name="keyPath">The path to the registry key containing the value</param>
        /// <param name="valueName">The name of the value in the registry</param>
        /// <returns>The type of the value in the registry</returns>
        /// <exception cref="ArgumentException">
        /// If <paramref name="keyPath"/> doesn't exist, if the value <paramref name="valueName"/>
        /// doesn't exist within <paramref name="keyPath"/>,
        /// or if the user lacks the permissions or registry rights to read it.
        /// </exception>
        public static RegistryValueKind GetValueKind(
            string keyPath,
            string valueName
        )
        {
            int libCallDepth = 1;
            return GetValueKind(keyPath, valueName, Microsoft.Win32.Registry.CurrentUser, libCallDepth);
        }


        /// <summary>
        /// Gets the type of the registry value, indicating what exactly is stored.
        /// </summary>
        /// <param name="keyPath">The path to the registry key containing the value</param>
        /// <param name="valueName">The name of the value in the registry</param>
        /// <param name="rootKey">Root key to use for accessing registry</param>
        /// <returns>The type of the value in the registry</returns>
        /// <exception cref="ArgumentException">
        /// If <paramref name="keyPath"/> doesn't exist, if the value <paramref name="valueName"/>
        /// doesn't exist within <paramref name="keyPath"/>,
        /// or if the user lacks the permissions or registry rights to read it.
        /// </exception>
        public static RegistryValueKind GetValueKind(
            string keyPath,
            string valueName,
            RegistryKey rootKey
        )
        {
            int libCallDepth = 1;
            return GetValueKind(keyPath, valueName, rootKey, libCallDepth);
        }


        /// <summary>
        /// Implementation of GetValueKind.
        /// </summary>
        private static RegistryValueKind GetValueKind(
            string keyPath,
            string valueName,
            RegistryKey rootKey,
            int libCallDepth
        )
        {
            libCallDepth++;
            string message;
            // Unlike the other readers, this one throws when the key cannot be opened, because no
            // RegistryValueKind stands for "missing".
            RegistryKey key = OpenSubKey(rootKey, keyPath, libCallDepth);
            if (key == null)
            {
                throw new ArgumentException(
                    "RegistryHelper: Failed to get type, cannot open key"
                );
            }
            try
            {
                // RegistryKey.GetValueKind throws IOException when the value does not exist.
                // Rights failures are also mapped to ArgumentException, so callers only need one
                // catch.
                return key.GetValueKind(valueName);
            }
            catch (IOException ioe)
            {
                message = "RegistryHelper: Failed to get type, value does not exist";
                throw new ArgumentException(message, ioe);
            }
            catch (SecurityException se)
            {
                message = "RegistryHelper: Failed to get type, user does not have permissions to read";
                throw new ArgumentException(message, se);
            }
            catch (UnauthorizedAccessException uae)
            {
                message = "RegistryHelper: Failed to get type, user does not have necessary registry rights";
                throw new ArgumentException(message, uae);
            }
            finally
            {
                // The key is known not to be null here, because the null case threw before the
                // try.
                key.Close();
            }
        }


        /// <summary>
        /// Determine if a value exists in the current user's part of the registry.
        /// </summary>
        /// <param name="valueName">Name to check for</param>
        /// <param name="subKeyPath">Search path</param>
        /// <returns>True if the given value exists in the search path</returns>
        public static bool Exists(
            string valueName,
            string subKeyPath
        )
        {
            int libCallDepth = 1;
            return ValueExists(valueName, subKeyPath, Registry.CurrentUser, libCallDepth);
        }


        /// <summary>
        /// Determine if a value exists.
        /// </summary>
        /// <param name="valueName">Name to check for</param>
        /// <param name="subKeyPath">Search path</param>
        /// <param name="rootKey">Root key to use in search</param>
        /// <returns>True if the given value exists in the search path</returns>
        public static bool Exists(
            string valueName,
            string subKeyPath,
            RegistryKey rootKey
        )
        {
            int libCallDepth = 1;
            return ValueExists(valueName, subKeyPath, rootKey, libCallDepth);
        }


        /// <summary>
        /// Implementation of Exists.
        /// </summary>
        private static bool ValueExists(
            string valueName,
            string keyPath,
            RegistryKey rootKey,
            int libCallDepth
        )
        {
            libCallDepth++;
            string message;

            if (keyPath == null)
            {
                message = "Please provide a path for the value to be tested.";
                throw new ArgumentNullException("keyPath", message);
            }
            if (keyPath.Length > MaxSubKeyPathLen)
            {
                message = string.Format(
                        "Please provide a path with no more than {0} characters.",
                        MaxSubKeyPathLen
                    );
                throw new ArgumentException(message, "keyPath");
            }

            try
            {
                RegistryKey key = OpenSubKey(rootKey, keyPath, libCallDepth);
                if (key == null)
                {
                    return false;
                }
                try
                {
                    // A value counts as present if it can be read. A value that exists but cannot
                    // be read because of rights is reported as missing.
                    return GetValueFromSubKey(key, valueName, libCallDepth) != null;
                }
                finally
                {
                    // The inner finally closes the key even when GetValueFromSubKey throws, before
                    // the outer catches run.
                    key.Close();
                }
            }
            catch (SecurityException)
            {
                return false;
            }
            catch (ObjectDisposedException ode)
            {
                throw new ArgumentException(
                    "Please provide an open root key, closed keys cannot be accessed", 
                    "rootKey",
                    ode
                );
            }
        }


        /// <summary>
        /// Determine if a sub-key exists in the current user's part of the registry.
        /// </summary>
        /// <param name="subKeyPath">Key to check for</param>
        /// <returns>True if the given key exists </returns>
        public static bool Exists(
            string subKeyPath
        )
        {
            int libCallDepth = 1;
            return KeyExists(subKeyPath, Registry.CurrentUser, libCallDepth);
        }


        /// <summary>
        /// Determine if a sub-key exists.
        /// </summary>
        /// <param name="keyPath">Key to check for</param>
        /// <param name="rootKey">Search path</param>
        /// <returns>True if the given key exists in the search path</returns>
        public static bool Exists(
            string keyPath,
            RegistryKey rootKey
        )
        {
            int libCallDepth = 1;
            return KeyExists(keyPath, rootKey, libCallDepth);
        }


        /// <summary>
        /// Implementation of Exists.
        /// </summary>
        private static bool KeyExists(
            string keyPath,
            RegistryKey rootKey,
            int libCallDepth
        )
        {
            libCallDepth++;
            string message;

            if (keyPath == null)
            {
                message = "Please provide the key to be tested.";
                throw new ArgumentNullException("keyPath", message);
            }
            if (keyPath.Length > MaxSubKeyPathLen)
            {
                message = string.Format(
                        "Please provide a path with no more than {0} characters.",
                        MaxSubKeyPathLen
                    );
                throw new ArgumentException(message, "keyPath");
            }

            try
            {
                // RegistryKey.OpenSubKey is called directly here, not the helper, so that rights
                // exceptions reach the catches below.
                RegistryKey key = rootKey.OpenSubKey(keyPath);
                if (key == null)
                {
                    return false;
                }
                key.Close();
                return true;
            }
            catch (SecurityException)
            {
                // A rights failure on opening means something is at that path, so it counts as
                // existing. This is the opposite of the value check, which treats unreadable as
                // missing.
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
            catch (ObjectDisposedException ode)
            {
                throw new ArgumentException(
                    "Please provide an open root key, closed keys cannot be accessed", 
                    "rootKey",
                    ode
                );
            }
        }


        /// <summary>
        /// Get a string value from the software registry
        /// </summary>
        /// <param name="valueName">Name of the value to get</param>
        /// <param name="subKeyPath">Path within the registry where the value is defined</param>
        /// <returns>The first string value found in the licence search sequence, or null</returns>
        public static string GetLicenceString(
            string valueName,
            string subKeyPath
        )
        {
            // The licence roots are searched in order, and the first value of any kind is
            // returned. A non-string value found first makes the result null without trying later
            // roots.
            return GetLicenceValue(subKeyPath, valueName, 1) as string;
        }


        /// <summary>
        /// Set a string value in the registry, creating missing keys in the value path if
        /// needed. Thia will only work if running as elevated administrator.
        /// </summary>
        [Obsolete("Use SetLicenceStringOK instead", false)]
        public static void SetLicenceString(
            bool allUsers,
            string value,
            string valueName,
            string subKeyPath
        )
        {
            int libCallDepth = 1;
            // allUsers selects LocalMachine, which needs elevation to write. Without it, the write
            // fails quietly, and this overload gives no sign of that.
            RegistryKey rootKey = (allUsers ? Registry.LocalMachine : Registry.CurrentUser);
            SetValueOK(rootKey, value, valueName, subKeyPath, RegistryValueKind.String, libCallDepth);
        }


        /// <summary>
        /// Set a string value in the registry, creating missing keys in the value path if
        /// needed. Thia will only work if running as elevated administrator.
        /// </summary>
        public static bool SetLicenceStringOK(
            bool allUsers,
            string value,
            string valueName,
            string subKeyPath
        )
        {
            int libCallDepth = 1;
            RegistryKey rootKey = (allUsers ? Registry.LocalMachine : Registry.CurrentUser);
            // Returns false when the write is refused for rights reasons. A null value deletes the
            // named value instead of writing one.
            return SetValueOK(rootKey, value, valueName, subKeyPath, RegistryValueKind.String, libCallDepth);
        }


        /// <summary>
        /// Copy a key and all its values to a new destination. Both the source and
        /// destination paths are relative to the given root key.
        /// </summary>
        /// <param name="srcPath">Path to key to be copied</param>
        /// <param name="destPath">Path to copy to</param>
        /// <param name="rootKey">Key to use as root</param>
        /// <returns>True if copy succeeded, false if insufficient rights or missing source</returns>
        public static bool CopyKey(
            string srcPath,
            string destPath,
            RegistryKey rootKey
        )
        {
            int libCallDepth = 1;
            // Only the values of the source key are copied. Its child keys are not copied.
            return CopyKeyOK(rootKey, srcPath, destPath, libCallDepth);

        }
        #endregion




        /// <summary>
        /// Root keys in the order they are searched for licence values; the first value found wins.
        /// </summary>
        private static RegistryKey[] licenceRegistrySearchSequence = new RegistryKey[]
		{
            Registry.CurrentUser, // HKEY_CURRENT_USER\Software\...
			Registry.CurrentUser.OpenSubKey("Software\\Classes\\VirtualStore\\Machine"), // VirtualStore\Machine\Software\...
			Registry.LocalMachine // HKEY_LOCAL_MACHINE\Software\...
		};


        /// <summary>
        /// Get the value of a key from the first root key in the licence search
        /// sequence that holds it.
        /// </summary>
        /// <param name="subKeyPath">The key path of the key to be used.</param>
        /// <param name="valueName">Value name (within the key) of the value to be read.</param>
        /// <param name="libCallDepth">Number of library methods in call stack</param>
        /// <returns>The value, or null if not found.</returns>
        private static object GetLicenceValue(
            string subKeyPath,
            string valueName,
            int libCallDepth
        )
        {
            libCallDepth++;
            // Order matters: the per-user key comes first, then the per-user virtualized copy of
            // machine values, then the machine key itself. The first non-null value wins.
            foreach (RegistryKey rootKey in licenceRegistrySearchSequence)
            {
                // Skipping null here covers the middle root key, which may not exist.
                if (rootKey != null)
                {
                    object value = GetValue(rootKey, subKeyPath, valueName, libCallDepth);
                    if (value != null)
                    {
                        return value;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Gets a value from the registry. The <code>subKeyPath</code> must exist within the root key.
        /// </summary>
        /// <param name="rootKey">Key to which <code>subKeyPath</code> is relative</param>
        /// <param name="subKeyPath">Path to key holding the value</param>
        /// <param name="valueName">Name of value within key</param>
        /// <param name="libCallDepth">Number of library methods in call stack</param>
        /// <returns>The value, or null if the key or value doesn't exist</returns>
        private static object GetValue(
            RegistryKey rootKey,
            string subKeyPath,
            string valueName,
            int libCallDepth
        )
        {
            libCallDepth++;
            // A missing key and a key that cannot be read for rights reasons both give null, so
            // callers see both as "value not found".
            RegistryKey subKey = OpenSubKey(rootKey, subKeyPath, libCallDepth);
            if (subKey == null)
            {
                return null;
            }

            try
            {
                return GetValueFromSubKey(subKey, valueName, libCallDepth);
            }
            finally
            {
                // The sub-key is closed even when reading throws. The returned value is
                // independent of the key, so it stays valid after the close.
                subKey.Close();
            }
        }


        private static object GetValue(
            RegistryKey rootKey,
            string subKeyPath,
            string[] valueNames,
            int libCallDepth
        )
        {
            libCallDepth++;
            // The public paths check this already. It is repeated because this method can also be
            // reached directly from other private callers.
            if (valueNames.Length == 0)
            {
                throw new ArgumentException(
                    "Please provide 1 or more possible names for the registry value to get",
                    "valueNames"
                );
            }
            RegistryKey subKey = OpenSubKey(rootKey, subKeyPath, libCallDepth);
            if (subKey == null)
            {
                return null;
            }
            try
            {
                // Uses the already-open key for all names, so the key is opened once instead of
                // once for each name.
                return GetValue(subKey, valueNames, libCallDepth);
            }
            finally
            {
                subKey.Close();
            }
        }


        /// <summary>
        /// Gets the first existing value from the given subKey that has a name in the given array.
        /// </summary>
        private static object GetValue(
            RegistryKey subKey,
            string[] valueNames,
            int libCallDepth
        )
        {
            libCallDepth++;
            // Returns at the first name whose value is not null, so earlier names take priority
            // over later fallback names.
            foreach (string name in valueNames)
            {
                object value = GetValueFromSubKey(subKey, name, libCallDepth);
                if (value != null)
                {
                    return value;
                }
            }
            return null;
        }

        /// <summary>
        /// Opens the named sub key from within the given root key for reading.
        /// </summary>
        /// <param name="keyPath">Path within registry to open, relative to rootKey</param>
        /// <returns>The opened key, null if no such key found.</returns>
        private static RegistryKey OpenSubKey(
            RegistryKey rootKey,
            string keyPath,
            int libCallDepth
        )
        {
            libCallDepth++;
            try
            {
                // Opened read-only, so keys returned from here cannot be used for writing.
                return rootKey.OpenSubKey(keyPath);
            }
            catch (SecurityException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
            catch (ObjectDisposedException ode)
            {
                throw new ArgumentException(
                    "Please provide an open root key, closed keys cannot be accessed", 
                    "rootKey",
                    ode
                );
            }
        }


        /// <summary>
        /// Get the value of a key from a subkey.
        /// </summary>
        /// <param name="subKey">Open key holding the value</param>
        /// <param name="valueName">Name of value within key</param>
        /// <param name="libCallDepth">Number of library methods in call stack</param>
        /// <returns>The value, or null if missing or not readable</returns>
        private static object GetValueFromSubKey(
            RegistryKey subKey,
            string valueName,
            int libCallDepth
        )
        {
            libCallDepth++;
            try
            {
                // RegistryKey.GetValue returns null for a missing value and expands environment
                // variables in REG_EXPAND_SZ values.
                return subKey.GetValue(valueName);
            }
            catch (SecurityException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }


        private static bool SetValueOK(
            RegistryKey rootKey,
            object value,
            string[] valueNames,
            string subKeyPath,
            RegistryValueKind kind,
            int libCallDepth
        )
        {
            libCallDepth++;
            // An empty list would otherwise make the loop below return false with no write, which
            // would look the same as a rights failure.
            if (valueNames.Length == 0)
            {
                throw new ArgumentException (
                    "Please provide 1 or more possible names for the registry value to set",
                    "valueNames"
                );
            }

            bool result = false;
            foreach (string name in valueNames)
            {
                // After the first successful write, every later name in the list is cleared. For
                // names {"A","B","C"}, a successful write to A deletes B and C. If A cannot be
                // written, B is tried next.
                if (result)
                {
                    // Delete any further existing values.
                    DeleteValueOK(rootKey, name, subKeyPath, libCallDepth);
                }
                else
                {
                    // A false result here, meaning the write was refused, leaves result unset, so
                    // the next name is tried.
                    result = SetValueOK(rootKey, value, name, subKeyPath, kind, libCallDepth);
                }
            }
            // False only when no name in the list could be written.
            return result;
        }


        /// <summary>
        /// Implementation of SetString, but doesn't throw if the 
        /// registry value cannot be set because of a security exception.
        /// </summary>
        /// <param name="value">Value to set</param>
        /// <param name="valueName">Name of registry value variable</param>
        /// <param name="subKeyPath">Path within the registry to place variable at</param>
        /// <param name="kind">The type of value to set</param>
        /// <param name="libCallDepth">Number of library methods in call stack</param>
        /// <returns>Returns false iff a security exception was thrown</returns>
        private static bool SetValueOK(
            RegistryKey rootKey,
            object value,
            string valueName,
            string subKeyPath,
            RegistryValueKind kind,
            int libCallDepth
        )
        {
            libCallDepth++;
            // Null is the delete request. The public typed setters refuse null before getting
            // here, so only direct callers of this method, such as the licence setters, can reach
            // this branch.
            if (value == null)
            {
                // Our caller wants to delete the value, so pass the 
                // request to the delete method ...
                return DeleteValueOK(rootKey, valueName, subKeyPath, libCallDepth);
            }

            try
            {
                // CreateSubKey opens the key for writing and creates any missing keys on the path
                // first, so the value's path never needs to exist beforehand.
                using (RegistryKey key = rootKey.CreateSubKey(subKeyPath))
                {
                    // The kind is passed explicitly so that, for example, an int is stored as DWord
                    // and not in a form chosen by the library.
                    key.SetValue(valueName, value, kind);
                }
                return true;
            }
            catch (SecurityException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }


        /// <summary>
        /// Implementation of DeleteValue, but doesn't throw if the 
        /// registry value cannot be deleted because of a security exception.
        /// </summary>
        /// <param name="rootKey">Key to which <code>keyPath</code> is relative</param>
        /// <param name="valueName">Name of value to delete</param>
        /// <param name="keyPath">Relative path to variable within root key</param>
        /// <param name="libCallDepth">Number of library methods in call stack</param>
        /// <returns>Returns false iff a security exception was thrown</returns>
        internal static bool DeleteValueOK(
            RegistryKey rootKey,
            string valueName,
            string keyPath,
            int libCallDepth
        )
        {
            libCallDepth++;
            try
            {
                // The key is opened for writing through CreateSubKey, because DeleteValue needs
                // write access. A side effect is that a missing key path is created.
                using (RegistryKey key = rootKey.CreateSubKey(keyPath))
                {
                    // Deleting a value that is not there counts as success, which keeps this call
                    // repeatable.
                    if (key.GetValue(valueName) == null)
                    {
                        return true; // nothing to do...
                    }
                    key.DeleteValue(valueName);
                }
                return true;
            }
            catch (SecurityException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }


        private static bool DeleteSubKeyOK(
            RegistryKey rootKey,
            string keyPath,
            int libCallDepth
        )
        {
            libCallDepth++;
            try
            {
                // With false, a missing key is not an error, so a key that was never there returns
                // true.
                bool throwIfNotPresent = false;
                rootKey.DeleteSubKey(keyPath, throwIfNotPresent);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            catch (SecurityException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }


        /// <summary>
        /// Copy a key from one part of the registry to another.
        /// </summary>
        /// <param name="rootKey">Root for source and destination, 
        /// must have write permissions at destination.</param>
        /// <param name="srcPath">Relative path to source</param>
        /// <param name="destPath">Relative path to destination</param>
        /// <param name="libCallDepth">Number of library methods in the call stack. </param>
        /// <returns>True if copy succeeded, false if insufficient rights or missing source</returns>
        private static bool CopyKeyOK(
            RegistryKey rootKey,
            string srcPath,
            string destPath,
            int libCallDepth
        )
        {
            libCallDepth++;
            // Opened read-only. Null means the source is missing or the read was refused, so
            // nothing is created at the destination.
            RegistryKey src = OpenSourceKey(rootKey, srcPath, libCallDepth);
            if (src == null)
            {
                return false;
            }
            // The destination is opened after the source, so a missing source never creates an
            // empty destination key.
            RegistryKey dest = OpenDestinationKey(rootKey, destPath, libCallDepth);
            if (dest == null)
            {
                // The source is already open here and must be closed before the early return,
                // because the finally below only covers the try.
                src.Close();
                return false;
            }

            try
            {
                foreach (string name in src.GetValueNames())
                {
                    object val = src.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                    // The kind is read for each value and written back with it, so the copy keeps
                    // the stored types, such as DWord and Binary. Values with the same names
                    // already at the destination are overwritten.
                    RegistryValueKind kind = src.GetValueKind(name);
                    dest.SetValue(name, val, kind);
                }
                return true;
            }
            finally
            {
                // Both keys are closed even if a read or write throws during the copy. The
                // exception itself still reaches the caller.
                src.Close();
                dest.Close();
            }
        }

        /// <summary>
        /// Open the source key for a copy, relative to the given root key.
        /// </summary>
        /// <param name="srcPath">Path to source key (relative)</param>
        /// <param name="libCallDepth">Number of library methods in call stack</param>
        /// <returns>Source key for copy, or null if can't open for any reason</returns>
        private static RegistryKey OpenSourceKey(
            RegistryKey rootKey,
            string srcPath,
            int libCallDepth
        )
        {
            libCallDepth++;
            try
            {
                // Only SecurityException is mapped to null here. RegistryKey.OpenSubKey returns
                // null itself for a missing key.
                return rootKey.OpenSubKey(srcPath);
            }
            catch (SecurityException)
            {
                return null;
            }
        }


        /// <summary>
        /// Open the destination key for a copy, relative to the given root key.
        /// </summary>
        /// <param name="destPath">Path to destination key (relative)</param>
        /// <param name="libCallDepth">Number of library methods in call stack</param>
        /// <returns>Destination key for copy, or null if can't open for any reason</returns>
        private static RegistryKey OpenDestinationKey(
            RegistryKey rootKey,
            string destPath,
            int libCallDepth
        )
        {
            libCallDepth++;
            try
            {
                // CreateSubKey creates missing keys on the destination path. Only
                // UnauthorizedAccessException is mapped to null here.
                return rootKey.CreateSubKey(destPath);
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
