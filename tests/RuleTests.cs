/*
 * Checks the rules the jobs share (missing values only, the missing-value marker, the selection,
 * record and attribute statuses, preview) through the direct-value, nearest-feature and
 * network-neighbour jobs. Then it checks details of single methods: the network neighbour options,
 * the hops in network interpolation, raster bounds and nodata, and the nearest-feature radius and
 * text copying. Three gives every node a Src of 5, so a node that is written ends at 5 and one
 * that is not keeps its Level. Each test builds a fresh model, runs the engine through Models.Run
 * and reads the tables back.
 */
using System.IO;
using System.Linq;
using LANNOLOR.Amelia.DataModule;
using Xunit;
using Method = LANNOLOR.Amelia.Tools.InterpolationEngine.InterpolationToolParameters.AssignMethod;

namespace LANNOLOR.Amelia.Tools.InterpolationEngine.Tests
{
    /// <summary>The rules the jobs rest on, through each of the three loops that apply them. Empty-only is in JobTests.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Fixes the order in which node levels are compared.
        /// </summary>
        private static readonly string[] Nodes = { "N1", "N2", "N3" };

        /// <summary>N1 (10), N2 (empty) and N3 (-999) linked in a line, each with a source value Src of 5.</summary>
        private static CsvDataModule Three()
        {
            return Models.Model(
                "msm_Node", "MUID,Element_S:Int32,Level:Double,Src:Double,Geometry\nN1,0,10,5,0 0\nN2,0,,5,1 0\nN3,0,-999,5,2 0",
                "msm_Link", "MUID,FromNodeID:String,ToNodeID:String\nL1,N1,N2\nL2,N2,N3");
        }

        /// <summary>
        /// A fixed value of 5, equal to every Src, lets one expectation serve the direct-value job
        /// and the copying jobs alike.
        /// </summary>
        private static InterpolationToolParameters FromSrc(Method method)
        {
            var param = Models.NodeLevels(method);
            param.SourceAttribute = "Src";
            param.dFixedValue = 5;
            return param;
        }

        /// <summary>
        /// In the first case, for example, missing-only with the marker leaves N1's 10 and writes
        /// N2 (empty) and N3 (holding -999), so two nodes are written.
        /// </summary>
        [Theory]
        [InlineData(Method.DirectValue, true, true, null, "N2,N3")]
        [InlineData(Method.DirectValue, false, false, null, "N1,N2,N3")]
        [InlineData(Method.DirectValue, false, false, "N1;N3", "N1,N3")]
        [InlineData(Method.NearestFeature, true, true, null, "N2,N3")]
        [InlineData(Method.NearestFeature, false, false, null, "N1,N2,N3")]
        [InlineData(Method.NearestFeature, false, false, "N1;N3", "N1,N3")]
        [InlineData(Method.NetworkNeighobour, true, true, null, "N2,N3")]
        [InlineData(Method.NetworkNeighobour, false, false, null, "N1,N2,N3")]
        [InlineData(Method.NetworkNeighobour, false, false, "N1;N3", "N1,N3")]
        public void OnlyMissingValuesAndOnlyTheSelectionAreWritten(Method method, bool onlyMissing, bool marker, string selected, string written)
        {
            var model = Three();
            var param = FromSrc(method);
            param.bOverallMissingValues = onlyMissing;
            param.bOverallConsideredMissing = marker;
            param.sMissingVaue = "-999";
            // Selection-only is turned on just when a selection is given.
            param.bOverallAssignSelected = selected != null;

            // Without a selection, Split turns "" into one empty MUID, so the target layer's
            // selection holds a single "" entry.
            int count = Models.Run(model, param, (selected ?? "").Split(';'));

            Assert.Equal(written.Split(',').Length, count);
            // A written node must read 5, and any other node must read what a fresh Three model
            // holds, such as 10 for an unwritten N1; Contains tests the node name against the
            // written list as text.
            Assert.Equal(Nodes.Select(n => written.Contains(n) ? 5 : Three().Level(n)), Nodes.Select(model.Level));
        }

