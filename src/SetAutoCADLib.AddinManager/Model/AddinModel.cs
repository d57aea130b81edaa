using CommunityToolkit.Mvvm.ComponentModel;

namespace SetAutoCADLib.AddinManager.Model
{
    /// <summary>
    /// 插件
    /// </summary>
    public class AddinModel : ObservableObject
    {
        /// <summary>
        /// 是否勾选，卸载时使用勾选的插件
        /// </summary>
        public bool IsSelect
        {
            get => isSelect; set
            {
                SetProperty(ref isSelect, value);
            }
        }

        private bool isSelect;

        /// <summary>
        /// 插件名称，即注册表中的节点名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 插件描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 插件文件路径
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// 所属的cad版本
        /// </summary>
        public AutoCadVersion Version { get; set; }
    }
}
