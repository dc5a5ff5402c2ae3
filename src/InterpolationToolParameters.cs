using System.Linq;
using LANNOLOR.Amelia.SharedComponents.Constants;
using LANNOLOR.Amelia.Tools.ToolCommon;
using LANNOLOR.Amelia.Tools.ToolCommon.Utils;

namespace LANNOLOR.Amelia.Tools.InterpolationEngine
{
    /// <summary>
    ///     The InterpolationToolParameters.
    /// </summary>
    public class InterpolationToolParameters : Parameters
    {
        /// <summary>
        ///     Definition of the assignment methods
        /// </summary>
        public enum AssignMethod
        {
            /// <summary>
            ///     Value assignment by comparison of the target element to the raster grid cell that contains it
            /// </summary>
            RasterGrid = 0,

            /// <summary>
            ///     Value assignment from a nearest feature of the selected layer
            /// </summary>
            NearestFeature = 1,

            /// <summary>
            ///     IDW Value interpolation from several nearest elements of the selected layer
            /// </summary>
            IDWInterpolation = 2,

            /// <summary>
            ///     Value assignment from a network element in a network neighbourhood of the target element
            /// </summary>
            NetworkNeighobour = 3,

            /// <summary>
            ///     Value interpolation from two network elements in the network neighbourhood of the target element
            /// </summary>
            NetworkInterpolation = 4,

            /// <summary>
            ///     Fixed value assignment
            /// </summary>
            DirectValue = 5
        }

        /// <summary>
        ///     Definition of the network options
        /// </summary>
        public enum AssignOption
        {
            /// <summary>
            ///     Select the closest node
            /// </summary>
            ClosestNode = 0,

            /// <summary>
            ///     Select the Upstream (from) element
            /// </summary>
            UpstreamElement = 1,

            /// <summary>
            ///     Select the downstream (to) element
            /// </summary>
            DownstreamElement = 2,

            /// <summary>
            ///     Select most upstream node with highest (max) element value
            /// </summary>
            UpstreamMaxValue = 3,

            /// <summary>
            ///     Select most upstream node with lowest (min) element value
            /// </summary>
            UpstreamMinValue = 4,

            /// <summary>
            ///     Select most downstream node with the highest (max) element value
            /// </summary>
            DownlstreamMaxValue = 5,
            
            /// <summary>
            ///     Select most downstream node with the lowest (min) element value
            /// </summary>
            DownstreamMinValue = 6,

            /// <summary>
            ///     Select the highest (max) element value of all nodes in the neighbourhood
            /// </summary>
            MaxValueNeighbours = 7,

            /// <summary>
            ///     Select the lowest (min) element value of all nodes in the neighbourhood
            /// </summary>
            MinValueNeighbours = 8
            
        }
        /// <summary>
        ///     Gets or sets the target layer.
        /// </summary>
        public Layers TargetLayer { get; set; }
        /// <summary>
        ///     Gets or sets the source layer.
        /// </summary>
        public Layers SourceLayer { get; set; }

        /// <summary>
        ///     Gets or sets the target attribute.
        /// </summary>
        public string TargetAttribute { get; set; }

        /// <summary>
        ///     Gets or sets the source attribute.
        /// </summary>
        public string SourceAttribute { get; set; }

        /// <summary>
        ///     Gets or sets the d fixed value.
        /// </summary>
        public double dFixedValue { get; set; }

        /// <summary>
        ///     Gets or sets the i max feature skip.
        /// </summary>
        public int iMaxFeatureSkip { get; set; }

        /// <summary>
        ///     Gets or sets the d search radius.
        /// </summary>
        public double dSearhRadius { get; set; }



        /// <summary>
        ///     Gets or sets the assignment method.
        /// </summary>
        public int assigmentMethod { get; set; }

        /// <summary>
        ///     Gets or sets the assignment option.
        /// </summary>
        public int assigmentOption { get; set; }

        /// <summary>
        ///     Gets or sets the number of neighbours.
        /// </summary>
        public int nNeighbours { get; set; }

        /// <summary>
        ///     Gets or sets the b overall missing values.
        /// </summary>
        public bool bOverallMissingValues { get; set; }

        /// <summary>
        ///     Gets or sets the b overall considered missing.
        /// </summary>
        public bool bOverallConsideredMissing { get; set; }

        /// <summary>
        ///     Gets or sets the b overall assign selected.
        /// </summary>
        public bool bOverallAssignSelected { get; set; }

        /// <summary>
        ///     Gets or sets the b overall assign inside.
        /// </summary>
        public bool bOverallAssignInside { get; set; }

        /// <summary>
        ///     Gets or sets the b overall change status.
        /// </summary>
        public bool bOverallChangeStatus { get; set; }

        /// <summary>
        ///     Gets or sets the b overall change attribute status.
        /// </summary>
        public bool bOverallChangeAttributeStatus { get; set; }

        /// <summary>
        ///     Gets or sets the missing vaue.
        /// </summary>
        public string sMissingVaue { get; set; }

        /// <summary>
        ///     Gets or sets the raster file.
        /// </summary>
        public string sRasterFile { get; set; }

        /// <summary>
        ///     Gets or sets the iItemnumber.
        /// </summary>
        public int iItemnumber { get; set; }

        /// <summary>
        ///     Gets or sets the i record status.
        /// </summary>
        public int iRecordStatus { get; set; }

        /// <summary>
        ///     Gets or sets the s attribute status.
        /// </summary>
        public string sAttributeStatus { get; set; }

        /// <summary>
        ///     Gets or sets the i record status index.
        /// </summary>
        public int iRecordStatusIndex { get; set; }

        /// <summary>
        ///     Gets or sets the Number of items that were sucessfully interpolated.
        /// </summary>
        public int nProcessedFeatures { get; set; }
    }
}
