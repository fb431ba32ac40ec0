// Stand-in for the Windows ink analysis library (IAWinFX: InkAnalyzer and its context nodes), which
// needs the Windows ink recognisers. Plain: it keeps the strokes it is given and its analysis
// succeeds without recognising anything, so no ink drawing node (no shape) is ever found.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace System.Windows.Ink
{
    [Flags]
    public enum AnalysisModes
    {
        AutomaticReconciliationEnabled = 0x2,
    }

    public enum StrokeType
    {
        Drawing,
    }

    public static class ContextNodeType
    {
        public static readonly Guid InkDrawing = new Guid("061EC31F-9C4E-4A91-9BC3-7BB1C20E0FB5");
    }

    public class AnalysisStatus
    {
        internal AnalysisStatus(bool successful) { Successful = successful; }

        public bool Successful { get; }
    }

    public class ContextNode
    {
    }

    public class InkDrawingNode : ContextNode
    {
        public PointCollection HotPoints { get; } = new PointCollection();
        public Point Centroid { get; }

        public string GetShapeName() => string.Empty;
    }

    public class ContextNodeCollection : ReadOnlyCollection<ContextNode>
    {
        internal ContextNodeCollection(IList<ContextNode> nodes) : base(nodes) { }
    }

    public class InkAnalyzer : IDisposable
    {
        private readonly StrokeCollection _strokes = new StrokeCollection();

        public AnalysisModes AnalysisModes { get; set; }

        public void AddStrokes(StrokeCollection strokes, int languageId) => _strokes.Add(strokes);

        public void SetStrokesType(StrokeCollection strokes, StrokeType type)
        {
        }

        public void RemoveStrokes(StrokeCollection strokes) => _strokes.Remove(new StrokeCollection(strokes.Where(_strokes.Contains)));

        public AnalysisStatus Analyze() => new AnalysisStatus(true);

        public ContextNodeCollection FindNodesOfType(Guid type) => new ContextNodeCollection(new List<ContextNode>());

        public void Dispose() => _strokes.Clear();
    }
}
