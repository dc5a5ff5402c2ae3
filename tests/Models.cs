using System.Linq;
using LANNOLOR.Amelia.SharedComponents.Constants;
using LANNOLOR.Amelia.DataModule;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.Amelia.Tools.ToolCommon.Utils;
using Microsoft.Practices.CompositeUI;

namespace LANNOLOR.Amelia.Tools.InterpolationEngine.Tests
{
    /// <summary>Small stand-in models, and the host's part: register them and start the engine.</summary>
    internal static class Models
    {
        public const string Status = "MUID,ItemMUID:String,TableName:String,FieldName:String,StatusText:String";

        /// <summary>N1 (10) at 0, N2 (empty) at 1 and N3 (20) at 4 on the x axis, linked N1 to N2 to N3.</summary>
        public static CsvDataModule Line()
        {
            return Model(
                "msm_Node", "MUID,Element_S:Int32,Level:Double,Geometry\nN1,0,10,0 0\nN2,0,,1 0\nN3,0,20,4 0",
                "msm_Link", "MUID,FromNodeID:String,ToNodeID:String,Element_S:Int32,Slope:Double,Geometry\nL1,N1,N2,0,,0 0;1 0\nL2,N2,N3,0,,1 0;4 0");
        }

        /// <summary>A model of the given name and CSV pairs, with an empty m_Status.</summary>
        public static CsvDataModule Model(params string[] tables)
        {
            var model = new CsvDataModule();
            model.AddTable("m_Status", Status);
            for (int i = 0; i < tables.Length; i += 2)
            {
                model.AddTable(tables[i], tables[i + 1]);
            }
            return model;
        }

        /// <summary>Runs the engine as the host does, with the given MUIDs as the target layer's selection.</summary>
        public static int Run(CsvDataModule model, InterpolationToolParameters param, params string[] selected)
        {
            return Run(model, param, false, selected);
        }

        public static int Run(CsvDataModule model, InterpolationToolParameters param, bool preview, params string[] selected)
        {
            var mapView = new MapViewAccessor();
            mapView.Selection[ToolUtil.GetLayerTableName(param.TargetLayer)] = selected.ToList();
            var workItem = new WorkItem();
            workItem.Services.Add<IDataTableContainer>(model);
            workItem.Services.Add<IMapViewAccessor>(mapView);
            new InterpolationEngine(workItem, param, preview);
            return param.nProcessedFeatures;
        }

        /// <summary>Node levels from node levels, only where missing, from up to two sources.</summary>
        public static InterpolationToolParameters NodeLevels(InterpolationToolParameters.AssignMethod method)
        {
            return new InterpolationToolParameters
            {
                assigmentMethod = (int)method,
                TargetLayer = Layers.Node,
                TargetAttribute = "Level",
                SourceLayer = Layers.Node,
                SourceAttribute = "Level",
                bOverallMissingValues = true,
                iMaxFeatureSkip = 2,
            };
        }

        public static double? Level(this CsvDataModule model, string muid)
        {
            return model.GetCSTable("msm_Node").GetDouble(muid, "Level");
        }
    }
}
