/*
 * Plain data record pairing a name with an IsEnabled flag.
 */
namespace MAMP.Model
{
    public class PHPCaches
    {
        public string name { get; set; }

        public bool IsEnabled{ get; set; }
    } //end class PHPCaches
}
