// Stand-ins for the host program's own types that the tool uses: its status event, points, layers,
// tool parameters and the interfaces of its data module and map view. Only the members the tool calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using LANNOLOR.Amelia.DataModule.Interface.Services.Table;
using LANNOLOR.Amelia.SharedComponents.Utility;

namespace LANNOLOR.Amelia.Infrastructure.Interface
{
    public class StatusInfoEventArgs : EventArgs
    {
        public StatusInfoEventArgs(string message, bool isError, TraceEventType eventType, int step, int maximum)
        {
        }
    }
}

namespace LANNOLOR.Amelia.SharedComponents.Utility
{
    public class Point2D
    {
        public Point2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }
    }
}

namespace LANNOLOR.Amelia.SharedComponents.Constants
{
    public enum Layers
    {
        Node,
        Link
    }
}

namespace LANNOLOR.Amelia.Tools.ToolCommon
{
    public class Parameters
    {
    }
}

namespace LANNOLOR.Amelia.Tools.ToolCommon.Utils
{
    using LANNOLOR.Amelia.SharedComponents.Constants;

    public static class ToolUtil
    {
        public static string GetLayerTableName(Layers layer)
        {
            return "msm_" + layer;
        }
    }
}

namespace LANNOLOR.Amelia.DataModule.Interface
{
    public interface INetworkConnections
    {
        List<string> UpstreamFeatures { get; }

        List<string> DownstreamFeatures { get; }
    }

    public interface IDataSource
    {
        List<string> GetMUIDs(string table);

        Dictionary<string, INetworkConnections> GetNetworkNodes();

        Dictionary<string, INetworkConnections> GetNetworkLinks(string table);
    }
}

namespace LANNOLOR.Amelia.DataModule.Interface.Services
{
    using LANNOLOR.Amelia.DataModule.Interface;

    public interface IDataTableContainer
    {
        IMUTable this[string table] { get; }

        IDataSource DataSource { get; }

        IMUTable GetCSTable(string table);

        void BeginTransaction();

        void EndTransaction();
    }
}

namespace LANNOLOR.Amelia.DataModule.Interface.Services.Table
{
    public class MUColumn
    {
        public DbType DbType { get; set; }
    }

    public interface IMUTable
    {
        IDictionary<string, MUColumn> Columns { get; }

        double? GetDouble(string muid, string field);

        string GetString(string muid, string field);

        DateTime? GetDateTime(string muid, string field);

        int? GetInt(string muid, string field);

        List<string> GetMUIDs(string field, object value);

        void SetValueByCommand(string muid, string field, string value, object undoGroup = null, bool notify = false);

        void InsertByCommand(ref string muid, object undoGroup, Dictionary<string, object> data);

        void MultiDeleteByCommand(List<string> muids);
    }

    public interface IMUGeomTable : IMUTable
    {
        List<Point2D> GetGeometry(string muid);
    }
}

namespace LANNOLOR.Amelia.MapView.Interface.Services
{
    public interface IMapViewAccessor
    {
        List<string> GetSelectedMuids(string table);
    }

    public interface IMapViewLayers
    {
    }
}
