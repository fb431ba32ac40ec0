/*
 * Tests MathHelper.ComputeIndividualRegions, which turns timed effects into consecutive regions,
 * each listing the IDs of the effects shown there. Effect builds an effect from a start and a
 * duration, and the tests check region bounds, the order of IDs, gaps and the empty case.
 */
using System.Collections.Generic;
using System.Linq;
using TELNERIO.Toolkit.MathCompute;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The export (EditorModel.CombineEffect) splits the timeline into regions in which the set of
    /// shown effects does not change, and merges one overlay image per region.
    /// </summary>
    public class RegionTests
    {
        private static InputDataRegionInfo Effect(string id, double start, double duration)
        {
            // The end is start plus duration, so Effect("b", 300, 500) spans 300 to 800.
            return new InputDataRegionInfo { ID = id, StartValue = start, EndValue = start + duration };
        }

        [Fact]
        public void OverlappingEffectsSplitWhereTheSetOfShownEffectsChanges()
        {
            // The input is out of start order, yet the regions come back sorted by start.
            var regions = MathHelper.ComputeIndividualRegions(new List<InputDataRegionInfo>
            {
                Effect("b", 300, 500),
                Effect("a", 0, 500),
            });

            // The region bounds come from every start and end: 0, 300, 500 and 800. That gives "a"
            // alone from 0 to 300, both from 300 to 500, and "b" alone from 500 to 800.
            Assert.Equal(new[] { 0d, 300, 500 }, regions.Select(r => r.StartValue));
            Assert.Equal(new[] { 300d, 500, 800 }, regions.Select(r => r.EndValue));
            Assert.Equal(new[] { "a" }, regions[0].InputDataRegionIds);
            // Within a region, IDs follow the input list order, "b" then "a", not the start order.
            Assert.Equal(new[] { "b", "a" }, regions[1].InputDataRegionIds);
            Assert.Equal(new[] { "b" }, regions[2].InputDataRegionIds);
        }

        [Fact]
        public void GapsAndTouchingEffectsGiveNoSharedRegion()
        {
            var regions = MathHelper.ComputeIndividualRegions(new List<InputDataRegionInfo>
            {
                Effect("a", 0, 100),
                Effect("b", 100, 100),
                Effect("c", 1000, 200),
            });

            // Touching at 100 gives no shared region, and the gap from 200 to 1000 gives no empty
            // region. So three effects yield exactly three regions.
            Assert.Equal(3, regions.Count);
            Assert.All(regions, r => Assert.Single(r.InputDataRegionIds));
            Assert.Equal(new[] { "a", "b", "c" }, regions.Select(r => r.InputDataRegionIds[0]));
            Assert.DoesNotContain(regions, r => r.StartValue == 200);
        }

        [Fact]
        public void NoEffectsGiveNoRegions()
        {
            Assert.Empty(MathHelper.ComputeIndividualRegions(new List<InputDataRegionInfo>()));
        }
    }
}
