using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Amelia.Infrastructure.Interface;
using LANNOLOR.Amelia.SharedComponents;
using LANNOLOR.Amelia.SharedComponents.Constants;
using LANNOLOR.Amelia.SharedComponents.Utility;
using LANNOLOR.Amelia.Tools.InterpolationEngine.Properties;
using LANNOLOR.Amelia.DataModule.Interface;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.DataModule.Interface.Services.Table;
using LANNOLOR.Amelia.MapView.Interface.Services;
using Microsoft.Practices.CompositeUI;
using ThinkGeo.MapSuite.Core;

namespace LANNOLOR.Amelia.Tools.InterpolationEngine
{
    /// <summary>
    /// Class containing the process for auto assignment interpolation
    /// </summary>
    public class AutoAssignProcessor
    {
        private IDataTableContainer _dataTables;
        private InMemoryFeatureLayer _schemaLayer;
        private IMapViewLayers _mapLayerService;
        private IMapViewAccessor _mapViewAccessorService;
        private WorkItem _workItem;

        /// <summary>
        /// True when the tool runs in preview mode: values are computed and counted, but not written.
        /// </summary>
        public bool PreviewMode { get; set; }

        /// <summary>
        /// Writes one value into a field, converting it to its invariant string form first. A null
        /// value clears the field. A non-null value is written only when the column is Double,
        /// String, DateTime or Int32; for any other column type nothing is written. In preview mode
        /// nothing is written.
        /// </summary>
        private void SetValueByType(string targetTable, string muid, string targetField, object value)
        {
            if (PreviewMode) return;

            if (value != null)
            {
                DbType type =_dataTables.GetCSTable(targetTable).Columns[targetField].DbType;
                switch (type)
                {
                    case DbType.Double:
                        _dataTables.GetCSTable(targetTable).SetValueByCommand(muid, targetField, value.ToString(), null, true);
                        break;
                    case DbType.String:
                        _dataTables.GetCSTable(targetTable).SetValueByCommand(muid, targetField, value.ToString(), null, true);
                        break;
                    case DbType.DateTime:
                        _dataTables.GetCSTable(targetTable).SetValueByCommand(muid, targetField, value.ToString(),null,true);
                        break;
                    case DbType.Int32:
                        _dataTables.GetCSTable(targetTable).SetValueByCommand(muid, targetField, value.ToString(), null, true);
                        break;

                }

            }
            else
            {
                _dataTables.GetCSTable(targetTable).SetValueByCommand(muid, targetField, null, null, true);
            }
        }

        /// <summary>
        /// Reads one field through the typed getter for its column type. It returns null when the
        /// column type is not Double, String, DateTime or Int32.
        /// </summary>
        private object GetValueByType(string sourceTable, string muid, string sourceField)
        {
            DbType type = _dataTables.GetCSTable(sourceTable).Columns[sourceField].DbType;
            switch (type)
            {
                case DbType.Double:
                    return _dataTables.GetCSTable(sourceTable).GetDouble(muid, sourceField);

                case DbType.String:
                    return _dataTables.GetCSTable(sourceTable).GetString(muid, sourceField);

                case DbType.DateTime:
                    return _dataTables.GetCSTable(sourceTable).GetDateTime(muid, sourceField);

                case DbType.Int32:
                    return _dataTables.GetCSTable(sourceTable).GetInt(muid, sourceField);
                default:
                    return null;
            }
        }

        /// <summary>
        ///     Initializes a new instance of <see cref="AutoAssignProcessor" />.
        /// </summary>
        /// <param name="workItem">
        ///     The work Item.
        /// </param>
        public AutoAssignProcessor(WorkItem workItem)
        {
            // Only the data table container is requested as required. The map layer and map view
            // services may come back null, and the map view accessor is used only when assigning
            // to selected items.
            _workItem = workItem;
            _dataTables = workItem.Services.Get<IDataTableContainer>(true);
            _mapLayerService = workItem.Services.Get<IMapViewLayers>();
            _mapViewAccessorService = workItem.Services.Get<IMapViewAccessor>();
            _schemaLayer = new InMemoryFeatureLayer();
        }


