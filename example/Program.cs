// Plays the host program's part: loads a model folder into the stand-in data module, sets the
// tool's parameters from Name=Value arguments, runs the interpolation engine once and prints the
// target table and m_Status.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LANNOLOR.Amelia.DataModule;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.Amelia.Tools.InterpolationEngine;
using LANNOLOR.Amelia.Tools.ToolCommon.Utils;
using Microsoft.Practices.CompositeUI;

namespace Example
{
    internal static class Program
    {
        /// <summary>
        /// Main returns 2 for a usage error or an unknown parameter name, and 0 after one engine
        /// run, whatever that run processed.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: mono Example.exe MODEL_FOLDER Name=Value ... [Selected=MUID;MUID]");
                return 2;
            }
            // Every *.csv file in the folder becomes a table named after its file name; the engine
            // finds the model and the selection by interface type in the WorkItem, so they are
            // registered under IDataTableContainer and IMapViewAccessor rather than their concrete
            // types.
            var model = CsvDataModule.Load(args[0]);
            var mapView = new MapViewAccessor();
            var workItem = new WorkItem();
            workItem.Services.Add<IDataTableContainer>(model);
            workItem.Services.Add<IMapViewAccessor>(mapView);

            var param = new InterpolationToolParameters();
            List<string> selected = null;
            foreach (string arg in args.Skip(1))
            {
                // An argument without '=' makes IndexOf return -1, and Substring then throws
                // ArgumentOutOfRangeException.
                string name = arg.Substring(0, arg.IndexOf('='));
                // The value is everything after the first '=', so "A=b=c" gives name "A" and value
                // "b=c".
                string value = arg.Substring(name.Length + 1);
                if (name == "Selected")
                {
                    selected = value.Split(';').ToList();
                    continue;
                }
                // Only a public property whose name matches exactly, including case, is found
                // here.
                var property = typeof(InterpolationToolParameters).GetProperty(name);
                if (property == null)
                {
                    Console.Error.WriteLine("Unknown parameter: " + name);
                    return 2;
                }
                // Enums are parsed by member name, so TargetLayer=Link gives Layers.Link; other
                // types convert with the invariant culture, so decimals need a point, as in 2.5.
                property.SetValue(param, property.PropertyType.IsEnum
                    ? Enum.Parse(property.PropertyType, value)
                    : Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
            }
            // The table name is worked out after all arguments, so a TargetLayer given after
            // Selected still decides where the selection goes: TargetLayer=Node stores it under
            // msm_Node.
            string targetTable = ToolUtil.GetLayerTableName(param.TargetLayer);
            if (selected != null)
            {
                mapView.Selection[targetTable] = selected;
            }

            // The constructor runs the job; the object is not kept, and the result is read back
            // from param and the model's tables.
            new InterpolationEngine(workItem, param, false);

            Console.WriteLine("Processed: " + param.nProcessedFeatures);
            Console.Write(model.ToCsv(targetTable));
            // The folder must hold m_Status.csv, or the dictionary lookup in ToCsv throws
            // KeyNotFoundException.
            Console.Write(model.ToCsv("m_Status"));
            return 0;
        }
    }
}