        [Theory]
        [InlineData(Method.DirectValue, 3, "Checked")]
        [InlineData(Method.NearestFeature, 3, "Checked")]
        [InlineData(Method.NetworkNeighobour, 3, "Checked")]
        [InlineData(Method.DirectValue, -1, null)]
        public void StatusesAreWrittenOncePerItem(Method method, int recordStatus, string attributeStatus)
        {
            var model = Three();
            var param = FromSrc(method);
            param.bOverallMissingValues = false;
            param.bOverallChangeStatus = true;
            // A record status of -1 is expected to leave Element_S at its 0, and a null attribute
            // status to add no m_Status rows.
            param.iRecordStatus = recordStatus;
            param.bOverallChangeAttributeStatus = true;
            param.sAttributeStatus = attributeStatus;

            // Running the same job twice must not add status rows again: three rows are expected
            // afterwards, not six.
            Models.Run(model, param);
            Models.Run(model, param);

            Assert.All(Nodes, n => Assert.Equal(recordStatus == -1 ? 0 : recordStatus, model.GetCSTable("msm_Node").GetInt(n, "Element_S")));
            // Missing-only is off, so all three nodes are written and each gets one status row
            // naming msm_Node and Level.
            Assert.Equal(attributeStatus == null ? 0 : 3, model.DataSource.GetMUIDs("m_Status").Count);
            Assert.All(model.DataSource.GetMUIDs("m_Status"), s => Assert.Equal(
                new[] { "msm_Node", "Level", attributeStatus }, new[] { "TableName", "FieldName", "StatusText" }.Select(f => model["m_Status"].GetString(s, f))));
            // The ItemMUIDs, sorted, must be exactly N1, N2 and N3, one row for each node.
            Assert.Equal(Nodes.Take(attributeStatus == null ? 0 : 3), model.DataSource.GetMUIDs("m_Status").Select(s => model["m_Status"].GetString(s, "ItemMUID")).OrderBy(n => n));
        }

        [Fact]
        public void PreviewCountsButWritesNothing()
        {
            var model = Three();
            var param = FromSrc(Method.DirectValue);
            param.bOverallChangeStatus = true;
            param.iRecordStatus = 3;
            param.bOverallChangeAttributeStatus = true;
            param.sAttributeStatus = "Checked";

            // Only N2 counts as missing here (without the marker option N3's -999 is a value), so
            // the count is 1; the text of both tables must still equal a fresh model's.
            Assert.Equal(1, Models.Run(model, param, true));
            Assert.Equal(Three().ToCsv("msm_Node") + Three().ToCsv("m_Status"), model.ToCsv("msm_Node") + model.ToCsv("m_Status"));
        }

        /// <summary>Links take their from node's value; L2's from node N2 has none.</summary>
        [Fact]
        public void NetworkNeighbourMeasuresFromTheTargetTable()
        {
            // Targets are links and sources node levels: L1's from node N1 gives 10, and L2 stays
            // empty because N2 has no level, which gives a count of 1.
            var model = Models.Line();
            var param = Models.NodeLevels(Method.NetworkNeighobour);
            param.assigmentOption = (int)InterpolationToolParameters.AssignOption.UpstreamElement;
            param.TargetLayer = SharedComponents.Constants.Layers.Link;
            param.TargetAttribute = "Slope";

            Assert.Equal(1, Models.Run(model, param));
            Assert.Equal(new double?[] { 10, null }, new[] { "L1", "L2" }.Select(l => model.GetCSTable("msm_Link").GetDouble(l, "Slope")));
        }

