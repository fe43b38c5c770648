using System.Collections.Generic;

namespace MAMP.Utility
{
    /// <summary>
    /// The IPv4 TCP table that ManagedIpHelper reads.
    /// </summary>
    public class TcpTable
    {
        public TcpTable(IEnumerable<TcpRow> rows)
        {
            Rows = rows;
        }

        public IEnumerable<TcpRow> Rows { get; }
    }
}
