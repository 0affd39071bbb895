/*
 * Writes timestamped log lines to one text file per session, and opens that file lazily: the first
 * log call, section or path query runs Initialize. Initialize picks a base directory, builds a
 * timestamped file name and writes a header. Every entry goes through WriteLog, which drops
 * entries below MinLogLevel, formats the line and appends it under the shared _lock. If that
 * append fails, WriteLog tries a temp-folder file and otherwise gives up silently. The convenience
 * methods (Debug to Fatal, LogWithParameters, LogValue, LogDuration) only choose a level and build
 * the message text, while _initialized and _logFilePath are the state they all share. EndSession
 * appends a closing block but leaves the logger initialized.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Strings = Localization.Strings;

namespace App.Folders
{
    /// <summary>
    /// Система логирования для наблюдаемости плагина RevitLightingPlugin
    /// </summary>
    public static class FileLogger
    {
        /// <summary>
        /// Перечисление уровня логирования
        /// </summary>
        public enum LogLevel
        {
            /// <summary>
            /// Order matters: WriteLog compares levels numerically, with Debug lowest and Fatal
            /// highest.
            /// </summary>
            Debug,
            Info,
            Warning,
            Error,
            Fatal
        }

        /// <summary>
        /// Guards initialization and every file append in this class, so appends made from
        /// different threads do not interleave.
        /// </summary>
        private static readonly object _lock = new object();
        private static bool _initialized = false;
        private static string _logFilePath = null;
        /// <summary>
        /// Debug by default, so nothing is filtered until a caller raises the level.
        /// </summary>
        private static LogLevel _minLogLevel = LogLevel.Debug;

        /// <summary>
        /// Уровень логирования
        /// </summary>
        public static LogLevel MinLogLevel
        {
            get { return _minLogLevel; }
            // Not locked; a new value applies to entries checked after it is set.
            set { _minLogLevel = value; }
        }

        /// <summary>
        /// Инициализация системы логирования
        /// </summary>
        public static void Initialize()
        {
            // Double-checked: the unlocked test skips the lock on the common path, and the second
            // test inside the lock stops two racing threads from both creating a file.
            if (_initialized)
                return;

            lock (_lock)
            {
                if (_initialized)
                    return;

                try
                {
                    // GetPluginRootDirectory does not throw, because it falls back to Documents or
                    // the temp folder; CreateDirectory below can still fail, for example without
                    // write rights, and that lands in the catch.
                    string logsDirectory = Path.Combine(GetPluginRootDirectory(), Strings.ij());
                    
                    if (!Directory.Exists(logsDirectory))
                    {
                        Directory.CreateDirectory(logsDirectory);
                    }

                    // The formatted timestamp in the name gives each session its own file.
                    string timestamp = DateTime.Now.ToString(Strings.Cn());
                    string fileName = Strings.iK() + timestamp + Strings.ik();
                    _logFilePath = Path.Combine(logsDirectory, fileName);

                    // Записываем заголовок лога
                    WriteLogHeader();

                    // Must be set before the Info calls below: WriteLog calls Initialize while
                    // this is false, and because the lock is re-entrant for the same thread,
                    // initialization would run again recursively.
                    _initialized = true;

                    // Логируем информацию о факте инициализации
                    Info(Strings.iL(), Strings.il());
                    Info(Strings.iL(), Strings.iM() + _logFilePath);
                }
                catch (Exception ex)
                {
                    // Если не удалось создать файл лога, используем временную папку
                    string alternativePath = Path.GetTempPath();
                    // The temp-folder fallback uses a different prefix and gets no header; the
                    // failure is then logged into it, which works only because _initialized is
                    // already true.
                    _logFilePath = Path.Combine(alternativePath, Strings.im() + DateTime.Now.ToString(Strings.Cn()) + Strings.ik());
                    _initialized = true;
                    Error(Strings.iL(), Strings.iN() + ex.Message, null);
                }
            }
        }

        /// <summary>
        /// Получить корневую директорию плагина
        /// </summary>
        private static string GetPluginRootDirectory()
        {
            try
            {
                // The search starts at the folder holding this assembly and walks up through its
                // parents.
                var currentDir = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                
                // Поднимаемся вверх до тех пор, пока не найдем папку с файлом проекта
                while (currentDir != null && currentDir.Parent != null)
                {
                    // Returns the first ancestor that contains a file matching the Strings.@in()
                    // pattern; the drive root itself is never checked, because the loop requires a
                    // parent.
                    if (currentDir.GetFiles(Strings.@in()).Length > 0)
                    {
                        return currentDir.FullName;
                    }
                    currentDir = currentDir.Parent;
                }

                // Если не нашли, возвращаем папку в документах пользователя
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Strings.iO(), Strings.EA());
            }
            catch
            {
                // Any failure during the search, such as an access error, yields the temp folder.
                return Path.GetTempPath();
            }
        }

        /// <summary>
        /// Записать заголовок лога
        /// </summary>
        private static void WriteLogHeader()
        {
            // The header records machine, user, OS and runtime version, so a log file can be
            // matched to its environment.
            var sb = new StringBuilder();
            sb.AppendLine(Strings.io());
            sb.AppendLine(Strings.iP());
            sb.AppendLine(Strings.ip());
            sb.AppendLine(Strings.iQ() + DateTime.Now.ToString(Strings.iq()));
            sb.AppendLine(Strings.iR());
            sb.AppendLine(Strings.ir() + Environment.MachineName);
            sb.AppendLine(Strings.iS() + Environment.UserName);
            sb.AppendLine(Strings.@is() + Environment.OSVersion);
            sb.AppendLine(Strings.iT() + Environment.Version);
            sb.AppendLine(Strings.it());
            sb.AppendLine();

            // WriteAllText creates the file or replaces one with the same name; every later write
            // appends to it.
            File.WriteAllText(_logFilePath, sb.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Записать лог в файл
        /// </summary>
        private static void WriteLog(LogLevel level, string category, string message, Exception exception = null)
        {
            // Lazy start: any log call works without an explicit Initialize.
            if (!_initialized)
            {
                Initialize();
            }

            // Проверяем уровень логирования
            if (level < MinLogLevel)
            {
                return;
            }

            lock (_lock)
            {
                try
                {
                    var sb = new StringBuilder();
                    sb.Append(Strings.Gk() + DateTime.Now.ToString(Strings.iU()) + Strings.GV());

                    string levelName;
                    switch (level)
                    {
                        case LogLevel.Debug:
                            levelName = Strings.iu();
                            break;
                        case LogLevel.Info:
                            levelName = Strings.iV();
                            break;
                        case LogLevel.Warning:
                            levelName = Strings.iv();
                            break;
                        case LogLevel.Error:
                            levelName = Strings.iW();
                            break;
                        case LogLevel.Fatal:
                            levelName = Strings.iw();
                            break;
                        // Reached only for values outside the five named levels, such as an
                        // integer cast to LogLevel.
                        default:
                            levelName = Strings.iX();
                            break;
                    }

                    sb.Append(levelName + Strings.CH());
                    // The category is left-aligned and padded to 20 characters so columns line up;
                    // longer categories are not cut, so a 25-character category shifts the rest of
                    // that line by 5.
                    sb.Append($"{Strings.Gk()}{category,-20}{Strings.GV()}");
                    // The managed thread id lets entries from concurrent threads be told apart.
                    sb.Append(Strings.ix() + Thread.CurrentThread.ManagedThreadId.ToString(Strings.iY()) + Strings.GV());
                    sb.Append(message);
                    
                    // Exception details go on the following lines; only the first inner
                    // exception's message is kept, without its stack or any deeper inner
                    // exceptions.
                    if (exception != null)
                    {
                        sb.AppendLine();
                        sb.AppendLine(Strings.iy() + exception.GetType().Name);
                        sb.AppendLine(Strings.iZ() + exception.Message);
                        sb.AppendLine(Strings.iz() + exception.StackTrace);
                        if (exception.InnerException != null)
                        {
                            sb.AppendLine(Strings.JA() + exception.InnerException.Message);
                        }
                    }

                    // One AppendAllText call per entry, so a multi-line entry is written in one
                    // piece under the lock.
                    File.AppendAllText(_logFilePath, sb.ToString() + Environment.NewLine, Encoding.UTF8);
                }
                catch (Exception ex)
                {
                    // Если не удалось записать в файл, пробуем запасной файл во временной папке
                    try
                    {
                        string alternativePath = Path.GetTempPath();
                        // The fallback file uses its own prefix and date format, and it keeps only
                        // the raw message together with the append error, not the formatted line.
                        string alternativeFile = Path.Combine(alternativePath, Strings.Ja() + DateTime.Now.ToString(Strings.BW()) + Strings.ik());
                        File.AppendAllText(alternativeFile, $"{Strings.JB()}{DateTime.Now}{Strings.hL()}{message}{Strings.Jb()}{ex.Message}{Strings.Gv()}");
                    }
                    catch
                    {
                        // Игнорируем ошибки логирования
                    }
                }
            }
        }

        /// <summary>
        /// Отладочное сообщение
        /// </summary>
        public static void Debug(string category, string message)
        {
            WriteLog(LogLevel.Debug, category, message, null);
        }

        /// <summary>
        /// Информационное сообщение
        /// </summary>
        public static void Info(string category, string message)
        {
            WriteLog(LogLevel.Info, category, message, null);
        }

        /// <summary>
        /// Предупреждение
        /// </summary>
        public static void Warning(string category, string message)
        {
            WriteLog(LogLevel.Warning, category, message, null);
        }

        /// <summary>
        /// Ошибка с исключением
        /// </summary>
        public static void Error(string category, string message, Exception exception = null)
        {
            WriteLog(LogLevel.Error, category, message, exception);
        }

        /// <summary>
        /// Критическая ошибка
        /// </summary>
        public static void Fatal(string category, string message, Exception exception = null)
        {
            WriteLog(LogLevel.Fatal, category, message, exception);
        }

        /// <summary>
        /// Начать новую секцию в логе
        /// </summary>
        public static void WriteSection(string title = null)
        {
            // Same lazy start as WriteLog.
            if (!_initialized)
            {
                Initialize();
            }

            lock (_lock)
            {
                // A null title writes only the separator line also used in the header and closing
                // block; an empty string is not null and is still wrapped as a title.
                string sectionHeader = title != null 
                    ? Strings.JC() + title + Strings.Jc()
                    : Strings.it();
                try
                {
                    File.AppendAllText(_logFilePath, sectionHeader + Environment.NewLine, Encoding.UTF8);
                }
                catch
                {
                    // Logging errors are ignored, as for every other entry.
                }
            }
        }

        /// <summary>
        /// Логирование метода с параметрами
        /// </summary>
        public static void LogWithParameters(string className, string methodName, params object[] parameters)
        {
            var paramStr = new StringBuilder();
            paramStr.Append($"{Strings.JD()}{className}{Strings.dX()}{methodName}{Strings.Jd()}");
            
            // A null or empty array produces just the class and method text with its closing text.
            if (parameters != null && parameters.Length > 0)
            {
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (i > 0) paramStr.Append(Strings.JE());
                    // Null arguments are written as a fixed placeholder instead of throwing.
                    paramStr.Append(parameters[i]?.ToString() ?? Strings.Je());
                }
            }
            
            paramStr.Append(Strings.BG());
            // Logged at Debug, so a raised MinLogLevel hides it, although the text is still built
            // before WriteLog filters it.
            Debug(Strings.JF(), paramStr.ToString());
        }

        /// <summary>
        /// Логирование значения в конкретном методе
        /// </summary>
        public static void LogValue(string className, string methodName, object value = null)
        {
            // A null value selects a form of the message without the value.
            string msg = value == null
                ? $"{Strings.Jf()}{className}{Strings.dX()}{methodName}{Strings.JG()}"
                : $"{Strings.Jf()}{className}{Strings.dX()}{methodName}{Strings.Jg()}{value}";
            Debug(Strings.JF(), msg);
        }

        /// <summary>
        /// Логирование времени выполнения
        /// </summary>
        public static void LogDuration(string operation, TimeSpan elapsed)
        {
            // Info level, so it survives a MinLogLevel of Info; the millisecond figure is
            // formatted with Strings.aP().
            Info(Strings.JH(), operation + Strings.Jh() + elapsed.TotalMilliseconds.ToString(Strings.aP()) + Strings.JI());
        }

        /// <summary>
        /// Завершить сессию логирования
        /// </summary>
        public static void EndSession()
        {
            // Unlike the other public methods, this does not start a session, so no file is
            // created just to be closed.
            if (!_initialized)
                return;

            lock (_lock)
            {
                try
                {
                    // _initialized stays true, so entries logged after this call are appended
                    // below the closing block.
                    var sb = new StringBuilder();
                    sb.AppendLine();
                    sb.AppendLine(Strings.it());
                    sb.AppendLine(Strings.Ji() + DateTime.Now.ToString(Strings.iq()));
                    sb.AppendLine(Strings.ip());
                    File.AppendAllText(_logFilePath, sb.ToString(), Encoding.UTF8);
                }
                catch
                {
                    // Игнорируем ошибки при завершении
                }
            }
        }

        /// <summary>
        /// Получить путь к файлу лога
        /// </summary>
        public static string GetLogFilePath()
        {
            // Querying the path creates the log file if none exists yet.
            if (!_initialized)
            {
                Initialize();
            }
            return _logFilePath;
        }
    }
}
