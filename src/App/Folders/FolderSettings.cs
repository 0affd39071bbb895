/*
 * Keeps one shared folder-settings object per process. It is loaded from a JSON file under the
 * user's application-data folder and written back after changes. GetInstance creates the object on
 * first use, and its constructor fixes the file path and calls Load, which either reads the file
 * or builds defaults and writes them. The directory methods save only when a list actually
 * changes, while the other setters always save. Read and write failures are shown in an error box
 * rather than thrown.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using Antennas;
using Localization;

namespace App.Folders
{
    #region 配置管理器
    /// <summary>
    /// 文件夹设置管理器类
    /// </summary>
    /// <remarks>
    /// 功能：
    /// 1. 配置文件管理（JSON格式）
    /// 2. 目录列表维护
    /// 3. 默认设置创建
    /// </remarks>
    public class FolderSettings
    {
        #region 配置属性
        /// <summary>
        /// 单例实例
        /// </summary>
        private static FolderSettings _instance;
        /// <summary>
        /// 配置文件路径
        /// </summary>
        private string _configPath;
        /// <summary>
        /// 用户设置集合
        /// </summary>
        private ProjectData _settings;

        /// <summary>
        /// 线程锁
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// 获取配置管理器的单例实例
        /// </summary>
        public static FolderSettings GetInstance()
        {
            // The unlocked check skips the lock once the instance exists; the second check inside
            // the lock stops two threads that both saw null from each creating an instance and
            // running Load twice.
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new FolderSettings();
                    }
                }
            }
            return _instance;
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// 私有构造函数
        /// </summary>
        private FolderSettings()
        {
            // 初始化配置文件路径
            string appDataFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                Strings.EA()
            );
            
            // The folder is created here, before Load, because Load writes a default file into it
            // when none exists, and File.WriteAllText does not create missing folders.
            if (!Directory.Exists(appDataFolder))
            {
                Directory.CreateDirectory(appDataFolder);
            }
            
            _configPath = Path.Combine(appDataFolder, Strings.Lk());
            // Load runs inside the constructor, so the first GetInstance call also reads or
            // creates the file and may show an error box.
            Load();
        }
        #endregion

        #region 配置管理方法
        /// <summary>
        /// 加载配置文件
        /// </summary>
        /// <remarks>
        /// 功能：
        /// 1. 读取JSON文件
        /// 2. 反序列化配置
        /// 3. 异常处理
        /// </remarks>
        public void Load()
        {
            try
            {
                if (File.Exists(_configPath))
                {
                    string json = File.ReadAllText(_configPath);
                    // An empty file deserialises to null: the defaults are then used in memory,
                    // as for a file that cannot be read.
                    _settings = Newtonsoft.Json.JsonConvert.DeserializeObject<ProjectData>(json) ?? CreateDefaultSettings();
                }
                else
                {
                    // With no file yet, the defaults are written at once so later runs read the
                    // same list; if that write fails, Save shows its own error and the defaults
                    // still stay in memory.
                    _settings = CreateDefaultSettings();
                    Save();
                }
            }
            catch (Exception ex)
            {
                // A read or parse failure leaves the file on disk untouched; the defaults are used
                // only in memory until a later saving call overwrites the file.
                ShowError(Strings.LL() + ex.Message);
                _settings = CreateDefaultSettings();
            }
        }

        /// <summary>
        /// 保存配置文件
        /// </summary>
        /// <remarks>
        /// 功能：
        /// 1. 序列化配置
        /// 2. 写入JSON文件
        /// 3. 异常处理
        /// </remarks>
        public void Save()
        {
            try
            {
                // The whole settings object is written as indented JSON, replacing the file's
                // contents; on failure the change stays in memory but not on disk, and nothing
                // reaches the caller.
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(_settings, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(_configPath, json);
            }
            catch (Exception ex)
            {
                ShowError(Strings.Ll() + ex.Message);
            }
        }

        /// <summary>
        /// Kept apart so that Load and Save never name a WPF type and run where WPF is absent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowError(string text)
        {
            // The box is modal with only an OK button, so the calling Load or Save waits until it
            // is closed.
            MessageBox.Show(text, Strings.P(), MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// 创建默认配置
        /// </summary>
        /// <remarks>
        /// 功能：
        /// 1. 设置默认路径
        /// 2. 检查路径存在性
        /// 3. 创建默认配置对象
        /// </remarks>
        /// <returns>默认配置对象</returns>
        private ProjectData CreateDefaultSettings()
        {
            string appDataFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
                Strings.EA()
            );
            
            var settings = new ProjectData();
            // The application-data folder is always the first header entry; each of the two
            // folders below is added after it only if it exists when the defaults are built.
            settings.Report.Headers.Add(appDataFolder);
            
            string defaultFileServerFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), 
                Strings.LM(), 
                Strings.Lm(),
                Strings.LN()
            );
            
            if (Directory.Exists(defaultFileServerFolder))
            {
                settings.Report.Headers.Add(defaultFileServerFolder);
            }

            string defaultSoftwarePath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                Strings.Ln(),
                Strings.LO(),
                Strings.Lo(),
                Strings.LP(),
                Strings.Lp()
            );
            
            if (Directory.Exists(defaultSoftwarePath))
            {
                settings.Report.Headers.Add(defaultSoftwarePath);
            }

            return settings;
        }
        #endregion

        #region 配置访问器
        /// <summary>
        /// 获取设置
        /// </summary>
        /// <returns>设置集合</returns>
        public ProjectData GetSettings()
        {
            // Returns the held instance itself, so callers that change it must call Save to
            // persist the change.
            return _settings;
        }

        /// <summary>
        /// 更新设置
        /// </summary>
        /// <param name="settings">新设置</param>
        public void ReplaceSettings(ProjectData settings)
        {
            // The given object becomes the held one as passed and is written at once.
            _settings = settings;
            Save();
        }

        /// <summary>
        /// 重置设置
        /// </summary>
        public void ResetToDefaults()
        {
            // Replaces the whole settings object with freshly built defaults, then overwrites the
            // file.
            _settings = CreateDefaultSettings();
            Save();
        }
        #endregion

        #region 路径管理
        /// <summary>
        /// 添加目录
        /// </summary>
        /// <param name="path">路径</param>
        public void AddDirectory(string path)
        {
            // Empty paths and folders that do not exist are ignored, and an already listed path is
            // not added again, so Save runs only when the list grows.
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                if (!_settings.Report.Headers.Contains(path))
                {
                    _settings.Report.Headers.Add(path);
                    Save();
                }
            }
        }

        /// <summary>
        /// 移除目录
        /// </summary>
        /// <param name="path">路径</param>
        public void RemoveDirectory(string path)
        {
            // There is no disk check here, so an entry for a folder deleted since it was added can
            // still be removed; an unlisted path writes nothing.
            if (_settings.Report.Headers.Contains(path))
            {
                _settings.Report.Headers.Remove(path);
                Save();
            }
        }

        /// <summary>
        /// 添加次要目录
        /// </summary>
        /// <param name="path">路径</param>
        public void AddSecondaryDirectory(string path)
        {
            // Same rules as AddDirectory, applied to the secondary list.
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                // Duplicates are checked only within the secondary list, so one path may appear in
                // both lists.
                if (!_settings.Report.Footers.Contains(path))
                {
                    _settings.Report.Footers.Add(path);
                    Save();
                }
            }
        }

        /// <summary>
        /// 移除次要目录
        /// </summary>
        /// <param name="path">路径</param>
        public void RemoveSecondaryDirectory(string path)
        {
            if (_settings.Report.Footers.Contains(path))
            {
                _settings.Report.Footers.Remove(path);
                Save();
            }
        }
        #endregion

        #region 参数设置
        /// <summary>
        /// 设置参数并记录当前时间
        /// </summary>
        public void SetParameters(int memberType, int remainingDownloads, int remainingConversions)
        {
            _settings.Output.MemberType = memberType;
            _settings.Output.RemainingDownloads = remainingDownloads;
            _settings.Output.RemainingConversions = remainingConversions;
            // The time is local time formatted with the pattern from Strings.eE(); all four fields
            // are set before the single Save, so this call never writes a partial update.
            _settings.Output.Timestamp = DateTime.Now.ToString(Strings.eE());
            Save();
        }
        #endregion
    }
    #endregion
}
