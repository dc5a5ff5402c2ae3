using LANNOLOR.Amelia.SharedComponents.Constants;
using Xunit;

namespace LANNOLOR.Amelia.Tools.InterpolationEngine.Tests
{
    /// <summary>The IDW job keeps the maxPoints nearest usable sources and averages exact hits.</summary>
    public class IdwTests
    {
        [Theory]
        [InlineData(2, "A,1,20 0\nB,2,1 0\nC,3,5 0", false, 13.0 / 6)] // the nearest two, not the first two
        [InlineData(2, "A,0,1 0\nB,10,0 1", false, 5)] // 0 is a value when no marker is asked for
        [InlineData(1, "A,4,5 0\nB,-999,1 0", true, 4)] // a nearer source holding the marker replaces nothing
        [InlineData(1, "A,7,0 0", false, 7)] // an exact hit in the only slot
        public void IdwTakesTheNearestUsableSources(int maxPoints, string sources, bool marker, double expected)
        {
            var model = Models.Model(
                "msm_Node", "MUID,Level:Double,Geometry\nT,,0 0",
                "msm_Link", "MUID,Slope:Double,Geometry\n" + sources);
            var param = new InterpolationToolParameters
            {
                assigmentMethod = (int)InterpolationToolParameters.AssignMethod.IDWInterpolation,
                TargetLayer = Layers.Node,
                TargetAttribute = "Level",
                SourceLayer = Layers.Link,
                SourceAttribute = "Slope",
                iMaxFeatureSkip = maxPoints,
                bOverallConsideredMissing = marker,
                sMissingVaue = marker ? "-999" : null,
            };

            Assert.Equal(1, Models.Run(model, param));
            Assert.Equal(expected, model.Level("T").Value, 9);
        }
    }
}
