/*
 * Holds what a shape item draws, for binding: its geometry, three brushes, outline thickness,
 * opacity and the text's FontModel. Each setter raises Notify with its own name on every
 * assignment, with no equality check.
 */
using System.Windows.Media;
using WelneVel.CommonUtils;

namespace WelneVel.DrawingBoard.Model.Shape
{
    /// <summary>
    /// What a shape item draws: its geometry, fill, outline, opacity and text font. CommonShape binds to it.
    /// </summary>
    public class CommonShapeDataModel : ObservableObject
    {
        private Geometry _shapeGraph;
        public Geometry ShapeGraph
        {
            get { return _shapeGraph; }
            set { _shapeGraph = value; Notify("ShapeGraph"); }
        }

        /// <summary>
        /// LineStroke and ShapeStroke are separate brushes. Both start null, as does ShapeFill, and
        /// WPF paints nothing for a null brush.
        /// </summary>
        private Brush _lineStroke;
        public Brush LineStroke
        {
            get { return _lineStroke; }
            set { _lineStroke = value; Notify("LineStroke"); }
        }

        private Brush _shapeFill;
        public Brush ShapeFill
        {
            get { return _shapeFill; }
            set { _shapeFill = value; Notify("ShapeFill"); }
        }

        private Brush _shapeStroke;
        public Brush ShapeStroke
        {
            get { return _shapeStroke; }
            set { _shapeStroke = value; Notify("ShapeStroke"); }
        }

        /// <summary>
        /// Defaults are a 1-unit outline and full opacity (1 on the 0-to-1 scale).
        /// </summary>
        private double _shapeStrokeThickness = 1;
        public double ShapeStrokeThickness
        {
            get { return _shapeStrokeThickness; }
            set { _shapeStrokeThickness = value; Notify("ShapeStrokeThickness"); }
        }

        private double _shapeOpacity = 1;
        public double ShapeOpacity
        {
            get { return _shapeOpacity; }
            set { _shapeOpacity = value; Notify("ShapeOpacity"); }
        }

        /// <summary>
        /// Replacing ShapeFont notifies here. Changes to that FontModel's own properties are raised
        /// by the FontModel, not by this model.
        /// </summary>
        private FontModel _shapeFont;
        public FontModel ShapeFont
        {
            get { return _shapeFont; }
            set { _shapeFont = value; Notify("ShapeFont"); }
        }
    }
}
