using System;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI;
using LANNOLOR.Amelia.Infrastructure.Interface;
using LANNOLOR.Amelia.SharedComponents.Constants;
using LANNOLOR.Amelia.Tools.ToolCommon;
using LANNOLOR.Amelia.Tools.ToolCommon.Utils;
using LANNOLOR.Amelia.Tools.InterpolationEngine.Properties;

namespace LANNOLOR.Amelia.Tools.InterpolationEngine
{
    /// <summary>
    ///     The interpolation engine.
    /// </summary>
    public class InterpolationEngine
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="InterpolationEngine" /> class.
        /// </summary>
        /// <param name="workItem">
        ///     The <see cref="WorkItem" />
        /// </param>
        /// <param name="param">
        ///     The Parameter.
        /// </param>
        /// <param name="bPreviewMode">
        ///     Set it to true if the tool is launched in preview mode.
        /// </param>
        public InterpolationEngine(WorkItem workItem, InterpolationToolParameters param, bool bPreviewMode)
        {
            // The whole assignment runs inside the constructor. The results can be read back only
            // through param.nProcessedFeatures.
            var baseAssigns = new BaseTool();
            baseAssigns.DoProcess(param, workItem, bPreviewMode);
        }

        /// <summary>
        ///     The main.
        /// </summary>
        /// <param name="args">
        ///     The args.
        /// </param>
        [STAThread]
        private static void Main(string[] args)
        {
        }
    }
}
