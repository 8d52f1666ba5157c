/*
 * Holds one Serilog logger for the whole process. The static constructor builds it once from app
 * settings under the "sectra" prefix, and GetLogger hands it out.
 */
using Serilog;
using Serilog.Core;
using Serilog.Settings.AppSettings;

namespace Tallenix.ChatClient.Plugins.Viewer.Sectra_23_2
{
    public class SectraLogger
    {
        private static readonly Logger _logger;

        static SectraLogger()
        {
            _logger = new LoggerConfiguration().ReadFrom.AppSettings("sectra").CreateLogger();
        }

        private SectraLogger()
        {
        }

        public static Logger GetLogger()
        {
            return _logger;
        }
    }
}
