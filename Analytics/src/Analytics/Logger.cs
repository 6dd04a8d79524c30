/*
 * Writes tagged lines to the debug output, each holding a fixed prefix, a level and the name of
 * the first calling method outside this class, which is found by walking the stack trace.
 */
using System;
using System.Linq;

namespace Analytics
{
    internal class Logger
    {
        public enum LogLevel
        {
            Verbose,
            Information,
            Error
        }

        /// <summary>
        /// Read once, when the class is first used, and shared by every line written.
        /// </summary>
        public static readonly string Prefix = StringTable.Get(2555);

        protected internal Logger(UIntPtr dummy)
        {
        }

        public static void Log(string Message)
        {
            Log(LogLevel.Information, Message);
        }

        /// <summary>
        /// Writes the message to the debug output with the prefix, the level and the caller.
        /// </summary>
        public static void Log(LogLevel LogLevel, string Message)
        {
            System.Diagnostics.Debug.WriteLine(Prefix + " " + LogLevel + " " + GetCallerName() + ": " + Message);
        }

        public static void LogIf(bool Condition)
        {
            // With no message given, a fixed text from the string table is logged.
            LogIf(Condition, StringTable.Get(2503));
        }

        public static void LogIf(bool Condition, string Message)
        {
            if (Condition)
            {
                Log(Message);
            }
        }

        /// <summary>
        /// Frame 0 is this method, so its type is Logger, and frames are skipped while their type's
        /// name contains that name, which steps over both Log overloads. For example, when
        /// HttpUploader.Upload calls Log(string), frames 1 and 2 are Logger.Log and frame 3 yields
        /// Analytics.HttpUploader.Upload.
        /// </summary>
        private static string GetCallerName()
        {
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
            System.Diagnostics.StackFrame sf = null;
            int i = 1;

            while (i < st.FrameCount)
            {
                if (st.GetFrame(i).GetMethod().DeclaringType.FullName.Contains(st.GetFrame(0).GetMethod().DeclaringType.FullName))
                {
                    i++;
                }
                else
                {
                    sf = st.GetFrame(i);

                    break;
                }
            }

            // Reached when every frame after the first belongs to Logger; the outermost frame is
            // used then.
            if (sf == null)
            {
                sf = st.GetFrame(st.FrameCount - 1);
            }

            return sf.GetMethod().DeclaringType.FullName + "." + sf.GetMethod().Name;
        }
    }
}