        /// <summary>T (empty) at 0 0 with upstream U1-U3 and downstream D1-D3 at distances 1, 2, 3 (D1 at 0.5), D2 holding 0; X is off the network.</summary>
        [Theory]
        [InlineData(InterpolationToolParameters.AssignOption.ClosestNode, 6)]
        [InlineData(InterpolationToolParameters.AssignOption.UpstreamElement, 5)]
        [InlineData(InterpolationToolParameters.AssignOption.DownstreamElement, 6)]
        [InlineData(InterpolationToolParameters.AssignOption.UpstreamMaxValue, 9)]
        [InlineData(InterpolationToolParameters.AssignOption.UpstreamMinValue, 2)]
        [InlineData(InterpolationToolParameters.AssignOption.DownlstreamMaxValue, 8)]
        [InlineData(InterpolationToolParameters.AssignOption.DownstreamMinValue, 0)]
        [InlineData(InterpolationToolParameters.AssignOption.MaxValueNeighbours, 9)]
        [InlineData(InterpolationToolParameters.AssignOption.MinValueNeighbours, 0)]
        public void NetworkNeighbourOptionsPickTheirElement(InterpolationToolParameters.AssignOption option, double expected)
        {
            // Upstream of T lie U1 (5), U2 (9) and U3 (2); downstream lie D1 (6, the nearest node
            // at 0.5), D2 (0) and D3 (8). So the closest node and the downstream element give 6,
            // the upstream element gives U1's 5, and the minimum options give D2's 0, so 0 counts
            // as a value. X is in no link and stays empty.
            var model = Models.Model(
                "msm_Node", "MUID,Level:Double,Geometry\nT,,0 0\nU1,5,-1 0\nU2,9,0 2\nU3,2,0 3\nD1,6,0.5 0\nD2,0,2 0\nD3,8,0 -3\nX,,9 9",
                "msm_Link", "MUID,FromNodeID:String,ToNodeID:String\nA,U1,T\nB,U2,T\nC,U3,T\nD,T,D1\nE,T,D2\nF,T,D3");
            var param = Models.NodeLevels(Method.NetworkNeighobour);
            param.assigmentOption = (int)option;

            Assert.Equal(1, Models.Run(model, param));
            Assert.Equal(expected, model.Level("T"));
            Assert.Null(model.Level("X"));
        }

        [Fact]
        public void NetworkMethodsReportAModelWithoutLinks()
        {
            // With no msm_Link table the network has no nodes, so the count is expected to be -1
            // and N1 to stay empty.
            var model = Models.Model("msm_Node", "MUID,Level:Double,Geometry\nN1,,0 0\nN2,4,1 0");
            Assert.Equal(-1, Models.Run(model, Models.NodeLevels(Method.NetworkNeighobour)));
            Assert.Null(model.Level("N1"));
        }

        /// <summary>
        ///     A (10) B C D E (20) F in a line, one apart. With one hop, C bridges a gap on each side,
        ///     F has an upstream side only, and B and D would need two hops.
        /// </summary>
        [Fact]
        public void NetworkInterpolationWeighsBothSidesWithinTheHops()
        {
            // C reaches A (10) over empty B and E (20) over empty D, both 2 away, so it gets (10/2
            // + 20/2) / (1/2 + 1/2) = 15. F has only E, 1 upstream, and takes 20. B and D would
            // have to pass two empty nodes on one side, so the count is 2.
            var model = Models.Model(
                "msm_Node", "MUID,Level:Double,Geometry\nA,10,0 0\nB,,1 0\nC,,2 0\nD,,3 0\nE,20,4 0\nF,,5 0",
                "msm_Link", "MUID,FromNodeID:String,ToNodeID:String\nL1,A,B\nL2,B,C\nL3,C,D\nL4,D,E\nL5,E,F");
            var param = Models.NodeLevels(Method.NetworkInterpolation);
            param.nNeighbours = 1;

            Assert.Equal(2, Models.Run(model, param));
            Assert.Equal(new double?[] { null, 15, null, 20 }, new[] { "B", "C", "D", "F" }.Select(model.Level));
        }

