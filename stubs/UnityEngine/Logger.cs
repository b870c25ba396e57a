// Stand-in for UnityEngine.Logger (Unity engine).
namespace UnityEngine
{
    public class Logger
    {
        public ILogHandler logHandler;

        public Logger(ILogHandler logHandler) { this.logHandler = logHandler; }
    }
}
