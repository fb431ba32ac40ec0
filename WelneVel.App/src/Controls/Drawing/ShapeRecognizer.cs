/*
 * Recognizes which shape a set of strokes draws, using one shared InkAnalyzer. Recognition adds
 * the strokes to the analyzer, marks them as drawings and analyzes them. It reads the first
 * drawing node into a ShapeAtom with its name, hot points and centroid, then removes the strokes
 * again. Init runs one throwaway recognition, and Dispose releases the analyzer.
 */
namespace WelneVel.App.Controls.Drawing
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media;
    using WelneVel.CommonUtils.Logger;

    /// <summary>
    /// 近似形状
    /// </summary>
    public class ShapeAtom
    {
        /// <summary>
        /// 图形名称
        /// </summary>
        public string ShapeName { get; set; }

        /// <summary>
        /// InkBaseLine 选择点
        /// </summary>
        public PointCollection HotPoints { get; set; }

        /// <summary>
        /// 中心点
        /// </summary>
        public Point CenterPoint { get; set; }
    }

    /// <summary>
    /// 形状识别器
    /// </summary>
    public class ShapeRecognizer
    {
        /// <summary>
        /// Created once per instance with automatic reconciliation; null after Dispose.
        /// </summary>
        private InkAnalyzer _inkAnalyzer;

        /// <summary>
        /// Language id passed with every stroke set added to the analyzer.
        /// </summary>
        public readonly int ChsLanguageId = 2052;

        static ShapeRecognizer instance;

        /// <summary>
        /// Private, so the only instance comes from Instance.
        /// </summary>
        private ShapeRecognizer()
        {
            this._inkAnalyzer = new InkAnalyzer();
            this._inkAnalyzer.AnalysisModes = AnalysisModes.AutomaticReconciliationEnabled;
        }

        /// <summary>
        /// 初始化识别器
        /// </summary>
        public void Init()
        {
            // A closed 2x2 square of five points with pressure 0.5; the recognized result is
            // discarded.
            StylusPointCollection stylusPointCollection = new StylusPointCollection();
            stylusPointCollection.Add(new StylusPoint(0, 0, 0.5f));
            stylusPointCollection.Add(new StylusPoint(2, 0, 0.5f));
            stylusPointCollection.Add(new StylusPoint(2, 2, 0.5f));
            stylusPointCollection.Add(new StylusPoint(0, 2, 0.5f));
            stylusPointCollection.Add(new StylusPoint(0, 0, 0.5f));
            var tempStrokeCollection = new StrokeCollection();
            tempStrokeCollection.Add(new Stroke(stylusPointCollection));
            this.Recognition(tempStrokeCollection);
        }

        /// <summary>
        /// 单例公开方法
        /// 需要外部调用手动释放 ShapeRecognizer.Instance.Dispose()
        /// </summary>
        public static ShapeRecognizer Instance
        {
            // Created on first access; after Dispose the same instance is still returned without
            // an analyzer, and Recognition then logs an error and returns null.
            get
            {
                if (instance != null) return instance;
                else return instance = new ShapeRecognizer();
            }
        }

        /// <summary>
        /// 参数n为需要识别的笔画集合对象，识别的结果是返回一个近似图形类
        /// </summary>
        /// <param name="strokeCollection"></param>
        public ShapeAtom Recognition(StrokeCollection strokeCollection)
        {
            // Returns null for null input, for a failed analysis, when no drawing node is found,
            // and when any step throws.
            if (strokeCollection == null) return null;

            ShapeAtom shapeAtom = null;
            try
            {
                this._inkAnalyzer.AddStrokes(strokeCollection, this.ChsLanguageId);
                try
                {
                    //设置当前笔划为图形
                    this._inkAnalyzer.SetStrokesType(strokeCollection, StrokeType.Drawing);

                    if (this._inkAnalyzer.Analyze().Successful)
                    {
                        shapeAtom = this._internalAnalyzer(this._inkAnalyzer);
                    }
                }
                finally
                {
                    // Removing the strokes in finally leaves the analyzer empty for the next call
                    // even when analysis throws, so earlier strokes don't mix into later results.
                    this._inkAnalyzer.RemoveStrokes(strokeCollection);
                }
            }
            catch (Exception ex)
            {
                Log.Error("####Recognition Exception:" + ex.Message);
            }
            return shapeAtom;
        }

        /// <summary>
        /// 析取识别图形
        /// </summary>
        /// <param name="ink"></param>
        /// <returns></returns>
        private ShapeAtom _internalAnalyzer(InkAnalyzer ink)
        {
            try
            {
                //对象初始化
                ShapeAtom shapeAtom = new ShapeAtom();

                // Only the first InkDrawingNode is read; any further shapes in the same strokes
                // are ignored.
                ContextNodeCollection nodeCollection = ink.FindNodesOfType(ContextNodeType.InkDrawing);
                foreach (ContextNode node in nodeCollection)
                {
                    InkDrawingNode inkDrawingNode = node as InkDrawingNode;
                    if (inkDrawingNode == null) continue;

                    shapeAtom.ShapeName = inkDrawingNode.GetShapeName();
                    shapeAtom.HotPoints = inkDrawingNode.HotPoints;
                    shapeAtom.CenterPoint = inkDrawingNode.Centroid;
                    return shapeAtom;
                }
            }
            catch (Exception ex)
            {
                Log.Error("_internalAnalyzer:" + ex.Message);
            }
            return null;
        }

        public void Dispose()
        {
            // A second call finds the analyzer null and does nothing.
            if (_inkAnalyzer != null)
            {
                this._inkAnalyzer.Dispose();
                this._inkAnalyzer = null;
            }
        }
    }
}
