/*
 * Maps a TCP port to the name of the process listening on it, or returns "UNKNOWN".
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;

namespace MAMP.Utility;

public static class ProcessPortsUtility
{
    public static string GetProcessNameByUsedPort(int port)
    {
        var tcpTable = ManagedIpHelper.GetExtendedTcpTable(true);

        if (tcpTable.Rows.Count() == 0)
            return "UNKNOWN";
        // First throws when no listening row uses the port, and GetProcessById throws when the
        // process is gone; both fall through to "UNKNOWN".
        try
        {
            return Process.GetProcessById(
                tcpTable.Rows.First(x => x.State == TcpState.Listen && x.LocalEndPoint.Port == port)
                    .ProcessId).ProcessName;
        }
        catch (Exception)
        {
        }
        return "UNKNOWN";
    }
}
