/*
 * Describes an effect placed on the editing canvas, combining the inherited timing with an
 * identifier, effect type, canvas position and size, title, visibility and UI state. Setters raise
 * PropertyChanged only on a real change, so bound canvas controls get no redundant events.
 * Geometry and the read-only flags are virtual so derived effect models can override them.
 * NotifyEffectShot publishes the effect through EffectShotNotify, and IsEnableShotNotify can mute
 * that publication.
 */
using WelneVel.App.Modules.Edit.Model.Effect;
using LiteDB;
using System;

namespace WelneVel.App.Modules.Edit.Model {
    public class CutEffectModel : BaseTimeModel {
        private string id = string.Empty;
        /// <summary>
        /// Created lazily: the first read of a blank ID stores a new GUID in 32-digit form without
        /// hyphens. Setting a blank or whitespace value is ignored and keeps the current ID. Other
        /// values have their hyphens removed, so a hyphenated GUID matches its N-format form.
        /// </summary>
        public string ID {
            get {
                if(string.IsNullOrWhiteSpace(this.id)) {
                    this.id = Guid.NewGuid().ToString("N");
                }
                return this.id;
            }
            set {
                if(!string.IsNullOrWhiteSpace(value)) {
                    this.id = value.Replace("-", "");
                }
            }
        }

        /// <summary>
        /// New effects start as Chartlet until a type is assigned.
        /// </summary>
        private EffectType effectType = EffectType.Chartlet;
        public EffectType EffectType {
            get {
                return this.effectType;
            }
            set {
                if(value != this.effectType) {
                    this.effectType = value;
                    this.OnPropertyChanged(nameof(this.EffectType));
                }
            }
        }

        private double leftInCanvas;
        /// <summary>
        /// Canvas position and size are virtual so a derived effect can change how they are stored
        /// or announced.
        /// </summary>
        public virtual double LeftInCanvas {
            get {
                return this.leftInCanvas;
            }
            set {
                if(value != this.leftInCanvas) {
                    this.leftInCanvas = value;
                    this.OnPropertyChanged(nameof(this.LeftInCanvas));
                }
            }
        }

        private double topInCanvas;
        public virtual double TopInCanvas {
            get {
                return this.topInCanvas;
            }
            set {
                if(value != this.topInCanvas) {
                    this.topInCanvas = value;
                    this.OnPropertyChanged(nameof(this.TopInCanvas));
                }
            }
        }

        private double width;
        public virtual double Width {
            get {
                return this.width;
            }
            set {
                if(value != this.width) {
                    this.width = value;
                    this.OnPropertyChanged(nameof(this.Width));
                }
            }
        }

        private double height;
        public virtual double Height {
            get {
                return this.height;
            }
            set {
                if(value != this.height) {
                    this.height = value;
                    this.OnPropertyChanged(nameof(this.Height));
                }
            }
        }

        [BsonIgnore]
        public virtual bool IsUniform { get; } = false;

        private object tag = null;
        public object Tag {
            get {
                return this.tag;
            }
            set {
                // object.Equals copes with null on either side and otherwise uses the tag's own
                // equality.
                if(!object.Equals(this.tag, value)) {
                    this.tag = value;
                    this.OnPropertyChanged(nameof(this.Tag));
                }
            }
        }

        public event Action<CutEffectModel> EffectShotNotify;

        /// <summary>
        /// 是否启用快照批注通知
        /// </summary>
        [BsonIgnore]
        public bool IsEnableShotNotify { get; set; } = true;
        /// <summary>
        /// 通知批注快照
        /// </summary>
        public void NotifyEffectShot() {
            // While muted the call does nothing, and the notification is not kept for later.
            if(this.IsEnableShotNotify) {
                this.EffectShotNotify?.Invoke(this);
            }
        }

        private string title = string.Empty;
        public string Title {
            get {
                return this.title;
            }
            set {
                // String operators compare text by value, so assigning equal text raises nothing.
                if(value != this.title) {
                    this.title = value;
                    this.OnPropertyChanged(nameof(this.Title));
                }
            }
        }

        private bool isVisiable = true;
        public bool IsVisiable {
            get {
                return this.isVisiable;
            }
            set {
                if(value != this.isVisiable) {
                    this.isVisiable = value;
                    this.OnPropertyChanged(nameof(this.IsVisiable));
                }
            }
        }

        /// <summary>
        /// 画板上的控件实例
        /// </summary>
        [BsonIgnore]
        public object Control { get; set; }
        /// <summary>
        /// 右上角的删除按钮
        /// </summary>
        private bool isShowTopRightDeleteButton;
        /// <summary>
        /// UI-only state, excluded from the stored document like the control instance above.
        /// </summary>
        [BsonIgnore]
        public bool IsShowTopRightDeleteButton {
            get {
                return this.isShowTopRightDeleteButton;
            }
            set {
                if(value != this.isShowTopRightDeleteButton) {
                    this.isShowTopRightDeleteButton = value;
                    this.OnPropertyChanged(nameof(this.IsShowTopRightDeleteButton));
                }
            }
        }

        /// <summary>
        /// 右下角的删除按钮(画板上编辑的组件是否显示该按钮)
        /// </summary>
        private bool isShowBottomRightDeleteButton;
        [BsonIgnore]
        public bool IsShowBottomRightDeleteButton {
            get {
                return this.isShowBottomRightDeleteButton;
            }
            set {
                if(value != this.isShowBottomRightDeleteButton) {
                    this.isShowBottomRightDeleteButton = value;
                    this.OnPropertyChanged(nameof(this.IsShowBottomRightDeleteButton));
                }
            }
        }

        /// <summary>
        /// 批注图片路径
        /// </summary>
        public string EffectImageFilePath { get; set; }

        /// <summary>
        /// Content starts read-only; the flag is virtual and is not persisted.
        /// </summary>
        private bool isContentReadonly = true;
        [BsonIgnore]
        public virtual bool IsContentReadonly {
            get {
                return this.isContentReadonly;
            }
            set {
                if(value != this.isContentReadonly) {
                    this.isContentReadonly = value;
                    this.OnPropertyChanged(nameof(this.IsContentReadonly));
                }
            }
        }
    }
}
