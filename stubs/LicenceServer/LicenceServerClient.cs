// Stand-in for the cloud licence server: it refuses every trial, serial and licence check.
namespace LicenceServer
{
    public static class LicenceServerClient
    {
        /// <summary>
        /// The machine's cloud licence: none is ever granted.
        /// </summary>
        public static LicenceReply Check(string machineId)
        {
            return new LicenceReply();
        }

        /// <summary>
        /// The days of the trial granted to the machine: 0, the trial is refused.
        /// </summary>
        public static int StartTrial(string machineId)
        {
            return 0;
        }

        /// <summary>
        /// Whether the serial registers the machine: never.
        /// </summary>
        public static bool RegisterSerial(string machineId, string serial)
        {
            return false;
        }
    }

    /// <summary>
    /// The licence server's answer for one machine.
    /// </summary>
    public class LicenceReply
    {
        public bool Registered { get; set; }
        public int TrialDaysLeft { get; set; }
        public bool TrialAvailable { get; set; }
    }
}
