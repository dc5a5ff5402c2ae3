// Stand-in for the host's data module (its model database) and map view selection: plain in-memory
// tables loaded from a folder, one <table>.csv per table. The header names each column as Name:DbType;
// the MUID column is the key, and a Geometry column holds points "x y" separated by ';'.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using LANNOLOR.Amelia.DataModule.Interface;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.DataModule.Interface.Services.Table;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.Amelia.SharedComponents.Utility;

namespace LANNOLOR.Amelia.DataModule
{
    public class CsvDataModule : IDataTableContainer, IDataSource
    {
        private readonly Dictionary<string, MemoryTable> _tables = new Dictionary<string, MemoryTable>();

        public static CsvDataModule Load(string folder)
        {
            var module = new CsvDataModule();
            foreach (string file in Directory.GetFiles(folder, "*.csv"))
            {
                module.AddTable(Path.GetFileNameWithoutExtension(file), File.ReadAllText(file));
            }
            return module;
        }

        public void AddTable(string name, string csv)
        {
            _tables[name] = new MemoryTable(csv);
        }

        public string ToCsv(string table)
        {
            return _tables[table].ToCsv();
        }

        public IMUTable this[string table] => _tables[table];

        public IDataSource DataSource => this;

        public IMUTable GetCSTable(string table) => _tables[table];

        public void BeginTransaction()
        {
        }

        public void EndTransaction()
        {
        }

        public List<string> GetMUIDs(string table) => _tables[table].MUIDs.ToList();

        /// <summary>Nodes that a msm_Link row touches, with the nodes their links come from and go to.</summary>
        public Dictionary<string, INetworkConnections> GetNetworkNodes()
        {
            var links = Links("msm_Link");
            return GetMUIDs("msm_Node")
                .Where(node => links.Any(link => link[1] == node || link[2] == node))
                .ToDictionary(node => node, node => (INetworkConnections)new Connections(
                    links.Where(link => link[2] == node).Select(link => link[1]),
                    links.Where(link => link[1] == node).Select(link => link[2])));
        }

        /// <summary>
        /// Each link with its from and to node for the node table, else with the links that end at its
        /// from node and start at its to node.
        /// </summary>
        public Dictionary<string, INetworkConnections> GetNetworkLinks(string table)
        {
            var links = Links(table == "msm_Node" ? "msm_Link" : table);
            return links.ToDictionary(link => link[0], link => (INetworkConnections)(table == "msm_Node"
                ? new Connections(new[] { link[1] }, new[] { link[2] })
                : new Connections(
                    links.Where(up => up[2] == link[1]).Select(up => up[0]),
                    links.Where(down => down[1] == link[2]).Select(down => down[0]))));
        }

        /// <summary>MUID, FromNodeID and ToNodeID of each row; none for a model without the table.</summary>
        private List<string[]> Links(string table)
        {
            MemoryTable links;
            if (!_tables.TryGetValue(table, out links))
            {
                return new List<string[]>();
            }
            return links.MUIDs.Select(muid => new[] { muid, links.GetString(muid, "FromNodeID"), links.GetString(muid, "ToNodeID") }).ToList();
        }

        private class Connections : INetworkConnections
        {
            public Connections(IEnumerable<string> upstream, IEnumerable<string> downstream)
            {
                UpstreamFeatures = upstream.ToList();
                DownstreamFeatures = downstream.ToList();
            }

            public List<string> UpstreamFeatures { get; }

            public List<string> DownstreamFeatures { get; }
        }
    }

    internal class MemoryTable : IMUGeomTable
    {
        private static readonly Dictionary<DbType, Type> Types = new Dictionary<DbType, Type>
        {
            { DbType.Double, typeof(double) }, { DbType.Int32, typeof(int) }, { DbType.DateTime, typeof(DateTime) }, { DbType.String, typeof(string) }
        };

        private readonly string _header;
        private readonly List<string> _names = new List<string>();
        private readonly Dictionary<string, Dictionary<string, object>> _rows = new Dictionary<string, Dictionary<string, object>>();

