namespace MAMP.Utility.MySQLModel
{
    /// <summary>
    /// One row of "show databases" as the PHP script prints it.
    /// </summary>
    public class MySQLDatabase
    {
        public string Database { get; set; }
    }
}
