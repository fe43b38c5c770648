namespace MAMP.Utility.MySQLModel
{
    /// <summary>
    /// PHP mysqli scripts for string.Format: {0} root password, {1} port, {2} query. A failed
    /// connection prints nothing.
    /// </summary>
    public static class MySQLiPHPConstants
    {
        // Run with php -r inside double quotes, so it holds no double quote and no line break.
        public const string selectPHPNoDatabaseAsString = "mysqli_report(MYSQLI_REPORT_OFF); $c = @new mysqli('127.0.0.1', 'root', '{0}', '', {1}); if ($c->connect_errno) {{ exit(1); }} $rows = array(); $r = $c->query('{2}'); while ($r && ($row = $r->fetch_assoc())) {{ $rows[] = $row; }} echo json_encode($rows);";

        // Saved as a file and run with php -f; the query is kept verbatim in a nowdoc. Prints OK
        // only when the query went through.
        public const string selectPHPNoDatabaseChangeUserPassword = @"<?php
mysqli_report(MYSQLI_REPORT_OFF);
$c = @new mysqli('127.0.0.1', 'root', '{0}', '', {1});
if ($c->connect_errno)
{{
    exit(1);
}}
$done = $c->query(<<<'SQL'
{2}
SQL
);
$c->query('FLUSH PRIVILEGES');
$c->close();
echo $done ? 'OK' : '';
";
    }
}
