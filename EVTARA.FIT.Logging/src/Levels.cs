/*
 * Exposes log4net levels through the ILevel interface: LevelWrapper forwards Value and Name to the
 * log4net Level it holds, and Levels provides fixed instances.
 */
using log4net.Core;

namespace EVTARA.FIT.Logging
{
    public class LevelWrapper : ILevel
    {
        Level _log4NetLevel;

        public LevelWrapper(Level log4NetLevel)
        {
            _log4NetLevel = log4NetLevel;
        }

        public int Value
        {
            get { return _log4NetLevel.Value; }
        }

        public string Name
        {
            get { return _log4NetLevel.Name; }
        }

        /// <summary>
        /// Internal, so this assembly can recover the log4net Level behind an ILevel.
        /// </summary>
        internal Level Log4NetLevel
        {
            get { return _log4NetLevel; }
        }
    }

    public static class Levels
    {
        /// <summary>
        /// FineTrace wraps log4net's Finest level.
        /// </summary>
        public static readonly ILevel FineTrace = new LevelWrapper(Level.Finest);
        public static readonly ILevel Trace = new LevelWrapper(Level.Trace);
        public static readonly ILevel Debug = new LevelWrapper(Level.Debug);
        public static readonly ILevel Info = new LevelWrapper(Level.Info);
        public static readonly ILevel Warn = new LevelWrapper(Level.Warn);
        public static readonly ILevel Error = new LevelWrapper(Level.Error);
        public static readonly ILevel Fatal = new LevelWrapper(Level.Fatal);
    }
}
