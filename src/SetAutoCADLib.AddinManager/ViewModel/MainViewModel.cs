/*
 * Backs the main window: it lists the detected AutoCAD versions and the add-ins registered for the
 * one chosen. It also installs or uninstalls add-ins through a single AutoCadRegistry instance.
 * Choosing a version reloads Addins from the registry, and both commands reload it again
 * afterwards so the list matches the registry. Install targets every version whose IsSelect is
 * set, while uninstall acts on checked add-ins of the current list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HandyControl.Controls;
using Microsoft.Win32;
using SetAutoCADLib.AddinManager.Model;
using SetAutoCADLib.AddinManager.Service;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace SetAutoCADLib.AddinManager.ViewModel
{
    public class MainViewModel : ObservableObject
    {
        /// <summary>
        /// 注册表
        /// </summary>
        private readonly AutoCadRegistry autoCadRegistry;

        /// <summary>
        /// 构造函数
        /// </summary>
        public MainViewModel()
        {
            autoCadRegistry = new AutoCadRegistry();
            Versions = new ObservableCollection<AutoCadVersion>(autoCadRegistry.GetVersions());
            // Fills the name, description and path defaults only when the DLL sits beside the
            // executable; otherwise it shows an error and leaves them empty for manual entry.
            initAddin();
        }

        private void initAddin()
        {
            var addinDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!;
            var addinName = "BelviRen.Entry.dll";
            var path = Path.Combine(addinDir, addinName);
            if (!File.Exists(path))
            {
                MessageBox.Error("插件文件与程序不在同一目录，请手动选择");
                return;
            }
            AddinName = "BelviRen";
            Description = "云排插件";
            AddinPath = path;
        }

        /// <summary>
        /// The expression-bodied property builds a new command on each read; only the chosen file
        /// path is stored, and the name and description are left as they are.
        /// </summary>
        public ICommand SelectAddin => new RelayCommand(() =>
        {
            var openFileDialog = new OpenFileDialog();
            if (openFileDialog.ShowDialog()==true)
            {
                AddinPath = openFileDialog.FileName;
            }
        });


        /// <summary>
        /// cad版本集合
        /// </summary>
        public ObservableCollection<AutoCadVersion> Versions
        {
            get => versions; set => SetProperty(ref versions, value);
        }

        /// <summary>
        /// 插件集合
        /// </summary>
        public ObservableCollection<AddinModel> Addins
        {
            get => addins; set => SetProperty(ref addins, value);
        }

        /// <summary>
        /// 插件描述
        /// </summary>
        public string Description
        {
            get => description; set => SetProperty(ref description, value);
        }

        /// <summary>
        /// 插件名称
        /// </summary>
        public string AddinName
        {
            get => addinName; set => SetProperty(ref addinName, value);
        }

        /// <summary>
        /// 插件文件
        /// </summary>
        public string AddinPath
        {
            get => addinPath; set => SetProperty(ref addinPath, value);
        }

        /// <summary>
        /// cad版本
        /// </summary>
        public AutoCadVersion SelectedVersion
        {
            get => selectedVersion; set
            {
                // SetProperty runs first so UpdateAddins sees the new value. The reload happens
                // even when the same version is set again.
                SetProperty(ref selectedVersion, value);
                UpdateAddins(SelectedVersion);
            }
        }

        private AutoCadVersion selectedVersion;
        private ObservableCollection<AutoCadVersion> versions = new();
        private ObservableCollection<AddinModel> addins = new();
        private string description;
        private string addinName;
        private string addinPath;

        /// <summary>
        /// 更新插件
        /// </summary>
        private void UpdateAddins(AutoCadVersion version)
        {
            if (version == null)
            {
                Addins=new ObservableCollection<AddinModel>();
                return;
            }
            // Replacing the whole collection raises one change notification instead of one per
            // item.
            Addins = new ObservableCollection<AddinModel>(autoCadRegistry.GetAllAddin(version));
        }

        /// <summary>
        /// 安装
        /// </summary>
        public ICommand Install => new RelayCommand(() =>
        {
            try
            {
                if (string.IsNullOrEmpty(AddinName))
                {
                    Growl.Warning("插件名称不能为空");
                    return;
                }
                if (string.IsNullOrEmpty(AddinPath))
                {
                    Growl.Warning("插件路径不能为空");
                    return;
                }

                AddinModel model = new()
                {
                    Name = AddinName,
                    Description = Description ?? "",
                    Path = AddinPath,
                };

                // The query is deferred; Count() and the loop each re-read IsSelect.
                var selectVersions = Versions.Where(e => e.IsSelect);

                if (selectVersions.Count() == 0)
                {
                    Growl.Warning("请选中要安装的Cad版本");
                    return;
                }

                foreach (var version in selectVersions)
                {
                    // An exception here stops the loop, so versions later in the list are skipped,
                    // and the catch shows the full exception text.
                    var result = autoCadRegistry.InstallRegistry(model, version);
                    if (!result)
                    {
                        MessageBox.Error($"插件{model.Name}在{version.VersionName}中未能成功安装");
                    }
                }
                // Refreshes only the version shown, which may not be among those just installed
                // to.
                UpdateAddins(SelectedVersion);
                Growl.Success("安装完成");
            }
            catch (Exception ex)
            {
                MessageBox.Error($"{ex}");
            }
        });

        /// <summary>
        /// 卸载
        /// </summary>
        public ICommand Uninstall => new RelayCommand(() =>
        {
            try
            {
                
                var selectAddins = Addins.Where(e => e.IsSelect);
                if (selectAddins.Count()==0)
                {
                    Growl.Warning("请选中要卸载的插件");
                    return;
                }

                foreach (var addin in selectAddins)
                {
                    // Each add-in is removed from the version it was listed under, not from the
                    // current SelectedVersion.
                    var result = autoCadRegistry.UnInstallRegistry(addin);
                    if(!result)
                    {
                        MessageBox.Error($"插件{addin.Name}在{addin.Version.VersionName}中未能成功卸载");
                    }
                }
                // Re-reads the registry, which also clears the checked state of the remaining
                // add-ins.
                UpdateAddins(SelectedVersion);
                Growl.Success("卸载完成");
            }
            catch (Exception ex)
            {
                MessageBox.Error($"{ex}");
            }
        });
    }
}
