using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace MAMP.Utility
{
    /// <summary>
    /// Reads the IPv4 TCP table of the Windows IP helper (iphlpapi.dll) with the owning process
    /// of each connection.
    /// </summary>
    public static class ManagedIpHelper
    {
        private const int AF_INET = 2;
        private const int TCP_TABLE_OWNER_PID_ALL = 5;

        [StructLayout(LayoutKind.Sequential)]
        private struct MIB_TCPROW_OWNER_PID
        {
            public uint state;
            public uint localAddr;
            public uint localPort;
            public uint remoteAddr;
            public uint remotePort;
            public int owningPid;
        }

        [DllImport("iphlpapi.dll", SetLastError = true)]
        private static extern uint GetExtendedTcpTable(IntPtr pTcpTable, ref int dwOutBufLen, bool sort, int ipVersion, int tblClass, int reserved);

        public static TcpTable GetExtendedTcpTable(bool sorted)
        {
            var rows = new List<TcpRow>();
            int size = 0;
            // The first call only asks for the buffer size.
            GetExtendedTcpTable(IntPtr.Zero, ref size, sorted, AF_INET, TCP_TABLE_OWNER_PID_ALL, 0);
            IntPtr table = Marshal.AllocHGlobal(size);
            try
            {
                uint result = GetExtendedTcpTable(table, ref size, sorted, AF_INET, TCP_TABLE_OWNER_PID_ALL, 0);
                if (result != 0)
                {
                    throw new Win32Exception((int)result);
                }
                // The table is a row count followed by the rows.
                int count = Marshal.ReadInt32(table);
                int rowSize = Marshal.SizeOf<MIB_TCPROW_OWNER_PID>();
                for (int i = 0; i < count; i++)
                {
                    var row = Marshal.PtrToStructure<MIB_TCPROW_OWNER_PID>(table + 4 + i * rowSize);
                    // The port is held in network byte order in the low two bytes.
                    int port = (int)(((row.localPort & 0xFF) << 8) | ((row.localPort >> 8) & 0xFF));
                    rows.Add(new TcpRow((TcpState)row.state, new IPEndPoint(row.localAddr, port), row.owningPid));
                }
            }
            finally
            {
                Marshal.FreeHGlobal(table);
            }
            return new TcpTable(rows);
        }
    }
}
