/*
 * Version55 to Version57 take values 0 to 2; VersionUnknown is 3.
 */
namespace MAMP.Model
{
    public enum MySQLVersion
    {
        Version55,
        Version56,
        Version57,
        VersionUnknown
    }
}
