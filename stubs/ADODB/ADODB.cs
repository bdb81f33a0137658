// Stand-in for Microsoft ActiveX Data Objects (ADODB, msado15): ADO is COM and can't be
// loaded here. Only the members InterfazCOT calls; it hands on to MariaDB through
// MySqlConnector and turns the T-SQL that InterfazCOT sends into MariaDB's.
using System.Data;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace ADODB
{
    public enum CursorTypeEnum { adOpenDynamic = 2, adOpenStatic = 3 }

    public enum LockTypeEnum { adLockOptimistic = 3 }

    public class Connection
    {
        internal MySqlConnection Db;

        public string ConnectionString { get; set; }

        public void Open(string ConnectionString = "", string UserID = "", string Password = "", int Options = -1)
        {
            // MySqlConnector takes Data Source, Initial Catalog, User Id and Password as they are
            string cs = Regex.Replace(this.ConnectionString, @"Provider=[^;]*;?", "", RegexOptions.IgnoreCase);
            Db = new MySqlConnection(cs);
            Db.Open();
            // as in SQL Server, a backslash in a string literal stays a backslash
            Run("SET SESSION sql_mode = CONCAT(@@sql_mode, ',NO_BACKSLASH_ESCAPES')");
        }

        public void Close()
        {
            Db.Close();
        }

        public void Execute(string CommandText, out object RecordsAffected, int Options)
        {
            RecordsAffected = Run(CommandText);
        }

        int Run(string sql)
        {
            using (MySqlCommand cmd = new MySqlCommand(ToMariaDb(sql), Db))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        internal static string ToMariaDb(string sql)
        {
            sql = Regex.Replace(sql, @"\bgetdate\(\)", "now()", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bisnull\(", "ifnull(", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bconvert\(varchar,([^,]+?),112\)", "date_format($1,'%Y%m%d')", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"\bconvert\(varchar,([^,]+?),103\)", "date_format($1,'%d/%m/%Y')", RegexOptions.IgnoreCase);
        }
    }

    public class Recordset
    {
        DataTable rows;
        int position;

        public void Open(string Source, Connection ActiveConnection, CursorTypeEnum CursorType, LockTypeEnum LockType, int Options)
        {
            rows = new DataTable();
            using (MySqlCommand cmd = new MySqlCommand(Connection.ToMariaDb(Source), ActiveConnection.Db))
            using (MySqlDataReader reader = cmd.ExecuteReader())
            {
                rows.Load(reader);
            }
            position = 0;
        }

        public bool EOF
        {
            get { return position >= rows.Rows.Count; }
        }

        public void MoveNext() { position++; }

        public void MoveFirst() { position = 0; }

        public void MoveLast() { position = rows.Rows.Count - 1; }

        public void Close() { rows = null; }

        // with no current record (BOF or EOF) the row lookup throws, as ADO does
        public Fields Fields
        {
            get { return new Fields(rows.Rows[position]); }
        }
    }

    public class Fields
    {
        readonly DataRow row;

        internal Fields(DataRow row) { this.row = row; }

        // DataTable finds the column whatever its case, as ADO does
        public Field this[string Name]
        {
            get { return new Field(row[Name]); }
        }
    }

    public class Field
    {
        internal Field(object value) { Value = value; }

        public object Value { get; private set; }
    }
}
