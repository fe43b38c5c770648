/*
 * Decides whether a cloud menu item is active from three bound values: an enabling flag, an array
 * of names and the settings object. It returns true when any name ends, ignoring case, with the
 * cloud name that matches the settings' encryption mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using MAMP.Model;
using MAMP.Utility;

namespace MAMP.Converters
{
    public class CloudMenuItemConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value of the wrong type, or too few values, makes a cast or index throw, and the
            // catch below turns that into false.
            try
            {
                if (!(bool)values[0])
                {
                    return false;
                }

                List<string> columns = ((string[])values[1]).ToList();

                if (((MAMPSettings)values[2]).IsCloudEncrypted)
                {
                    // FirstOrDefault gives null when no name matches, and IsNullOrWhiteSpace
                    // treats that as no match.
                    if (!String.IsNullOrWhiteSpace(columns.Where(e => e.ToLower().EndsWith(Constants.LocalhostCloudEncryptedName.ToLower())).ToList().FirstOrDefault()))
                    {
                        return true;
                    }
                }
                else //not encryted, but we have to check if enrypted is not set because we have item in list AddCloud.Content
                {
                    if (!String.IsNullOrWhiteSpace(columns.Where(e => e.ToLower().EndsWith(Constants.LocalhostCloudName.ToLower())).ToList().FirstOrDefault()))
                    {
                        return true;
                    }
                }

            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
