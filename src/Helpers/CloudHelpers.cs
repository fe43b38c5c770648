/*
 * Maps connection, purchase and trial state to one of three cloud display modes, with a settings
 * overload that unpacks the flags.
 */
using MAMP.Model;
using System.Net.NetworkInformation;

namespace MAMP.Helpers
{
    internal static class CloudHelpers
    {
        public static CloudDisplayType GetCloudDisplayType(bool IsInternetConnected, bool IsCloudActive, bool IsCloudBought, bool IsTrialExpired, bool IsTrialAvailable)
        {
            //no internet connection -> disabled
            if (!IsInternetConnected)
            {
                return (CloudDisplayType.Disabled);
            }

            //cloud is active
            if (IsCloudActive == true)
            {
                // An active cloud stays Enabled only while it is bought or still in trial;
                // otherwise it falls through to the checks below.
                if (IsCloudBought || !IsTrialExpired) //bought or trial not expired
                {
                    return (CloudDisplayType.Enabled);
                }

            }

            if (IsCloudBought)
            {
                return (CloudDisplayType.Disabled);
            }

            // Example: connected, not active, not bought, trial not expired and no trial available
            // gives Disabled, while an expired trial gives Registration.
            if (!IsTrialExpired && !IsTrialAvailable)
            {
                return (CloudDisplayType.Disabled);
            }

            return (CloudDisplayType.Registration);
        }

        public static CloudDisplayType GetCloudDisplayType(MAMPSettings data)
        {
            // Null settings give Registration before any internet check is made.
            if (data == null)
            {
                return (CloudDisplayType.Registration);
            }

            return (GetCloudDisplayType(data.IsInternetConnected, data.IsCloudActive, data.IsCloudBought, data.IsCloudExpired, data.IsCloudTrialAvailable));
        }
    }
}
