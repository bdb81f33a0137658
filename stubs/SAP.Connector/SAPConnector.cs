// Stand-in for the SAP .NET Connector (SAP.Connector) and for the SAP system behind it,
// which can't be had here. Only what modSAP and the proxy ProxyCOT call.
// The SAP system: Open refuses a destination with no host; IXVIVAN_GIS_TA_COT_RFC answers
// with the lines of the file named by the environment variable SAP_COT_LINES, leaving out
// each remito block (an 02 line and the 03 lines after it) whose codigo unico is in XBLNR.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace SAP.Connector
{
    public class Destination
    {
        public string AppServerHost { get; set; }
        public short Client { get; set; }
        public short SystemNumber { get; set; }
        public string Username { get; set; }
        public string Language { get; set; }
        public string Password { get; set; }
    }

    public class SAPConnection
    {
        readonly Destination destination;

        public SAPConnection(Destination destination)
        {
            this.destination = destination;
        }

        public bool IsOpen { get; private set; }

        public void Open()
        {
            if (string.IsNullOrEmpty(destination.AppServerHost))
            {
                throw new InvalidOperationException("SAP logon failed: no application server host");
            }
            IsOpen = true;
        }

        public void Close()
        {
            IsOpen = false;
        }

        internal void Call(string function, IDictionary<string, string> imports, IDictionary<string, SAPTable> tables)
        {
            if (!IsOpen)
            {
                throw new InvalidOperationException("SAP connection is not open");
            }
            // Each call, its imports and every table row are written to the console, which the SAP
            // .NET Connector does not do.
            Console.WriteLine("SAP " + function);
            foreach (KeyValuePair<string, string> import in imports)
            {
                Console.WriteLine("SAP import " + import.Key + "=" + import.Value);
            }
            foreach (KeyValuePair<string, SAPTable> table in tables)
            {
                foreach (SAPStructure row in table.Value)
                {
                    Console.WriteLine("SAP table " + table.Key + ": " + string.Join("|", row.Values));
                }
            }
            if (function != "IXVIVAN_GIS_TA_COT_RFC")
            {
                throw new InvalidOperationException("Function module " + function + " not found");
            }

            HashSet<string> omitted = new HashSet<string>();
            foreach (SAPStructure row in tables["XBLNR"])
            {
                omitted.Add(Convert.ToString(row["XBLNR"]).Trim());
            }
            SAPTable result = tables["RESULT"];
            result.Clear();
            bool omitting = false;
            foreach (string line in File.ReadAllLines(Environment.GetEnvironmentVariable("SAP_COT_LINES")))
            {
                string[] fields = line.Split('|');
                if (fields[0] == "02")
                {
                    omitting = fields.Length > 2 && omitted.Contains(fields[2].Trim());
                }
                else if (fields[0] != "03")
                {
                    omitting = false;
                }
                if (!omitting)
                {
                    result.NewRow()["LINEA"] = line;
                }
            }
        }
    }

    public abstract class SAPClient
    {
        public SAPConnection Connection { get; set; }

        protected void SAPInvoke(string function, IDictionary<string, string> imports, IDictionary<string, SAPTable> tables)
        {
            Connection.Call(function, imports, tables);
        }
    }

    public abstract class SAPStructure
    {
        readonly string[] names;
        readonly object[] values;

        protected SAPStructure(params string[] fieldNames)
        {
            names = fieldNames;
            values = new object[names.Length];
        }

        internal string[] Names { get { return names; } }

        internal object[] Values { get { return values; } }

        public object this[string field]
        {
            get { return values[Array.IndexOf(names, field)]; }
            set { values[Array.IndexOf(names, field)] = value; }
        }
    }

    public abstract class SAPTable : CollectionBase
    {
        protected abstract SAPStructure CreateRow();

        internal SAPStructure NewRow()
        {
            SAPStructure row = CreateRow();
            List.Add(row);
            return row;
        }

        public DataTable ToADODataTable()
        {
            DataTable table = new DataTable();
            foreach (string name in CreateRow().Names)
            {
                table.Columns.Add(name, typeof(object));
            }
            foreach (SAPStructure row in List)
            {
                table.Rows.Add(row.Values);
            }
            return table;
        }
    }

    public class SAPTable<T> : SAPTable where T : SAPStructure, new()
    {
        protected override SAPStructure CreateRow()
        {
            return new T();
        }

        public void Add(T row)
        {
            List.Add(row);
        }
    }
}
