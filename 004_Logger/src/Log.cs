namespace Logger
{
    public class Log
    {
        private static readonly NLog.Logger Nlog;

        static Log()
        {
            Nlog = NLog.LogManager.GetCurrentClassLogger();
            Instance = new Log();
        }

        public static Log Instance { get; }

        private Log()
        {
        }

        public void Debug(string message)
        {
#if DEBUG
            Nlog.Debug(message);
#endif
        }

        public void Info(string message)
        {
            Nlog.Info(message);
        }

        public void Fatal(string message)
        {
            Nlog.Fatal(message);
        }
    }
}
