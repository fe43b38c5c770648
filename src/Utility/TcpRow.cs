using System.Net;
using System.Net.NetworkInformation;

namespace MAMP.Utility
{
    /// <summary>
    /// One connection of the TCP table, with the id of the process that owns it.
    /// </summary>
    public class TcpRow
    {
        public TcpRow(TcpState state, IPEndPoint localEndPoint, int processId)
        {
            State = state;
            LocalEndPoint = localEndPoint;
            ProcessId = processId;
        }

        public TcpState State { get; }

        public IPEndPoint LocalEndPoint { get; }

        public int ProcessId { get; }
    }
}
