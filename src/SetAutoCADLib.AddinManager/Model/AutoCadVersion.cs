/*
 * Holds one detected AutoCAD install: its Hardcopy value name, the lookup segment, display name
 * and registry view. Only IsSelect raises change notifications, so a bound checkbox and the
 * install command share the selection.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SetAutoCADLib.AddinManager.Model
{
    /// <summary>
    /// 版本
    /// </summary>
    public class AutoCadVersion:ObservableObject
    {
        public bool IsSelect
        {
            get => isSelect; set
            {
                SetProperty(ref isSelect, value);
            }
        }

        private bool isSelect;

        /// <summary>
        /// 注册表版本
        /// </summary>
        public string RegistryPath { get; set; }

        /// <summary>
        /// 注册表最后一个文件夹的名称
        /// </summary>
        public string RegistryVersion { get; set; }

        /// <summary>
        /// 版本名称
        /// </summary>
        public string VersionName { get; set; }

        /// <summary>
        /// 版本类型
        /// </summary>
        public BitType BitVersion { get; set; }
    }

}
