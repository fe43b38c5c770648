/*
 * Empty class with only a parameterless constructor and no members.
 */
using MAMP.Help.Methods;
using MAMP.Properties;
using System.Windows;

namespace MAMP.Help.Methods
{

    public class MethodApps
    {
        public MethodApps()
        {
        }
    }
}
