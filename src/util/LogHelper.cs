using log4net;

namespace Milalin.util
{
    /// <summary>
    /// 日志，由 App.config 的 log4net 节配置
    /// </summary>
    public static class LogHelper
    {
        public static readonly ILog Log = LogManager.GetLogger("PrintClient");

        static LogHelper()
        {
            log4net.Config.XmlConfigurator.Configure();
        }
    }
}
