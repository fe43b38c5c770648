/*
 * Plain data record: an AppType, a name and two int ports, port and portNew.
 */
using MAMP.Utility;

namespace MAMP.Model
{
    public class PortsUsed
    {
        public AppType typeApp { get; set; }

        public string name { get; set; }

        public int port { get; set; }

        public int portNew { get; set; }
    } //end class PortsUsed
} //end namespace
