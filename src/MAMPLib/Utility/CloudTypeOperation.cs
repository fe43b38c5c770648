using LicenceServer;
using System;

namespace MAMPLib.Utility
{
    /// <summary>
    /// The machine's cloud licence, as the licence server answers it.
    /// </summary>
    public static class CloudTypeOperation
    {
        public static int DaysTrialLeft { get; private set; }

        public static ZendUnitTestTypes StartOperation()
        {
            LicenceReply reply = LicenceServerClient.Check(Environment.MachineName);
            DaysTrialLeft = reply.TrialDaysLeft;
            if (reply.Registered)
            {
                return ZendUnitTestTypes.Registered;
            }
            if (reply.TrialDaysLeft > 0)
            {
                return ZendUnitTestTypes.TrialActive;
            }
            return reply.TrialAvailable ? ZendUnitTestTypes.TrialAvailable : ZendUnitTestTypes.Expired;
        }

        public static bool StartTrialCloud()
        {
            DaysTrialLeft = LicenceServerClient.StartTrial(Environment.MachineName);
            return DaysTrialLeft > 0;
        }

        /// <summary>
        /// Registers the machine with the serial; false when the server refuses it.
        /// </summary>
        public static bool RegisterSerial(string serial)
        {
            return LicenceServerClient.RegisterSerial(Environment.MachineName, serial);
        }
    }
}
