/*
 * Holds the drawing state of a two-node line item for binding. The four end coordinates are plain
 * auto-properties that raise no change notice. Each geometry and pen property raises Notify with
 * its name on every assignment, even when the value is unchanged.
 */
using System.Windows.Media;
using WelneVel.CommonUtils;

namespace WelneVel.DrawingBoard.Model.Line
{
    /// <summary>
    /// What a two-node line item draws: its two end points (item coordinates), the line geometry,
    /// up to two arrow heads and the pen. TwoNodeLine binds to it.
    /// </summary>
    public class LineDataModel : ObservableObject
    {
        /// <summary>
        /// No Notify here: a binding on an end point is not told when it changes; only reassigning
        /// the geometry properties below refreshes what is drawn.
        /// </summary>
        public double Point1_X { get; set; }
        public double Point1_Y { get; set; }
        public double Point2_X { get; set; }
        public double Point2_Y { get; set; }

        private Geometry _lineGraph;
        public Geometry LineGraph
        {
            get { return _lineGraph; }
            // No equality check, so reassigning the same Geometry instance after altering it still
            // refreshes its bindings.
            set { _lineGraph = value; Notify("LineGraph"); }
        }

        private Geometry _lineGraph_Arrow_1;
        public Geometry LineGraph_Arrow_1
        {
            get { return _lineGraph_Arrow_1; }
            set { _lineGraph_Arrow_1 = value; Notify("LineGraph_Arrow_1"); }
        }

        private Geometry _lineGraph_Arrow_2;
        public Geometry LineGraph_Arrow_2
        {
            get { return _lineGraph_Arrow_2; }
            set { _lineGraph_Arrow_2 = value; Notify("LineGraph_Arrow_2"); }
        }

        /// <summary>
        /// Defaults are a black, 2-unit stroke with flat caps.
        /// </summary>
        private Brush _lineStroke = Brushes.Black;
        public Brush LineStroke
        {
            get { return _lineStroke; }
            set { _lineStroke = value; Notify("LineStroke"); }
        }

        private double _lineStrokeThickness = 2;
        public double LineStrokeThickness
        {
            get { return _lineStrokeThickness; }
            set { _lineStrokeThickness = value; Notify("LineStrokeThickness"); }
        }

        private PenLineCap _lineStrokeDashCap = PenLineCap.Flat;
        public PenLineCap LineStrokeDashCap
        {
            get { return _lineStrokeDashCap; }
            set { _lineStrokeDashCap = value; Notify("LineStrokeDashCap"); }
        }

        /// <summary>
        /// Starts null; with no dash array WPF draws the stroke solid.
        /// </summary>
        private DoubleCollection _lineStrokeDashArray;
        public DoubleCollection LineStrokeDashArray
        {
            get { return _lineStrokeDashArray; }
            set { _lineStrokeDashArray = value; Notify("LineStrokeDashArray"); }
        }
    }
}
