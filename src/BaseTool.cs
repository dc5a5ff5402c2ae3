/*
 * Runs one interpolation pass over the map data. DoProcess builds an AutoAssignProcessor that
 * carries the preview flag, turns the status options in the parameters into the arguments the
 * processor expects, and calls the one Assign method chosen by the assignment method. The
 * processor's writes for this call happen inside a data table transaction, which a finally block
 * ends. A "Processing finished" status event is fired whether or not the assignment throws. The
 * count of modified items is stored back into the parameters as nProcessedFeatures.
 */
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using LANNOLOR.Amelia.Infrastructure.Interface;
using LANNOLOR.Amelia.SharedComponents.Constants;
using LANNOLOR.Amelia.Tools.ToolCommon;
using LANNOLOR.Amelia.Tools.ToolCommon.Utils;
using LANNOLOR.Amelia.DataModule.Interface;
using LANNOLOR.Amelia.MapView.Interface.Services;
using Microsoft.Practices.CompositeUI;
using LANNOLOR.Amelia.DataModule.Interface.Services;

namespace LANNOLOR.Amelia.Tools.InterpolationEngine
{
    public class BaseTool
    {
        /// <summary>
        /// Holds the parameters of the most recent DoProcess call; GetParameter returns the same
        /// object typed as the base Parameters class.
        /// </summary>
        protected InterpolationToolParameters Param { get; set; }

        protected LANNOLOR.Amelia.Tools.ToolCommon.Parameters GetParameter()
        {
            return Param;
        }

        WorkItem _workItem;

        /// <summary>
        /// Mirrors the preview flag that was also given to the processor for this call.
        /// </summary>
        protected bool _bPreviewMode = false;

