/*
 * Stores and reads user settings by string key in the application's isolated storage settings
 * dictionary, and maps each period kind to the key its saved period is kept under. Reads go
 * through GetValue or TryGetValue, and writes go through SetValue, which persists the settings on
 * every call. GetPeriod relies on GetValue, so a period must have been saved with SetValue under
 * its key before it can be read.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;

namespace PersonalBudget
{
    public static class Profile
    {
        /// <summary>
        /// get value from user profile and throw an exception if it is missing
        /// </summary>
        /// <param name="paramName">param name</param>
        /// <returns>value for param</returns>
        public static object GetValue(string paramName)
        {
            // Checking Contains first means a missing key always ends in the generic Exception
            // below, which callers such as GetPeriod pass on unchanged.
            if (IsolatedStorageSettings.ApplicationSettings.Contains(paramName))
            {
                return IsolatedStorageSettings.ApplicationSettings[paramName];
            }
            else
            {
                throw new Exception("no param value");
            }
        }

        /// <summary>
        /// get value from user profile
        /// </summary>
        /// <param name="paramName">param name</param>
        /// <param name="result">value for param</param>
        /// <returns>true - success, false - fail</returns>
        public static bool TryGetValue(string paramName, out object result)
        {
            // Same lookup as GetValue, but absence is reported through the return value with
            // result set to null, so callers can branch without catching.
            if (IsolatedStorageSettings.ApplicationSettings.Contains(paramName))
            {
                result = IsolatedStorageSettings.ApplicationSettings[paramName];
                return true;
            }
            else
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// set value for param
        /// </summary>
        /// <param name="paramName">param name</param>
        /// <param name="value">value</param>
        public static void SetValue(string paramName, object value)
        {
            IsolatedStorageSettings store = IsolatedStorageSettings.ApplicationSettings;
            // An existing key is overwritten through the indexer and a new key is added, so the
            // method works the same for first and later writes.
            if (store.Contains(paramName))
            {
                store[paramName] = value;
            }
            else
            {
                store.Add(paramName, value);
            }
            // Save writes the settings dictionary to isolated storage right away, so no separate
            // save step is needed, but each call costs a storage write.
            store.Save();
        }

        public static Period GetPeriod(PeriodType p)
        {
            Period result = null;
            // Each period kind reads its own key, e.g. PeriodType.revenue reads "RevenuePeriod"; a
            // missing key throws from GetValue, and a stored value of another type makes the cast
            // throw.
            switch (p)
            {
                case PeriodType.spending:
                    result = (Period)Profile.GetValue("SpendingPeriod");
                    break;
                case PeriodType.revenue:
                    result = (Period)Profile.GetValue("RevenuePeriod");
                    break;
                case PeriodType.plannedSpending:
                    result = (Period)Profile.GetValue("PlanPeriod");
                    break;
                // Reached only when an integer outside the three named members has been cast to
                // PeriodType.
                default:
                    throw new Exception("incorrect period");
            }
            return result;
        }
    }

    /// <summary>
    /// Members take the values 0, 1 and 2 in declaration order, and GetPeriod handles each of them.
    /// </summary>
    public enum PeriodType { spending, revenue, plannedSpending};
}
