using MAMP.Help.Methods;
using MAMP.Properties;
using MAMPLib.Methods;
using System.Windows;

namespace MAMP.Help.Methods
{
    using MAMPLib.Methods;

    public class MethodApps
    {
        public MethodApps()
        {
        }
    }
}