        private AutoAssignProcessor Assigner;
        /// <summary>
        /// Executes the interpolation process
        /// </summary>
        /// <param name="param">
        ///     The tool parameters.
        /// </param>
        public void DoProcess(InterpolationToolParameters param, WorkItem workItem, bool bPreviewMode)
        {
            // A new processor is built on each call so that its PreviewMode always matches this
            // call's flag.
            Assigner = new AutoAssignProcessor(workItem) { PreviewMode = bPreviewMode };
            _bPreviewMode = bPreviewMode;
            _workItem = workItem;
            Param = param;
            // The value -1 means off for both status kinds, because the processor writes a status
            // only when the value is above -1.
            int changestatus = -1;
            int changestatusF = -1;
            string newstatusF = "";
            int newstatus = -1;
            int result = 0;
            // The count is reset first, so it stays 0 if an Assign method throws or if no case
            // matches.
            Param.nProcessedFeatures = 0;
            // Record status is changed only when it is enabled, a status was chosen and this is no
            // preview.
            // changestatus then carries the index, which AutoAssignProcessor treats as on when it
            // is above -1.
            if ((param.bOverallChangeStatus) && (param.iRecordStatus != -1) && !bPreviewMode)
            {
                changestatus = param.iRecordStatusIndex;
                newstatus = param.iRecordStatus;
            }
            if ((param.bOverallChangeAttributeStatus) && (param.sAttributeStatus != null) && !bPreviewMode)
            {
                // This value only has to be above -1 to turn attribute status on. Unlike
                // changestatus, it carries no index.
                changestatusF = 1;
                newstatusF = param.sAttributeStatus;
            }
            // The current culture is saved here and set back after the assignment returns.
            CultureInfo c = Thread.CurrentThread.CurrentCulture;

            IDataTableContainer dataTables = workItem.Services.Get<IDataTableContainer>(true);
            // Pairs with EndTransaction in the finally block, so the transaction is ended even
            // when an Assign method throws.
            dataTables.BeginTransaction();
            try
            {
                // A method value that matches no case leaves result at 0 and assigns nothing.
                switch (param.assigmentMethod)
                {
                    case ((int)InterpolationToolParameters.AssignMethod.RasterGrid):
                        // Every case maps the options the same way: bOverallMissingValues becomes
                        // the only-missing flag, and bOverallConsideredMissing together with
                        // sMissingVaue form the missing-marker rule.
                        result = Assigner.AssignFromRaster(
                            param.sRasterFile,
                            1,
                            ToolUtil.GetLayerTableName(param.TargetLayer),
                            param.TargetAttribute,
                            param.bOverallMissingValues,
                            param.bOverallAssignSelected,
                            param.bOverallAssignInside,
                            changestatus,
                            newstatus,
                            changestatusF,
                            newstatusF,
                            param.bOverallConsideredMissing,
                            param.sMissingVaue);
                        break;
                    case ((int)InterpolationToolParameters.AssignMethod.NearestFeature):

                        result = Assigner.AssignFeatureClosest(
                            ToolUtil.GetLayerTableName(param.SourceLayer),
                            param.SourceAttribute,
                            ToolUtil.GetLayerTableName(param.TargetLayer),
                            param.TargetAttribute,
                            param.bOverallMissingValues,
                            param.bOverallAssignSelected,
                            param.bOverallAssignInside,
                            changestatus,
                            newstatus,
                            changestatusF,
                            newstatusF,
                            param.dSearhRadius,
                            param.bOverallConsideredMissing,
                            param.sMissingVaue);
                        break;
                    case ((int)InterpolationToolParameters.AssignMethod.IDWInterpolation):
                        // iMaxFeatureSkip is passed as the largest number of source features that
                        // IDW averages.
                        result = Assigner.AssignFeatureIDW(
                            ToolUtil.GetLayerTableName(param.SourceLayer),
                            param.SourceAttribute,
                            ToolUtil.GetLayerTableName(param.TargetLayer),
                            param.TargetAttribute,
                            param.bOverallMissingValues,
                            param.bOverallAssignSelected,
                            param.bOverallAssignInside,
                            changestatus,
                            newstatus,
                            changestatusF,
                            newstatusF,
                            param.dSearhRadius,
                            param.iMaxFeatureSkip,
                            param.bOverallConsideredMissing,
                            param.sMissingVaue);
                        break;
                    case ((int)InterpolationToolParameters.AssignMethod.DirectValue):
                        // The fixed value takes no source layer and no inside flag. dFixedValue is
                        // written unchanged to each chosen target that passes the missing rule.
                        result = Assigner.AssignFixedValue(
                            param.dFixedValue,
                            ToolUtil.GetLayerTableName(param.TargetLayer),
                            param.TargetAttribute,
                            param.bOverallMissingValues,
                            param.bOverallAssignSelected,
                            changestatus,
                            newstatus,
                            changestatusF,
                            newstatusF,
                            param.bOverallConsideredMissing,
                            param.sMissingVaue);
                        break;
                    case ((int)InterpolationToolParameters.AssignMethod.NetworkNeighobour):
                    // Both network methods share AssignProfile. assigmentMethod is passed last so
                    // that AssignProfile can choose between picking a neighbour and interpolating
                    // along the network. nNeighbours becomes the hop limit, and
                    // bOverallAssignSelected fills both selection arguments.
                    case ((int)InterpolationToolParameters.AssignMethod.NetworkInterpolation):

                        result = Assigner.AssignProfile(
                            ToolUtil.GetLayerTableName(param.SourceLayer), 
                            param.SourceAttribute,
                            ToolUtil.GetLayerTableName(param.TargetLayer), param.TargetAttribute, 
                            param.bOverallMissingValues,
                            param.bOverallAssignSelected, 
                            param.bOverallAssignInside, changestatus, newstatus, changestatusF, newstatusF,
                            param.assigmentOption, 
                            param.nNeighbours, 
                            param.bOverallAssignSelected, 
                            param.bOverallConsideredMissing, 
                            param.sMissingVaue, 
                            param.assigmentMethod);
                        break;
                }

                // End of the assignment process
                Param.nProcessedFeatures = result;
                // Stores the count returned by the Assign method, which in preview mode is the
                // number of items that would change.
                Thread.CurrentThread.CurrentCulture = c;
            }
            finally
            {
                dataTables.EndTransaction();
                // Fired after the transaction ends, on both success and failure, so listeners can
                // close their progress display.
                _workItem.EventTopics["StatusUpdate"].Fire(this, new StatusInfoEventArgs("Processing finished", false, TraceEventType.Information, -1, 100));
            }
        }
    }

}