        /// <summary>
        ///     The do assign fixed value.
        /// </summary>
        /// <param name="theValue">
        ///     The the value.
        /// </param>
        /// <param name="targetTable">
        ///     The target table.
        /// </param>
        /// <param name="targetField">
        ///     The target field.
        /// </param>
        /// <param name="onlynull">
        ///     The onlynull.
        /// </param>
        /// <param name="onlyselected">
        ///     The onlyselected.
        /// </param>
        /// <param name="changestatus">
        ///     The changestatus.
        /// </param>
        /// <param name="newstatus">
        ///     The newstatus.
        /// </param>
        /// <param name="changestatusF">
        ///     The changestatus F.
        /// </param>
        /// <param name="newstatusF">
        ///     The newstatus F.
        /// </param>
        /// <param name="isValAsMissing">
        ///     Indicates if value is considered missing.
        /// </param>
        /// <param name="strVal">
        ///     Indicates value to be considered missing.
        /// </param>
        /// <returns>
        ///     Number of modified visible items.
        /// </returns>
        public int AssignFixedValue(Object theValue, string targetTable, string targetField, bool onlynull, bool onlyselected, int changestatus, int newstatus, int changestatusF, string newstatusF, bool isValAsMissing, string strVal)
        {
            int iupdated = 0;

            // With onlyselected set, the list is the map selection for the table; otherwise it is
            // every record of the table.
            var selected = _GetMUIDsToInterpolate(targetTable, onlyselected);
            _workItem.EventTopics["StatusUpdate"].Fire(selected.Count(), new StatusInfoEventArgs("Processing start", false, TraceEventType.Information, -1, 100));

            foreach (string muid in selected)
            {
                try
                {
                    double val;
                    // The target is always read as a double, whatever its column type. A null read
                    // becomes "" so that the missing checks below can compare strings.
                    object targetValue = _dataTables.GetCSTable(targetTable).GetDouble(muid, targetField);
                    if (targetValue != null)
                    {
                        // This call has no effect: strings are immutable, and the trimmed result
                        // is discarded.
                        targetValue.ToString().TrimStart().TrimEnd();
                    }
                    else
                    {
                        targetValue = "";
                    }
                    // If parsing fails, val is left at 0. So with isValAsMissing set and a missing
                    // marker of 0 (or an unparsable marker), any unparsable text also counts as
                    // missing.
                    double.TryParse(targetValue.ToString(), out val);
                    bool dolink = false;
                    double dAsMissingVal;
                    double.TryParse(strVal, out dAsMissingVal);
                    if (onlynull)
                    {
                        if (isValAsMissing)
                        {
                            // A record is treated as missing when it is empty or equals the
                            // marker. For example, with marker -999 a stored -999 gets
                            // overwritten, but 12.5 is kept.
                            if (targetValue.ToString() == "" || val == dAsMissingVal)
                            {
                                dolink = true;
                            }
                        }
                    }
                    // This check and the block above are exclusive on isValAsMissing. Together
                    // they give three cases: onlynull with a marker, onlynull without a marker,
                    // and assign to all.
                    if (onlynull && (!isValAsMissing) && targetValue.ToString() == "")
                    {
                        dolink = true;
                    }
                    else if (!onlynull)
                    {
                        dolink = true;
                    }

                    if (dolink)
                    {
                        SetValueByType(targetTable, muid, targetField, theValue);

                        iupdated++;
                        // changestatus acts only as an on/off flag (above -1 means on); the value
                        // written is always newstatus.
                        if (changestatus > -1)
                        {
                            _dataTables.GetCSTable(targetTable).SetValueByCommand(muid, "Element_S", newstatus.ToString(CultureInfo.InvariantCulture));
                        }
                        if (changestatusF > -1)
                        {
                            string statusMuid = null;
                            // Status rows for the item are deleted first, so each item keeps
                            // exactly one status entry after the insert, not a growing history.
                            var statuses = _dataTables["m_Status"].GetMUIDs("ItemMUID", muid);
                            _dataTables["m_Status"].MultiDeleteByCommand(statuses);

                            var data = new Dictionary<string, object>();
                            data.Add("ItemMUID", muid);
                            data.Add("TableName", targetTable);
                            data.Add("FieldName", targetField);
                            data.Add("StatusText", newstatusF);

                            _dataTables["m_Status"].InsertByCommand(ref statusMuid, null, data);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one record shows a message box and the loop moves on. Earlier
                    // records stay written, and the caller's transaction is still ended normally.
                    MessageBox.Show(Resources.AutoAssignProcessor_Assignment_failed + ex.Message);
                }
                // This fires once per record, not only for records that changed, so progress
                // tracks the count that was announced at the start.
                _workItem.EventTopics["StatusUpdate"].Fire(this, new StatusInfoEventArgs("Interpolation", false, TraceEventType.Information, -1, 100));
            }
            return iupdated;
        }

        /// <summary>
        ///     Assigns to each target the value of the raster grid cell that holds it. The file is an
        ///     ESRI ASCII grid whose first data row is the northern one. A target outside the grid or
        ///     on a NODATA cell gets nothing.
        /// </summary>
        /// <returns>
        ///     Number of modified items.
        /// </returns>
        public int AssignFromRaster(string rasterFile, int item, string targetTable, string targetField, bool onlynull, bool onlyselected, bool onlyinside, int changestatus, int newstatus, int changestatusF, string newstatusF, bool isValAsMissing, string strVal)
        {
            var header = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            double[] cells;
            try
            {
                string[] words = System.IO.File.ReadAllText(rasterFile).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                int pos = 0;
                // Each header line is a keyword and a number; the cell values start at the first number.
                for (double value; !double.TryParse(words[pos], NumberStyles.Float, CultureInfo.InvariantCulture, out value); pos += 2)
                {
                    header[words[pos]] = double.Parse(words[pos + 1], CultureInfo.InvariantCulture);
                }
                cells = words.Skip(pos).Select(word => double.Parse(word, CultureInfo.InvariantCulture)).ToArray();
                if (cells.Length < header["ncols"] * header["nrows"])
                {
                    throw new FormatException(rasterFile + " holds fewer cells than ncols x nrows.");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Resources.AutoAssignProcessor_Assignment_failed + ex.Message);
                return 0;
            }
            int ncols = (int)header["ncols"], nrows = (int)header["nrows"];
            double nodata;
            if (!header.TryGetValue("NODATA_value", out nodata))
            {
                nodata = double.NaN;
            }
            return AssignToEach(targetTable, targetField, onlynull, onlyselected, changestatus, newstatus, changestatusF, newstatusF, isValAsMissing, strVal, point =>
            {
                int col = (int)Math.Floor((point.X - header["xllcorner"]) / header["cellsize"]);
                int row = nrows - 1 - (int)Math.Floor((point.Y - header["yllcorner"]) / header["cellsize"]);
                if (col < 0 || col >= ncols || row < 0 || row >= nrows || cells[row * ncols + col] == nodata)
                {
                    return null;
                }
                return cells[row * ncols + col];
            });
        }

        /// <summary>
        ///     Copies to each target the value of the nearest source feature within searchRadius (0
        ///     means no limit). Sources without a value, or holding the marker when isValAsMissing, are
        ///     skipped.
        /// </summary>
        /// <returns>
        ///     Number of modified items.
        /// </returns>
        public int AssignFeatureClosest(string sourceTable, string sourceField, string targetTable, string targetField, bool onlynull, bool onlyselected, bool onlyinside, int changestatus, int newstatus, int changestatusF, string newstatusF, double searchRadius, bool isValAsMissing, string strVal)
        {
            double dAsMissingVal;
            double.TryParse(strVal, out dAsMissingVal);
            var sourceMuids = _dataTables.DataSource.GetMUIDs(sourceTable);
            var source = (IMUGeomTable)_dataTables.GetCSTable(sourceTable);
            return AssignToEach(targetTable, targetField, onlynull, onlyselected, changestatus, newstatus, changestatusF, newstatusF, isValAsMissing, strVal, point =>
            {
                string closest = null;
                double minDist = double.MaxValue;
                foreach (string sourceMUID in sourceMuids)
                {
                    List<Point2D> sourcePoints = source.GetGeometry(sourceMUID);
                    if (sourcePoints == null
                        || GetValueByType(sourceTable, sourceMUID, sourceField) == null
                        || (isValAsMissing && source.GetDouble(sourceMUID, sourceField) == dAsMissingVal))
                    {
                        continue;
                    }
                    // Measured as IDWInterpolate measures it: to the segment of a two-point source,
                    // otherwise to its first point.
                    double dist = sourcePoints.Count == 2
                        ? FindDistanceToSegment(point, sourcePoints[0], sourcePoints[1])
                        : Math.Sqrt(DistanceSquared(sourcePoints[0], point));
                    if ((searchRadius == 0 || dist <= searchRadius) && dist < minDist)
                    {
                        minDist = dist;
                        closest = sourceMUID;
                    }
                }
                return closest == null ? null : GetValueByType(sourceTable, closest, sourceField);
            });
        }

        /// <summary>
        ///     Assigns to each target the inverse-distance value of up to maxPoints sources within
        ///     searchRadius. A target with no usable source gets nothing.
        /// </summary>
        /// <returns>
        ///     Number of modified items.
        /// </returns>
        public int AssignFeatureIDW(string sourceTable, string sourceField, string targetTable, string targetField, bool onlynull, bool onlyselected, bool onlyinside, int changestatus, int newstatus, int changestatusF, string newstatusF, double searchRadius, int maxPoints, bool isValAsMissing, string strVal)
        {
            double dAsMissingVal;
            double.TryParse(strVal, out dAsMissingVal);
            return AssignToEach(targetTable, targetField, onlynull, onlyselected, changestatus, newstatus, changestatusF, newstatusF, isValAsMissing, strVal, point =>
            {
                bool bUpdated;
                double value = IDWInterpolate(searchRadius, maxPoints, point, sourceTable, sourceField, isValAsMissing, dAsMissingVal, out bUpdated);
                return value == double.MinValue ? null : (object)value;
            });
        }

        /// <summary>
        ///     Writes the value that valueAt gives for the first point of each target's geometry, with
        ///     the selection, missing rule and status writes of AssignFixedValue. A null value writes
        ///     nothing.
        /// </summary>
        /// <returns>
        ///     Number of modified items.
        /// </returns>
        private int AssignToEach(string targetTable, string targetField, bool onlynull, bool onlyselected, int changestatus, int newstatus, int changestatusF, string newstatusF, bool isValAsMissing, string strVal, Func<Point2D, object> valueAt)
        {
            int iupdated = 0;
            var selected = _GetMUIDsToInterpolate(targetTable, onlyselected);
            _workItem.EventTopics["StatusUpdate"].Fire(selected.Count(), new StatusInfoEventArgs("Processing start", false, TraceEventType.Information, -1, 100));
            var table = (IMUGeomTable)_dataTables.GetCSTable(targetTable);
            double dAsMissingVal;
            double.TryParse(strVal, out dAsMissingVal);

            foreach (string muid in selected)
            {
                try
                {
                    double? targetValue = table.GetDouble(muid, targetField);
                    object value = null;
                    if (!onlynull || !targetValue.HasValue || (isValAsMissing && targetValue.Value == dAsMissingVal))
                    {
                        value = valueAt(table.GetGeometry(muid)[0]);
                    }
                    if (value != null)
                    {
                        SetValueByType(targetTable, muid, targetField, value);
                        iupdated++;
                        if (changestatus > -1)
                        {
                            table.SetValueByCommand(muid, "Element_S", newstatus.ToString(CultureInfo.InvariantCulture));
                        }
                        if (changestatusF > -1)
                        {
                            string statusMuid = null;
                            _dataTables["m_Status"].MultiDeleteByCommand(_dataTables["m_Status"].GetMUIDs("ItemMUID", muid));
                            var data = new Dictionary<string, object>();
                            data.Add("ItemMUID", muid);
                            data.Add("TableName", targetTable);
                            data.Add("FieldName", targetField);
                            data.Add("StatusText", newstatusF);
                            _dataTables["m_Status"].InsertByCommand(ref statusMuid, null, data);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Resources.AutoAssignProcessor_Assignment_failed + ex.Message);
                }
                _workItem.EventTopics["StatusUpdate"].Fire(this, new StatusInfoEventArgs("Interpolation", false, TraceEventType.Information, -1, 100));
            }
            return iupdated;
        }

        /// <summary>
        ///     The do IDW interpolation.
        /// </summary>
        /// <param name="SearchTol">
        ///     The search Tol.
        /// </param>
        /// <param name="maxpoints">
        ///     The maxpoints.
        /// </param>
        /// <param name="pPoint">
        ///     The p point.
        /// </param>
        /// <param name="sourceTable">
        ///     The source table.
        /// </param>
        /// <param name="sourceField">
        ///     The source field.
        /// </param>
        /// <param name="bUpdated">
        ///     The b updated.
        /// </param>
        /// <returns>
        ///     The <see cref="double" />.
        /// </returns>
        private double IDWInterpolate(
            double SearchTol,
            int maxpoints,
            Point2D pPoint,
            string sourceTable,
            string sourceField,
            bool isAsMissingVal,
            double dAsMissingVal,
            out bool bUpdated)
        {
            double tempDist = 0;
            bUpdated = true;

            double[] valueArr;
            // The two arrays stay paired: slot k holds a distance and its value. Unused slots hold
            // MaxValue as their distance so they sort to the end.
            double[] distances = new double[maxpoints];
            valueArr = new double[maxpoints];
            int i = 0;
            for (; i < maxpoints; i++)
            {
                distances[i] = double.MaxValue;
                valueArr[i] = 0;
            }
            i = 0;
            if (SearchTol == 0)
            {
                // A tolerance of 0 means no radius limit. 1E+30 stands in for infinity.
                SearchTol = 1E+30;
            }

            var sourceMuids = _dataTables.DataSource.GetMUIDs(sourceTable);

            foreach (string sourceMUID in sourceMuids)
            {
                List<Point2D> sourcePoints = ((IMUGeomTable)_dataTables.GetCSTable(sourceTable)).GetGeometry(sourceMUID);
                // Sources with 1 point are measured as points and sources with 2 points as
                // segments. Any other count reuses the distance from the previous source.
                if (sourcePoints.Count == 1)
                {
                    tempDist = Math.Sqrt(DistanceSquared(sourcePoints[0], pPoint));
                }
                else if (sourcePoints.Count == 2)
                {
                    tempDist = FindDistanceToSegment(pPoint, sourcePoints[0], sourcePoints[1]);
                }

                object attribValue = _dataTables.GetCSTable(sourceTable).GetDouble(sourceMUID, sourceField);
                if (attribValue != null)
                {
                    attribValue.ToString().TrimStart().TrimEnd();
                }
                else
                {
                    attribValue = "";
                }

                double val;

                // The first maxpoints usable sources fill the slots; after that a nearer one replaces
                // the farthest kept, which the sort at the end of the loop keeps in the last slot. The
                // missing marker excludes a source only when isAsMissingVal is set.
                if (tempDist <= SearchTol 
                    && i < maxpoints
                    && attribValue != null
                    && double.TryParse(attribValue.ToString(), out val)
                    && !(isAsMissingVal && val == dAsMissingVal))
                {
                    distances[i] = tempDist;
                    valueArr[i] = Convert.ToDouble(attribValue);
                    i++;
                }
                else if (tempDist <= SearchTol && tempDist < distances[maxpoints - 1])
                {
                    
                    if (double.TryParse(attribValue.ToString(), out val) && !(isAsMissingVal && val == dAsMissingVal))
                    {
                        distances[maxpoints - 1] = tempDist;
                        valueArr[maxpoints - 1] = val;
                    }
                }
                Array.Sort(distances, valueArr);
            }

            // Sorts the distances ascending and carries the values along with them. The MaxValue
            // slots end up last.
            Array.Sort(distances, valueArr);
            // double.MinValue means that no source was usable. The caller must treat it as "no
            // result", not as a value.
            if (0==i) return double.MinValue;
            double top = 0;
            double bottom = 0;
            {
                int k;
                // An exact hit makes weighting by 1/d impossible. Instead, the values at distance
                // 0 are averaged. For example, hits of 4 and 6 give 5.
                if (distances[0] == 0)
                {
                    tempDist = 0;
                    k = 0;
                    while (k < i && distances[k] == 0)
                    {
                        tempDist += valueArr[k];
                        k++; //count number of exact hits
                    }
                    // A single exact hit reports bUpdated as false, even though its value is
                    // returned.
                    if (k == 1) bUpdated = false;
                    return tempDist / k;
                }
                // Plain inverse-distance weighting with power 1. For example, values 10 at
                // distance 1 and 20 at distance 3 give (10 + 6.67) / (1 + 0.333) = 12.5.
                for (k = 0; k < i; k++)
                {
                    top += valueArr[k] / distances[k];
                    bottom += 1.0 / distances[k];
                }
            }
            return top / bottom;
        }
        /// <summary>
        /// The do assign network.
        /// </summary>
        /// <param name="sourceTable">
        /// The source table.
        /// </param>
        /// <param name="sourceField">
        /// The source field.
        /// </param>
        /// <param name="targetTable">
        /// The target table.
        /// </param>
        /// <param name="targetField">
        /// The target field.
        /// </param>
        /// <param name="onlynull">
        /// The onlynull.
        /// </param>
        /// <param name="onlyselected">
        /// The onlyselected.
        /// </param>
        /// <param name="onlyinside">
        /// The onlyinside.
        /// </param>
        /// <param name="changestatus">
        /// The changestatus.
        /// </param>
        /// <param name="newstatus">
        /// The newstatus.
        /// </param>
        /// <param name="changestatusF">
        /// The changestatus F.
        /// </param>
        /// <param name="newstatusF">
        /// The newstatus F.
        /// </param>
        /// <param name="Assignmode">
        /// The assignmode.
        /// </param>
        /// <param name="MaxHops">
        /// The max hops.
        /// </param>
        /// <param name="UseOnlySelected">
        /// The use only selected.
        /// </param>
        /// <param name="isValAsMissing">
        ///     Indicates if value is considered missing.
        /// </param>
        /// <param name="strVal">
        ///     Indicates value to be considered missing.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public int AssignProfile(
            string sourceTable, 
            string sourceField, 
            string targetTable, 
            string targetField, 
            bool onlynull, 
            bool onlyselected, 
            bool onlyinside, 
            int changestatus, 
            int newstatus, 
            int changestatusF, 
            string newstatusF, 
            int Assignmode, 
            int MaxHops, 
            bool UseOnlySelected, 
            bool isValAsMissing,
            string strVal, 
            int AssignMethod)
        {
            double minval, maxval;
            object targetValue;

            int iNodesupdated = 0;
            Hashtable nodeToValueHash = new Hashtable();
            try
            {
                Dictionary<string, INetworkConnections> network;
                // Nodes use the node network; any other target uses the link network of the source
                // table.
                if (targetTable == "msm_Node")
                {
                    network = _dataTables.DataSource.GetNetworkNodes();
                }
                else
                {
                    network = _dataTables.DataSource.GetNetworkLinks(sourceTable);
                }

                // Returns -1 when there is no network, which is separate from 0 records updated.
                if (null == network || 0 == network.Count) return -1;

                List<string> nodes = _dataTables.DataSource.GetMUIDs(targetTable);
                IMUTable sourceMUTable = _dataTables.GetCSTable(sourceTable);
                IMUTable targetMUTable = _dataTables.GetCSTable(targetTable);

                _workItem.EventTopics["StatusUpdate"].Fire(nodes.Count(), new StatusInfoEventArgs("Processing start", false, TraceEventType.Information, -1, 100));

                INetworkConnections connections;

                double targetValtemp, dAsMissingVal;
                double.TryParse(strVal, out dAsMissingVal);
                // Neighbours holding the marker are passed over only when isValAsMissing is set.
                double? nullValue = isValAsMissing ? dAsMissingVal : (double?)null;
                // Pass one computes values for every target record into nodeToValueHash without
                // writing anything. Pass two writes only the records chosen by onlyselected.
                foreach (string nodeMUID in nodes)
                {
                    string sourceMuidToCopyValueFrom = "";

                    targetValue = targetMUTable.GetDouble(nodeMUID, targetField);
                    if (targetValue != null)
                    {
                        targetValue.ToString().TrimStart().TrimEnd();
                    }
                    else
                    {
                        targetValue = "";
                    }
                    double.TryParse(targetValue.ToString(), out targetValtemp);
                    // Same missing rule as in AssignFixedValue: empty or equal to the marker when
                    // isValAsMissing is set, empty only when it is not, or every record when
                    // onlynull is false.
                    if ((onlynull && isValAsMissing && (targetValue.ToString() == "" || targetValtemp == dAsMissingVal))
                        || (onlynull && (!isValAsMissing) && targetValue.ToString() == "")
                        || (!onlynull))
                    {
                        // The neighbour method picks one neighbour's value by option. Any other
                        // method (network interpolation as passed from BaseTool) interpolates along
                        // the network.
                        if (AssignMethod == (int)InterpolationToolParameters.AssignMethod.NetworkNeighobour)
                        {
                            // A target that is not in the network gets no value, and no entry is
                            // added to the hash.
                            if (!network.TryGetValue(nodeMUID, out connections))
                            {
                                continue;
                            }

                            switch (Assignmode)
                            {
                                case (int)InterpolationToolParameters.AssignOption.ClosestNode:
                                    sourceMuidToCopyValueFrom = GetClosest(
                                        nodeMUID, 
                                        targetMUTable,
                                        MergeFeatureLists(connections), 
                                        sourceMUTable, 
                                        sourceField, 
                                        nullValue);
                                    break;
                                case (int)InterpolationToolParameters.AssignOption.UpstreamElement:
                                    sourceMuidToCopyValueFrom = GetClosest(
                                        nodeMUID, 
                                        targetMUTable,
                                        connections.UpstreamFeatures, 
                                        sourceMUTable, 
                                        sourceField,
                                        nullValue);
                                    break;
                                case (int)InterpolationToolParameters.AssignOption.UpstreamMaxValue:
                                    sourceMuidToCopyValueFrom = GetMax(
                                        connections.UpstreamFeatures, 
                                        sourceMUTable, 
                                        sourceField, 
                                        out maxval,
                                        nullValue);
                                    break;
                                case (int)InterpolationToolParameters.AssignOption.UpstreamMinValue:
                                    sourceMuidToCopyValueFrom = GetMin(
                                        connections.UpstreamFeatures,
                                        sourceMUTable,
                                        sourceField,
                                        out minval,
                                        nullValue);
                                    break;
                                case (int)InterpolationToolParameters.AssignOption.DownstreamElement:

                                    sourceMuidToCopyValueFrom = GetClosest(
                                        nodeMUID,
                                        targetMUTable,
                                        connections.DownstreamFeatures,
                                        sourceMUTable,
                                        sourceField,
                                        nullValue);
                                    break;
                                case (int)InterpolationToolParameters.AssignOption.DownlstreamMaxValue:

                                    sourceMuidToCopyValueFrom = GetMax(
                                        connections.DownstreamFeatures,
                                        sourceMUTable,
                                        sourceField,
                                        out maxval,
                                        nullValue);
                                    break;
                                case (int)InterpolationToolParameters.AssignOption.DownstreamMinValue:

                                    sourceMuidToCopyValueFrom = GetMin(
                                        connections.DownstreamFeatures,
                                        sourceMUTable,
                                        sourceField,
                                        out minval,
                                        nullValue);
                                    break;
                                case (int)InterpolationToolParameters.AssignOption.MaxValueNeighbours:

                                    sourceMuidToCopyValueFrom = GetMax(
                                        MergeFeatureLists(connections),
                                        sourceMUTable,
                                        sourceField,
                                        out maxval,
                                        nullValue);
                                    break;
                                case (int)InterpolationToolParameters.AssignOption.MinValueNeighbours:
                                    sourceMuidToCopyValueFrom = GetMin(
                                        MergeFeatureLists(connections),
                                        sourceMUTable,
                                        sourceField,
                                        out minval,
                                        nullValue);
                                    break;
                            }
                            // The helpers return "" when no candidate qualifies, and the target
                            // then gets no value.
                            if (!string.IsNullOrEmpty(sourceMuidToCopyValueFrom))
                            {
                                try
                                {
                                    nodeToValueHash[nodeMUID] = sourceMUTable.GetDouble(sourceMuidToCopyValueFrom, sourceField);
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show(ex.Message);
                                }
                               
                            }

                        }
                        else if (NetInterpolate(
                            nodeMUID, 
                            network, 
                            targetMUTable, 
                            sourceMUTable,
                            sourceField, 
                            MaxHops, 
                            0, 
                            out double interpolatedValue, 
                            out double distance))
                        {
                            nodeToValueHash[nodeMUID] = interpolatedValue;
                        }
                    }
                    _workItem.EventTopics["StatusUpdate"].Fire(this, new StatusInfoEventArgs("Interpolation", false, TraceEventType.Information, -1, 100));
                }
                // The selection is read again here. A record that was skipped in pass one has no
                // hash entry and is not written.
                List<string> muids = _GetMUIDsToInterpolate(targetTable, onlyselected);
                foreach (string nodeMUID in muids)
                {
                    // A missing key in the Hashtable gives null, so only records with a computed
                    // value are counted.
                    targetValue = nodeToValueHash[nodeMUID];
                    if (targetValue != null)
                    {
                        if (changestatus > -1)
                        {
                            _dataTables.GetCSTable(targetTable).SetValueByCommand(nodeMUID, "Element_S", newstatus.ToString(CultureInfo.InvariantCulture));
                        }
                        if (changestatusF > -1)
                        {
                            string statusMuid = null;
                            var statuses = _dataTables["m_Status"].GetMUIDs("ItemMUID", nodeMUID);
                            _dataTables["m_Status"].MultiDeleteByCommand(statuses);

                            var data = new Dictionary<string, object>();
                            data.Add("ItemMUID", nodeMUID);
                            data.Add("TableName", targetTable);
                            data.Add("FieldName", targetField);
                            data.Add("StatusText", newstatusF);

                            _dataTables["m_Status"].InsertByCommand(ref statusMuid, null, data);
                        }

                        SetValueByType(targetTable, nodeMUID, targetField, targetValue);

                        iNodesupdated++;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Resources.AutoAssignProcessor_Assignment_failed + ex.Message);
            
                return iNodesupdated;
            
            }
            return iNodesupdated;


        }

        /// <summary>
        /// Distance squared between 2 points.
        /// </summary>
        /// <param name="p1">
        /// 
        /// </param>
        /// <param name="p2">
        /// 
        /// </param>
        /// <returns>
        /// <see cref="double"/>
        ///     Distance squared between 2 points.
        /// </returns>
        private static double DistanceSquared(Point2D p1, Point2D p2)
        {
            return (p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y);
        }
        
        /// <summary>
        ///     Returns the muid of the closest element.
        /// </summary>
        /// <param name="muid0">
        /// </param>
        /// <param name="targetTable">
        /// </param>
        /// <param name="muids">
        /// </param>
        /// <param name="table">
        /// </param>
        /// <param name="sourceField">
        /// </param>
        /// <param name="nullValue"></param>
        /// <returns>
        /// </returns>
        public string GetClosest(
            string muid0,
            IMUTable targetTable,
            List<string> muids,
            IMUTable table,
            string sourceField,
            double? nullValue = null)
        {
            double distSquared;
            // 1E+30 acts as infinity, so any real distance replaces it.
            double minSquared = 1E+30;
            double? val;
            string result = "";

            if (null == muids)
            {
                return null;
            }

            // The anchor is read from the target table and the candidates from the source table.
            // Only the first point of each geometry is compared.
            List<Point2D> pnts = ((IMUGeomTable)targetTable).GetGeometry(muid0);

            foreach (string muid in muids)
            {
                List<Point2D> temppnts = ((IMUGeomTable)table).GetGeometry(muid);
                if (temppnts != null)
                {
                    val = table.GetDouble(muid, sourceField);
                    distSquared = DistanceSquared(pnts[0], temppnts[0]);
                    // A candidate is chosen only if its value is present and not equal to
                    // nullValue. A null nullValue excludes nothing.
                    if (val.HasValue && distSquared < minSquared && val.Value != nullValue)
                    {
                        minSquared = distSquared;
                        result = muid;
                    }
                }
            }

            // Returns "" when no candidate qualifies and null when muids is null.
            return result;

        }
        /// <summary>
        /// Returns the muid of the maximum value among a set of muids.
        /// </summary>
        /// <param name="muids">
        /// </param>
        /// <param name="table">
        /// </param>
        /// <param name="sourceField">
        /// </param>
        /// <param name="maxval">
        /// </param>
        /// <param name="nullValue"></param>
        /// <returns>
        /// </returns>
        public string GetMax(
            List<string> muids, 
            IMUTable table, 
            string sourceField, 
            out double maxval, 
            double? nullValue = null)
        {
            maxval = double.MinValue;
            double? val;
            string result = "";
            if (null == muids)
            {
                return null;
            }

            foreach (string muid in muids)
            {
                val = table.GetDouble(muid, sourceField);

                // A strict comparison keeps the first of equal maxima. Returns "" when nothing
                // qualifies.
                if (val.HasValue && maxval < val.Value && val.Value != nullValue)
                {
                    maxval = val.Value;
                    result = muid;
                }
            }

            return result;

        }

        /// <summary>
        /// Returns the muid of the minimum value among a set of muids.
        /// </summary>
        /// <param name="muids">
        /// </param>
        /// <param name="table">
        /// </param>
        /// <param name="sourceField">
        /// </param>
        /// <param name="minval">
        /// </param>
        /// <returns>
        /// </returns>
        public string GetMin(List<string> muids, IMUTable table, string sourceField, out double minval, double? nullValue = null)
        {
            minval = double.MaxValue;
            double? val;
            string result = "";

            if (null == muids)
            {
                return null;
            }

            foreach (string muid in muids)
            {
                val = table.GetDouble(muid, sourceField);

                // A strict comparison keeps the first of equal minima. Returns "" when nothing
                // qualifies.
                if (val.HasValue && minval > val.Value && val != nullValue)
                {
                    minval = val.Value;
                    result = muid;
                }
            }

            return result;

        }

        /// <summary>
        /// Returns upstream and downstream features as one list. When both lists exist, the
        /// upstream list object itself is extended, not a copy.
        /// </summary>
        public List<string> MergeFeatureLists(INetworkConnections connections)
        {
            List<string> mergedFeatures = connections.UpstreamFeatures;
            if (null == connections.DownstreamFeatures)
            {
                return mergedFeatures;
            }

            if (mergedFeatures != null)
            {
                mergedFeatures.AddRange(connections.DownstreamFeatures);
            }
            else
            {
                mergedFeatures = connections.DownstreamFeatures;
            }

            return mergedFeatures;
        }

        /// <summary>
        ///     Interpolates value for a network element using the network mode.
        /// </summary>
        /// <param name="muid">
        ///     The MUID of the target element.
        /// </param>
        /// <param name="netWork">
        ///     The network.
        /// </param>
        /// <param name="targetTable">
        ///     The target table.
        /// </param>
        /// <param name="sourceTable">
        ///     The source table.
        /// </param>
        /// <param name="sourceField">
        ///     The source field.
        /// </param>
        /// <param name="maxhops">
        ///     The maxhops.
        /// </param>
        /// <param name="direction">
        ///     The direction.
        /// </param>
        /// <param name="oInterpolatedValue">
        ///     The o interpolated value.
        /// </param>
        /// <param name="totalDistance">
        ///     The total distance.
        /// </param>
        /// <returns>
        /// </returns>
        public bool NetInterpolate(string muid, Dictionary<string, INetworkConnections> netWork,
            IMUTable targetTable, IMUTable sourceTable, string sourceField, int maxhops, int direction, 
            out double oInterpolatedValue, out double totalDistance)
        {
            // Only the first target point is used for distances, so the target must have geometry.
            List<Point2D> targetPoints = ((IMUGeomTable)targetTable).GetGeometry(muid);

            INetworkConnections connections;
            INetworkConnections neighbourConnections;
            double tempDist = 0;
            int origMaxhops = maxhops;
            double pathDistance = 0;

            double upstreamValue = 0.0;

            double upstreamDistance = 1.0E+30;
            double downstreamDistance = 1.0E+30;
            totalDistance = 0;
            oInterpolatedValue = 0;

            netWork.TryGetValue(muid, out connections);
            if (null == connections || null == connections.UpstreamFeatures || null == connections.DownstreamFeatures)
            {
                return false;
            }

            // Direction 0 searches both ways, 1 searches upstream only and 2 downstream only.
            // Recursive calls keep the direction they started with.
            if (direction != 2)
            {
                foreach (string upmuid in connections.UpstreamFeatures)
                {
                    List<Point2D> sourcePoints = ((IMUGeomTable)sourceTable).GetGeometry(upmuid);
                    if (sourcePoints != null)
                    {
                        double? sourceValue = sourceTable.GetDouble(upmuid, sourceField);
                        tempDist = Math.Sqrt(DistanceSquared(targetPoints[0], sourcePoints[0]));
                        if (sourceValue.HasValue)
                        {
                            if (tempDist < upstreamDistance)
                            {
                                upstreamDistance = tempDist;
                                upstreamValue = sourceValue.Value;
                            }
                        }
                        else if (netWork.TryGetValue(upmuid, out neighbourConnections))
                        {
                            // Each upstream neighbour that has no value uses up one hop. Running
                            // out of hops, or a failed recursion, fails the whole interpolation.
                            if (--maxhops >= 0)
                            //try to interpolate on nodes with no data
                            {
                                if (NetInterpolate(upmuid, netWork, targetTable, sourceTable, sourceField, 
                                    maxhops, 1, out double upValue, out pathDistance))
                                {
                                    tempDist += pathDistance;
                                    if (tempDist < upstreamDistance)
                                    {
                                        upstreamDistance = tempDist;
                                        upstreamValue = upValue;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            // The downstream search gets the full hop budget again, independent of what the
            // upstream search used.
            maxhops = origMaxhops;
            if (direction != 1)
            {
                foreach (string downmuid in connections.DownstreamFeatures)
                {
                    List<Point2D> sourcePoints = ((IMUGeomTable)sourceTable).GetGeometry(downmuid);
                    if (sourcePoints != null)
                    {
                        double? sourceValue = sourceTable.GetDouble(downmuid, sourceField);
                        tempDist = Math.Sqrt(DistanceSquared(targetPoints[0], sourcePoints[0]));
                        if (sourceValue.HasValue)
                        {
                            if (tempDist < downstreamDistance)
                            {
                                downstreamDistance = tempDist;
                                oInterpolatedValue = sourceValue.Value;
                            }
                        }
                        else if (netWork.TryGetValue(downmuid, out neighbourConnections))
                        {
                            if (--maxhops >= 0) //try to interpolate on nodes with no data
                            {
                                if (NetInterpolate(downmuid, netWork, targetTable, sourceTable, sourceField, 
                                    maxhops, 2, out double downValue, out pathDistance))
                                {
                                    tempDist += pathDistance;
                                    if (tempDist < downstreamDistance)
                                    {
                                        downstreamDistance = tempDist;
                                        oInterpolatedValue = downValue;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            // 1.0E+30 marks a side with no value found. If one side is missing, the result is that
            // side's value and its distance; if both are, there is no result.
            if (downstreamDistance == 1.0E+30 && upstreamDistance == 1.0E+30) return false;
            double sum = upstreamDistance + downstreamDistance;

            if (downstreamDistance == 1.0E+30)
            {
                sum = upstreamDistance;
                oInterpolatedValue = upstreamValue;
            }
            if (upstreamDistance == 1.0E+30)
            {
                sum = downstreamDistance;
            }

            if (downstreamDistance != 1.0E+30 && upstreamDistance != 1.0E+30)
            {
                // Weights each side by the other side's distance. For example, up 10 at 1 and down
                // 20 at 3 give (1*20 + 3*10) / 4 = 12.5.
                oInterpolatedValue = ((sum - downstreamDistance) * oInterpolatedValue + (sum - upstreamDistance) * upstreamValue) / sum;
            }
            // Reports the distance of the chosen value (of both sides when both have one) as the
            // distance through this element.
            totalDistance = sum;
            return true;
        }

        /// <summary>
        /// Distance from pt to segment p1–p2. The projection parameter t is clamped to the segment
        /// ends. For example, (0,1) to (0,0)-(2,0) gives 1.
        /// </summary>
        private double FindDistanceToSegment(Point2D pt, Point2D p1, Point2D p2)
        {
            double dx = p2.X - p1.X;
            double dy = p2.Y - p1.Y;
            if ((dx == 0) && (dy == 0))
            {
                // It's a point not a line segment.
                dx = pt.X - p1.X;
                dy = pt.Y - p1.Y;
                return Math.Sqrt(dx * dx + dy * dy);
            }

            // Calculate the t that minimizes the distance.
            double tTop = (pt.X - p1.X) * dx + (pt.Y - p1.Y) * dy;
            double tBottom = dx * dx + dy * dy;
            var t = tTop / tBottom;
            if (t < 0) 
            {
                //Point is beyond the first end point use first end point.
                dx = pt.X - p1.X;
                dy = pt.Y - p1.Y;
            }
            else
                if (t > 1)
                {
                    //Point is beyond second end point use second end point.
                    dx = pt.X - p2.X;
                    dy = pt.Y - p2.Y;
                }
                else
                {   //Projection falls on the segment.
                    var closest = new Point2D(p1.X + t * dx, p1.Y + t * dy);
                    dx = pt.X - closest.X;
                    dy = pt.Y - closest.Y;
                }

            return Math.Sqrt(dx * dx + dy * dy);

        }
        /// <summary>
        /// Gets the memory id's (selected or all) from <see cref="LANNOLOR.Amelia.DataModule.Interface.DataTable"/>
        /// </summary>
        /// <param name="sTable">
        ///     The name of MUTable
        /// </param>
        /// <param name="bSelectedOnly">
        ///     The Selected Only
        /// </param>
        /// <returns>
        /// </returns>
        private List<string> _GetMUIDsToInterpolate(string sTable, bool bSelectedOnly)
        {
            var muids = new List<string>();
            if (bSelectedOnly)
            {
                // Selected MUIDs come from the map view accessor, which may be null if the service
                // was not registered.
                muids = _mapViewAccessorService.GetSelectedMuids(sTable);
            }
            else
            {
                muids = _dataTables.DataSource.GetMUIDs(sTable);
            }
             
            return muids;
        }
    }
}
