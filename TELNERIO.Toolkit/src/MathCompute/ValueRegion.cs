/*
 * Models closed numeric ranges and intersects pairs of them. It also splits overlapping ID-tagged
 * ranges into elementary pieces, each listing which inputs cover it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELNERIO.Toolkit.MathCompute
{
    /// <summary>
    /// 数值区间[StartValue, EndValue]
    /// </summary>
    public class ValueRegion
    {
        /// <summary>
        /// 空区间：两区间不相交时的交集
        /// </summary>
        public static readonly ValueRegion EmptyRegion = new ValueRegion();

        public double StartValue { get; set; }
        public double EndValue { get; set; }

        /// <summary>
        /// 两区间的交集，长度不大于0时为EmptyRegion
        /// </summary>
        public static ValueRegion Intersect(ValueRegion first, ValueRegion second)
        {
            double start = Math.Max(first.StartValue, second.StartValue);
            double end = Math.Min(first.EndValue, second.EndValue);
            // Ranges that only touch, such as [1,3] and [3,5], give EmptyRegion, because end must
            // be strictly greater than start. EmptyRegion is one shared instance whose values are
            // both 0.
            return end > start ? new ValueRegion { StartValue = start, EndValue = end } : EmptyRegion;
        }
    }

    /// <summary>
    /// 带标识的输入区间
    /// </summary>
    public class InputDataRegionInfo : ValueRegion
    {
        public string ID { get; set; }
    }

    /// <summary>
    /// 拆分后的独立区间及覆盖它的输入区间标识
    /// </summary>
    public class IndividualRegionInfo : ValueRegion
    {
        public List<string> InputDataRegionIds { get; set; }
    }

    public static class MathHelper
    {
        /// <summary>
        /// 以所有输入区间的端点切分数轴，返回至少被一个输入区间覆盖的各段（按起点升序），
        /// 每段内覆盖它的输入区间集合不变
        /// </summary>
        public static List<IndividualRegionInfo> ComputeIndividualRegions(List<InputDataRegionInfo> inputRegions)
        {
            List<IndividualRegionInfo> result = new List<IndividualRegionInfo>();
            // Every distinct endpoint, sorted; each adjacent pair forms a candidate piece.
            List<double> points = inputRegions.SelectMany(r => new[] { r.StartValue, r.EndValue }).Distinct().OrderBy(p => p).ToList();
            for (int i = 0; i + 1 < points.Count; i++)
            {
                double start = points[i], end = points[i + 1];
                // An input covers a piece only when it spans the whole piece. For example, A=[0,4]
                // and B=[2,6] give points 0, 2, 4 and 6, and pieces [0,2]{A}, [2,4]{A,B} and
                // [4,6]{B}.
                List<string> ids = inputRegions.Where(r => r.StartValue <= start && r.EndValue >= end).Select(r => r.ID).ToList();
                // Gaps covered by no input are dropped, so [0,1] and [2,3] yield only those two
                // pieces. A zero-length input adds a point but never a piece of its own.
                if (ids.Count > 0)
                    result.Add(new IndividualRegionInfo { StartValue = start, EndValue = end, InputDataRegionIds = ids });
            }
            return result;
        }
    }
}
