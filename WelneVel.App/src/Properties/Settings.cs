/*
 * Three user-scoped true/false flags kept by ApplicationSettingsBase, each defaulting to true and
 * stored by property name through the base indexer; a change persists only when the base class's
 * Save is called.
 */
using System.Configuration;

namespace WelneVel.App.Properties
{
    /// <summary>
    /// 用户设置（保存在用户配置文件中）。
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance so reads and writes from several threads are
        /// serialized.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// 升级后首次启动时为 true，用于迁移上一版本的设置。
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UpgradeRequired
        {
            // The cast needs a stored bool; the default text "True" is converted by the settings
            // system before it is read here.
            get => (bool)this[nameof(UpgradeRequired)];
            set => this[nameof(UpgradeRequired)] = value;
        }

        /// <summary>
        /// 是否显示 4.1 版首次使用引导。
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowGuid_41
        {
            get => (bool)this[nameof(ShowGuid_41)];
            set => this[nameof(ShowGuid_41)] = value;
        }

        /// <summary>
        /// 是否显示试卷 PDF 引导。
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowPDFGuid
        {
            get => (bool)this[nameof(ShowPDFGuid)];
            set => this[nameof(ShowPDFGuid)] = value;
        }
    }
}