        public MemoryTable(string csv)
        {
            string[] lines = csv.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            _header = lines[0];
            foreach (string column in _header.Split(','))
            {
                string[] parts = column.Split(':');
                _names.Add(parts[0]);
                if (parts.Length > 1)
                {
                    Columns[parts[0]] = new MUColumn { DbType = (DbType)Enum.Parse(typeof(DbType), parts[1]) };
                }
            }
            foreach (string line in lines.Skip(1))
            {
                string[] cells = line.Split(',');
                string muid = cells[_names.IndexOf("MUID")];
                InsertByCommand(ref muid, null, Enumerable.Range(0, _names.Count).ToDictionary(i => _names[i], i => (object)cells[i]));
            }
        }

        public List<string> MUIDs { get; } = new List<string>();

        public IDictionary<string, MUColumn> Columns { get; } = new Dictionary<string, MUColumn>();

        public double? GetDouble(string muid, string field)
        {
            double value;
            return double.TryParse(GetString(muid, field), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : (double?)null;
        }

        public string GetString(string muid, string field)
        {
            object value = Value(muid, field);
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public DateTime? GetDateTime(string muid, string field)
        {
            object value = Value(muid, field);
            return value == null ? (DateTime?)null : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        }

        public int? GetInt(string muid, string field)
        {
            object value = Value(muid, field);
            return value == null ? (int?)null : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public List<Point2D> GetGeometry(string muid)
        {
            return Value(muid, "Geometry") as List<Point2D>;
        }

        public List<string> GetMUIDs(string field, object value)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            return MUIDs.Where(muid => GetString(muid, field) == text).ToList();
        }

        public void SetValueByCommand(string muid, string field, string value, object undoGroup = null, bool notify = false)
        {
            _rows[muid][field] = Parse(field, value);
        }

        public void InsertByCommand(ref string muid, object undoGroup, Dictionary<string, object> data)
        {
            for (int number = MUIDs.Count + 1; string.IsNullOrEmpty(muid) || _rows.ContainsKey(muid); number++)
            {
                muid = number.ToString(CultureInfo.InvariantCulture);
            }
            _rows[muid] = data.Where(cell => cell.Key != "MUID").ToDictionary(cell => cell.Key, cell => Parse(cell.Key, Convert.ToString(cell.Value, CultureInfo.InvariantCulture)));
            MUIDs.Add(muid);
        }

        public void MultiDeleteByCommand(List<string> muids)
        {
            foreach (string muid in muids)
            {
                _rows.Remove(muid);
                MUIDs.Remove(muid);
            }
        }

        public string ToCsv()
        {
            var csv = new List<string> { _header };
            foreach (string muid in MUIDs)
            {
                csv.Add(string.Join(",", _names.Select(name => name == "MUID" ? muid
                    : name == "Geometry" ? string.Join(";", (GetGeometry(muid) ?? new List<Point2D>()).Select(p => string.Format(CultureInfo.InvariantCulture, "{0} {1}", p.X, p.Y)))
                    : GetString(muid, name))));
            }
            return string.Join(Environment.NewLine, csv) + Environment.NewLine;
        }

        private object Value(string muid, string field)
        {
            Dictionary<string, object> row;
            object value;
            return _rows.TryGetValue(muid, out row) && row.TryGetValue(field, out value) ? value : null;
        }

        /// <summary>The invariant text in the column's type; null or empty text clears the field.</summary>
        private object Parse(string field, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            if (field == "Geometry")
            {
                return text.Split(';').Select(point => point.Split(' ').Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray())
                    .Select(xy => new Point2D(xy[0], xy[1])).ToList();
            }
            return Convert.ChangeType(text, Types[Columns[field].DbType], CultureInfo.InvariantCulture);
        }
    }

    /// <summary>The map view's selection: the MUIDs held for each table.</summary>
    public class MapViewAccessor : IMapViewAccessor
    {
        public Dictionary<string, List<string>> Selection { get; } = new Dictionary<string, List<string>>();

        public List<string> GetSelectedMuids(string table)
        {
            List<string> muids;
            return Selection.TryGetValue(table, out muids) ? muids : new List<string>();
        }
    }
}
