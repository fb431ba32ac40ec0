/*
 * Exposes a fixed palette of twelve colours, a list of texture pen numbers 1 to 12, and a command
 * that stores the selected pen type on the shared course's pen model. The control is its own
 * DataContext, so its bindings read these properties directly.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Media;
using WelneVel.CommonUtils;
using WelneVel.DrawingBoard.Core.PageManager;

namespace WelneVel.App.Tools.Controls
{
    /// <summary>
    /// DrawingPenControl.xaml 的交互逻辑
    /// </summary>
    public sealed partial class DrawingPenControl : UserControl
    {
        public ObservableCollection<Color> Colors { get; private set; }
        public ObservableCollection<int> TexturePenList { get; private set; }
        public DrawingPenControl()
        {
            InitializeComponent();

            this.Colors = CreateColors();
            // Plain integers 1 to 12; in this code they serve only as data for the view.
            TexturePenList = new ObservableCollection<int>()
            {
                1,
                2,
                3,
                4,
                5,
                6,
                7,
                8,
                9,
                10,
                11,
                12
            };

            this.DataContext = this;
        }

        public ICommand PenCommand
        {
            get
            {
                // Builds a new command on every read. The parameter's string form must parse as an
                // integer, so a null parameter or non-numeric text throws instead of changing
                // PenType.
                return new DelegateCommand<object>((Hwnd) =>
                {
                    Course.Instance.PModel.PenType = int.Parse(Hwnd.ToString());
                });
            }
        }
        /// <summary>
        /// 初始化颜色集合
        /// </summary>
        /// <returns></returns>
        private ObservableCollection<Color> CreateColors()
        {
            var colors = new ObservableCollection<Color>(new[]
            {       
                "#000000",
                "#c97036",
                "#FFFFFF",
                "#8659f7",
                "#007aff",
                "#21c0ff",
                "#4fc25d",
                "#96da3e",
                "#ffcb06",
                "#f5699a",
                "#ff8200",
                "#ff1100",
            }.Select((color) =>
            {
                // Each #RRGGBB string converts to an opaque Color. The explicit cast is needed
                // because ConvertFromString returns object.
                return (Color)ColorConverter.ConvertFromString(color);
            }));

            return colors;
        }
    }
}
