/*
 * Holds one log4net logger, named after Logger, shared by all callers.
 */
using log4net;

namespace Common
{
    public static class Logger
    {
        public static readonly ILog Instance = LogManager.GetLogger(typeof(Logger));
    }
}
