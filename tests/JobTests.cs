/*
 * Runs each of the six assignment methods once through the engine, as the host starts it, and
 * checks the processed count and the levels written. Most cases use the three-node line from
 * Models.Line, where only N2 lacks a level, with NodeLevels asking for missing values only. The
 * raster case writes its own grid to a temporary file first.
 */
using System.IO;
using Xunit;

namespace LANNOLOR.Amelia.Tools.InterpolationEngine.Tests
{
    /// <summary>One test a job: each of the six methods through the engine, as the host starts it.</summary>
    public class JobTests
    {
        [Fact]
        public void RasterGridWritesTheValueOfTheCellHoldingEachTarget()
        {
            string grid = Path.GetTempFileName();
            // With xllcorner -0.5, yllcorner -3 and cellsize 2, the grid spans x -0.5 to 5.5 and y
            // -3 to 1, and the first data row is the top one, covering y -1 to 1. The nodes at y 0
            // lie in it: x 0 and 1 fall in column 0 (value 1) and x 4 in column 2 (value 3).
            File.WriteAllText(grid, "ncols 3\nnrows 2\nxllcorner -0.5\nyllcorner -3\ncellsize 2\n1 2 3\n4 5 6\n");
            var model = Models.Line();
            var param = Models.NodeLevels(InterpolationToolParameters.AssignMethod.RasterGrid);
            param.sRasterFile = grid;
            // With missing-only off, all three nodes are written, N1 and N3 included, which gives
            // the count of 3.
            param.bOverallMissingValues = false;

            Assert.Equal(3, Models.Run(model, param));
            Assert.Equal(new double?[] { 1, 1, 3 }, new[] { model.Level("N1"), model.Level("N2"), model.Level("N3") });
        }

        [Fact]
        public void NearestFeatureCopiesTheClosestSourceValue()
        {
            var model = Models.Line();
            Assert.Equal(1, Models.Run(model, Models.NodeLevels(InterpolationToolParameters.AssignMethod.NearestFeature)));
            // N1 lies 1 from N2 and N3 lies 3 away, so the nearest source value is N1's 10.
            Assert.Equal(10, model.Level("N2"));
        }

        [Fact]
        public void IdwInterpolationWeightsSourcesByInverseDistance()
        {
            var model = Models.Line();
            Assert.Equal(1, Models.Run(model, Models.NodeLevels(InterpolationToolParameters.AssignMethod.IDWInterpolation)));
            // With weights of one over distance, N1 (10, distance 1) and N3 (20, distance 3) give
            // (10 + 20/3) / (1 + 1/3) = 12.5.
            Assert.Equal(12.5, model.Level("N2").Value, 9);
        }

        [Fact]
        public void NetworkNeighbourCopiesTheUpstreamElementValue()
        {
            var model = Models.Line();
            var param = Models.NodeLevels(InterpolationToolParameters.AssignMethod.NetworkNeighobour);
            param.assigmentOption = (int)InterpolationToolParameters.AssignOption.UpstreamElement;
            Assert.Equal(1, Models.Run(model, param));
            // L1 runs from N1 to N2, so N2's upstream element is N1, with 10.
            Assert.Equal(10, model.Level("N2"));
        }

        [Fact]
        public void NetworkInterpolationWeightsUpstreamAndDownstreamByDistance()
        {
            var model = Models.Line();
            Assert.Equal(1, Models.Run(model, Models.NodeLevels(InterpolationToolParameters.AssignMethod.NetworkInterpolation)));
            // The network path to N1 is 1 long and to N3 is 3 long, so the weighting gives the
            // same 12.5 as the straight-line IDW case.
            Assert.Equal(12.5, model.Level("N2").Value, 9);
        }

        [Fact]
        public void DirectValueWritesTheFixedValue()
        {
            var model = Models.Line();
            var param = Models.NodeLevels(InterpolationToolParameters.AssignMethod.DirectValue);
            param.dFixedValue = 7;
            Assert.Equal(1, Models.Run(model, param));
            // Only N2 is empty, so only it takes the fixed 7, and N1 and N3 keep 10 and 20.
            Assert.Equal(new double?[] { 10, 7, 20 }, new[] { model.Level("N1"), model.Level("N2"), model.Level("N3") });
        }
    }
}