        /// <summary>
        ///     T (empty) has A (10) and D (20) one away, and beyond them empty B and E, which reach C (30)
        ///     and F (40) farther on. P (empty) has S (20) one away downstream, and upstream empty Q, which
        ///     has R1 (10) one away and R2 (30) five away. L7 has no neighbours and gets nothing.
        /// </summary>
        [Fact]
        public void NetworkInterpolationKeepsTheNearestValueOfEachSide()
        {
            // For T, A (10) and D (20) lie 1 away, nearer than C and F behind the empty nodes,
            // giving 15. For P, S (20) lies 1 downstream and R1 (10) lies 2 upstream through Q,
            // nearer than R2, so (10/2 + 20/1) / (1/2 + 1) = 50/3.
            var model = Models.Model(
                "msm_Node", "MUID,Level:Double,Geometry\nT,,0 0\nA,10,-1 0\nB,,0 -2\nC,30,0 -4\nD,20,1 0\nE,,0 2\nF,40,0 4\nP,,10 0\nQ,,9 0\nR1,10,8 0\nR2,30,4 0\nS,20,11 0",
                "msm_Link", "MUID,FromNodeID:String,ToNodeID:String,Slope:Double,Geometry\nL1,A,T,,0 0\nL2,B,T,,0 0\nL3,C,B,,0 0\nL4,T,D,,0 0\nL5,T,E,,0 0\nL6,E,F,,0 0\nL7,X,Y,,9 9\nL8,R1,Q,,0 0\nL9,R2,Q,,0 0\nL10,Q,P,,0 0\nL11,P,S,,0 0");
            var param = Models.NodeLevels(Method.NetworkInterpolation);
            param.nNeighbours = 2;
            Models.Run(model, param);
            // The second run targets link slopes from link slopes, all empty, so nothing can be
            // written and the count must be 0.
            param.TargetLayer = param.SourceLayer = SharedComponents.Constants.Layers.Link;
            param.TargetAttribute = param.SourceAttribute = "Slope";

            Assert.Equal(0, Models.Run(model, param));
            Assert.Equal(15, model.Level("T"));
            Assert.Equal(50.0 / 3, model.Level("P").Value, 9);
        }

        [Fact]
        public void RasterGridSkipsTargetsOutsideTheGridAndOnNodata()
        {
            string grid = Path.GetTempFileName();
            // Two cells of 10 span x 0 to 20 and y 0 to 10: In (15, 5) falls in the cell holding
            // 3, Nodata (5, 5) in the -1 nodata cell, and West and North lie outside, so only one
            // target is written.
            File.WriteAllText(grid, "NCOLS 2\nNROWS 1\nXLLCORNER 0\nYLLCORNER 0\nCELLSIZE 10\nNODATA_value -1\n-1 3\n");
            var model = Models.Model("msm_Node", "MUID,Level:Double,Geometry\nIn,,15 5\nNodata,,5 5\nWest,,-1 5\nNorth,,15 11");
            var param = Models.NodeLevels(Method.RasterGrid);
            param.sRasterFile = grid;

            Assert.Equal(1, Models.Run(model, param));
            Assert.Equal(new double?[] { 3, null, null, null }, new[] { "In", "Nodata", "West", "North" }.Select(model.Level));
        }

        /// <summary>Sources: a segment 1 from T, a nearer marker and a nearer empty value; U is beyond the radius.</summary>
        [Fact]
        public void NearestFeatureTakesTheNearestUsableSourceWithinTheRadius()
        {
            // T sits at (5, 0): C's empty value at 0.2 and B's -999 marker at 0.5 are passed over
            // for A's segment 1 away, inside the radius of 2. U at x 50 is about 40 from A, beyond
            // the radius.
            var model = Models.Model(
                "msm_Node", "MUID,Level:Double,Geometry\nT,,5 0\nU,,50 0",
                "msm_Link", "MUID,Slope:Double,Geometry\nA,3,0 1;10 1\nB,-999,5 0.5\nC,,5 -0.2");
            var param = Models.NodeLevels(Method.NearestFeature);
            param.SourceLayer = SharedComponents.Constants.Layers.Link;
            param.SourceAttribute = "Slope";
            param.dSearhRadius = 2;
            param.bOverallConsideredMissing = true;
            param.sMissingVaue = "-999";

            Assert.Equal(1, Models.Run(model, param));
            Assert.Equal(new double?[] { 3, null }, new[] { "T", "U" }.Select(model.Level));
        }

        [Fact]
        public void NearestFeatureCopiesText()
        {
            // Both nodes have an empty Label, so both are written (count 2); N2's only source with
            // a Name is N1, 3 away, and the text keeps its space.
            var model = Models.Model("msm_Node", "MUID,Name:String,Label:String,Geometry\nN1,Alpha beta,,0 0\nN2,,,3 0");
            var param = Models.NodeLevels(Method.NearestFeature);
            param.SourceAttribute = "Name";
            param.TargetAttribute = "Label";

            Assert.Equal(2, Models.Run(model, param));
            Assert.Equal("Alpha beta", model.GetCSTable("msm_Node").GetString("N2", "Label"));
        }
    }
}
