/*
 * Three lower-case command names, verify, repair and update, numbered 0 to 2.
 */
namespace MAMP.Model
{
    public enum MySQLToolsCommandEnum
    {
        verify,
        repair,
        update
    }
}
