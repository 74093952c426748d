// Replacement for the outside logging library (CALTETIX.Rtc.RtcLoggingNet): only the members that
// VideoManager calls. log4net writes and rolls the file; every instance on one file name shares
// one appender, so their lines go to one file.
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace CALTETIX.Rtc.RtcLoggingNet
{
    public class LoggingNet
    {
        private readonly ILog _log;
        private readonly RollingFileAppender _appender;
        private string _fileName = "";
        private string _functionName = "";

        public LoggingNet(string fileName)
        {
            _log = LogManager.GetLogger(typeof(LoggingNet).Assembly, fileName);
            Logger logger = (Logger)_log.Logger;
            lock (logger)
            {
                _appender = (RollingFileAppender)logger.GetAppender(fileName);
                if (_appender == null)
                {
                    _appender = new RollingFileAppender
                    {
                        Name = fileName,
                        File = fileName + ".log",
                        RollingStyle = RollingFileAppender.RollingMode.Size,
                        PreserveLogFileNameExtension = true,
                        Layout = new PatternLayout("%date %message%newline"),
                    };
                    SetfileSizeMax(0);
                    SetfileCountMax(0);
                    _appender.ActivateOptions();
                    logger.AddAppender(_appender);
                    logger.Repository.Configured = true;
                }
            }
        }

        public void SetfileCountMax(int count)
        {
            _appender.MaxSizeRollBackups = count > 0 ? count - 1 : -1;
        }

        public void SetfileSizeMax(int size)
        {
            _appender.MaxFileSize = size > 0 ? size : long.MaxValue;
        }

        public void SetfileName(string fileName)
        {
            _fileName = fileName;
        }

        public void SetfunctionName(string functionName)
        {
            _functionName = functionName;
        }

        public void Information(string text)
        {
            _log.Info(Line("Information", text));
        }

        public void Debug(string text)
        {
            _log.Debug(Line("Debug", text));
        }

        private string Line(string level, string text)
        {
            return level + " " + _fileName + " " + _functionName + " " + text;
        }
    }
}
