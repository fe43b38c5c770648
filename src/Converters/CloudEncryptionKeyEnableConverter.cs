/*
 * Decides whether the cloud encryption key control is enabled from four bound values: a
 * login-in-progress flag, a username, a password and a key count. ConvertBack returns null and
 * passes nothing back to the sources.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MAMP.Converters
{
    // cloud_encryption_key vs combobox key_size
    public class CloudEncryptionKeyEnableConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A value of the wrong type falls back to a default, and a non-int count becomes 1,
            // which keeps the control disabled. Fewer than four values throw, because nothing here
            // catches it.
            bool inCloudLogin =  (values[0] is bool) ? (bool)values[0] : false;
            string username = (values[1] is string) ? values[1] as string : null;
            string password = (values[2] is string) ? values[2] as string : null;
            int combokeyCount = (values[3] is int) ? (int)values[3] : 1;
                

            if (inCloudLogin) //user cant chande these when doing login request
            {
                return (false);
            }

            if(combokeyCount > 0)
            {
                return (false);
            }

            if (username == null)
            {
                return (false);
            }

            if (password == null)
            {
                return (false);
            }

            if (username.Length > 0 && password.Length > 0)
            {
                return (true);
            }

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
