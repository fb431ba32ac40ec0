/*
 * Holds one animation entry for a designer item: its display name, its position in an ordering,
 * the name and instance of the item it targets, its animation type and the Storyboard that plays
 * it. The name, index and item name setters call Notify after a real change. Focus, storyboard,
 * target item and type are stored without calling Notify.
 */
using WelneVel.CommonUtils;
using System.Windows.Media.Animation;

namespace WelneVel.DrawingBoard.Core.Model
{
    public class AnimationModel : ObservableObject
    {
        public AnimationModel()
        {
            
        }

        private string _animationName;

        public string AnimationName
        {
            get { return _animationName; }
            set
            {
                // string.Equals treats two nulls as equal, so assigning null over null, or the
                // same text again, returns before Notify.
                if (string.Equals(_animationName, value)) return;
                _animationName = value;
                Notify("AnimationName");
            }
        }

        private int _animationindex;
        public int AnimationIndex
        {
            get { return _animationindex; }
            set
            {
                if (_animationindex == value) return;
                _animationindex = value;
                Notify("AnimationIndex");
            }
        }

        private bool isFocused;

        public bool IsFocused
        {
            get { return isFocused; }
            // Unlike the name and index setters, this one only stores the value and does not call
            // Notify.
            set
            {
                if (isFocused == value) return;
                isFocused = value;
            }
        }

        /// <summary>
        /// 对应的DesignItem的名字
        /// </summary>
        private string _itemName;

        public string ItemName
        {
            get { return _itemName; }
            set
            {
                if (string.Equals(_itemName, value)) return;
                _itemName = value;
                Notify("ItemName");
            }
        }

        /// <summary>
        /// 动画 
        /// </summary>
        private Storyboard _itemStoryboard;

        public Storyboard ItemStoryboard
        {
            // An empty Storyboard is created on first read, so this getter never returns null.
            // Assigning null makes the next read build a new, empty one.
            get
            {
                if (_itemStoryboard == null)
                {
                    _itemStoryboard = new Storyboard();
                }
                return _itemStoryboard;
            }
            set
            {
                // Static Equals handles null on either side; no Notify follows a change.
                if (Equals(_itemStoryboard, value)) return;
                _itemStoryboard = value;
            }
        }

        private DesignerItem _designerItem;
        public DesignerItem AnimationItem
        {
            get { return _designerItem; }
            set
            {
                if (Equals(_designerItem, value)) return;
                _designerItem = value;
            }
        }

        private AnimationType _animationType;
        public AnimationType AnimationType
        {
            get { return _animationType; }
            set
            {
                if (_animationType == value) return;
                _animationType = value;
            }
        }
    }

}
