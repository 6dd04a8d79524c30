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

        public static readonly string Prefix = StringTable.c3fd479d16aeaa3d5fd20f1dd6077b90e(2555);

        public static void Log(string Message)
        {
            Log(LogLevel.Information, Message);
        }

        /// <summary>
        /// The body is empty, so every message at any level is discarded.
        /// </summary>
        public static void Log(LogLevel LogLevel, string Message)
        {
        }

        public static void LogIf(bool Condition)
        {
            LogIf(Condition, StringTable.c3fd479d16aeaa3d5fd20f1dd6077b90e(2503));
        }

        public static void LogIf(bool Condition, string Message)
        {
        }

        private static string GetCallerName()
        {
            // Frame 0 is this method, so the walk starts at 1 and skips every frame whose
            // declaring type name contains the logger's own type name.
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

            // When every frame belongs to the logger type, the outermost frame is reported
            // instead, so the result is never null.
            if (sf == null)
            {
                sf = st.GetFrame(st.FrameCount - 1);
            }

            return sf.GetMethod().DeclaringType.FullName + "." + sf.GetMethod().Name;
        }
    }
}
