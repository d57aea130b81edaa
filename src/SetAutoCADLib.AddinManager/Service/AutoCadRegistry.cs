/*
 * Finds AutoCAD installs by reading value names under Autodesk Hardcopy in both the 64-bit and
 * 32-bit registry views. It keeps only those whose version segment appears in Versions.txt. Each
 * resulting AutoCadVersion later chooses which view and which Applications key the add-in
 * operations open. Add-in entries are subkeys of that Applications key; install writes one and
 * uninstall deletes it.
 */
using Microsoft.Win32;
using SetAutoCADLib.AddinManager.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SetAutoCADLib.AddinManager.Service
{ 
    /// <summary>
    /// autocad注册表操作
    /// </summary>
    public class AutoCadRegistry
    {
        /// <summary>
        /// 版本关系
        /// </summary>
        private IReadOnlyDictionary<string, string> VersionRelationship { get; set; } = GetVersionText();

        /// <summary>
        /// 获取版本
        /// </summary>
        /// <exception cref="Exception"></exception>
        private static IReadOnlyDictionary<string, string> GetVersionText()
        {
            Dictionary<string,string> dict = [];
            // Read from the program folder, whatever the current working directory is.
            string filePath = Path.Combine(AppContext.BaseDirectory, "Versions.txt");

            if (!File.Exists(filePath))
            {
                throw new Exception("版本文件不存在");
            }

            // Each line is split on commas: the first field is the key and the second is the
            // display name. Extra fields are ignored, lines without a comma are skipped, and the
            // first line wins for a repeated key.
            var lines = File.ReadAllLines(filePath);
            foreach (var line in lines)
            {
                var text = line.Split(',');
                if (text.Length < 2)
                {
                    continue;
                }
                if (!dict.ContainsKey(text[0]))
                {
                    dict.Add(text[0], text[1]);
                }
            }
            return dict;
        }

        /// <summary>
        /// 获取64位的cad版本
        /// </summary>
        private string[] Get64Versions()
        {
            // Here the value names under Hardcopy are taken as version registry paths, as in the
            // 32-bit view below.
            using var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using var hardCopy = localMachine.OpenSubKey(@"SOFTWARE\Autodesk\Hardcopy");
            if (hardCopy == null)
            {
                return [];
            }

            return hardCopy.GetValueNames();
        }

        /// <summary>
        /// 获取32位的cad版本
        /// </summary>
        private string[] Get32Versions()
        {
            // Explicitly opens the 32-bit view, so a 64-bit process reads the 32-bit installs.
            using var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            using var hardCopy = localMachine.OpenSubKey(@"SOFTWARE\Autodesk\Hardcopy");
            if (hardCopy == null)
            {
                return [];
            }

            return hardCopy.GetValueNames();
        }

        /// <summary>
        /// 获取cad版本集合
        /// </summary>
        private List<AutoCadVersion> GetAcadVersions(string[] versions, BitType bitType)
        {
            List<AutoCadVersion> autoCadVersions = new List<AutoCadVersion>();
            foreach (var path in versions)
            {
                var text = path.Split('\\');
                // Takes the second-to-last backslash segment, e.g. "A\B\C" gives "B". Each value
                // name therefore needs at least one backslash.
                var registryVersion = text[text.Length - 2];
                if (VersionRelationship.ContainsKey(registryVersion))
                {
                    AutoCadVersion autoCadVersion = new();
                    autoCadVersion.RegistryPath = path;
                    autoCadVersion.RegistryVersion = registryVersion;
                    autoCadVersion.VersionName = VersionRelationship[registryVersion];
                    autoCadVersion.BitVersion = bitType;
                    autoCadVersions.Add(autoCadVersion);
                }
            }
            return autoCadVersions;
        }

        /// <summary>
        /// 获取注册表上的cad版本
        /// </summary>
        public List<AutoCadVersion> GetVersions()
        {
            // 64-bit entries come first; a version found in both views appears twice, once per
            // BitType.
            List<AutoCadVersion> autoCadVersions = new List<AutoCadVersion>();
            var versions64 = Get64Versions();
            var versions32 = Get32Versions();
            autoCadVersions.AddRange(GetAcadVersions(versions64, BitType.bit64));
            autoCadVersions.AddRange(GetAcadVersions(versions32, BitType.bit32));
            return autoCadVersions;
        }

        /// <summary>
        /// 安装注册表
        /// </summary>
        /// <exception cref="Exception"></exception>
        private bool InstallRegistry(string dirname, string desc, string dllpath, AutoCadVersion autoCadVersion)
        {
            try
            {
                using var application = GetApplication(autoCadVersion);
                // Opens the entry writable, creating it if absent, so reinstalling under the same
                // name overwrites its four values.
                using var key = application.CreateSubKey(dirname, true);
                key.SetValue("DESCRIPTION", desc, RegistryValueKind.String);
                key.SetValue("LOADCTRLS", 14, RegistryValueKind.DWord);
                key.SetValue("LOADER", dllpath, RegistryValueKind.String);
                key.SetValue("MANAGED", 1, RegistryValueKind.DWord);
                // Either returns true or throws. Any failure, including a missing Applications
                // key, surfaces as one generic exception that the view model's catch shows.
                return true;
            }
            catch
            {
                throw new Exception("安装失败");
            }
        }

        /// <summary>
        /// 安装注册表
        /// </summary>
        public bool InstallRegistry(AddinModel model, AutoCadVersion autoCadVersion)
        {
            return InstallRegistry(model.Name, model.Description, model.Path, autoCadVersion);
        }

        /// <summary>
        /// 卸载注册表
        /// </summary>
        private bool UnInstallRegistry(string dirname, AutoCadVersion autoCadVersion)
        {
            // Uses the version stored on the add-in when it was listed, so removal hits the same
            // view and key it was read from.
            using var application = GetApplication(autoCadVersion);
            var subKey = application.GetSubKeyNames();
            // Enumerable.Contains compares case-sensitively, so a name differing only in case
            // returns false instead of deleting.
            if (subKey.Contains(dirname))
            {
                application.DeleteSubKeyTree(dirname);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 卸载注册表
        /// </summary>
        public bool UnInstallRegistry(AddinModel model)
        {
            return UnInstallRegistry(model.Name, model.Version);
        }

        /// <summary>
        /// 获取64或32位下的根节点
        /// </summary>
        private RegistryKey GetLocalMachineByBitType(AutoCadVersion autoCadVersion)
        {
            if (autoCadVersion.BitVersion == BitType.bit32)
            {
                return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            }
            else
            {
                return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
        }

        /// <summary>
        /// 获取注册表中应用插件节点
        /// </summary>
        private RegistryKey GetApplication(AutoCadVersion autoCadVersion)
        {
            // The returned subkey has its own handle, so disposing the base key here leaves it
            // usable; callers dispose the returned key.
            using var localMachine = GetLocalMachineByBitType(autoCadVersion);
            return localMachine.OpenSubKey($@"SOFTWARE\{autoCadVersion.RegistryPath}\Applications", true);
        }

        /// <summary>
        /// 获取某个cad版本下的插件
        /// </summary>
        public List<AddinModel> GetAllAddin(AutoCadVersion autoCadVersion)
        {
            List<AddinModel> addins = new List<AddinModel>();
            using var application = GetApplication(autoCadVersion);
            var subKeys = application.GetSubKeyNames();
            foreach (var key in subKeys)
            {
                // These two entries are excluded so they can never be selected for uninstall.
                if (key == "AcadVBA" || key == "HelpBrowser")
                {
                    continue;
                }
                AddinModel addin = new AddinModel();
                addin.Name = key;
                using var subKey = application.OpenSubKey(key);
                // Missing values become null rather than throwing.
                addin.Description = subKey.GetValue("DESCRIPTION")?.ToString();
                addin.Path = subKey.GetValue("LOADER")?.ToString();
                addin.Version = autoCadVersion;
                addins.Add(addin);
            }
            return addins;
        }
    }
}
