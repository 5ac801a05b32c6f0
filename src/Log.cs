/*
 * Writes level-filtered log lines, each stamped with local time, level and the calling class,
 * method and line, to the console or to an appended file. The level methods carry
 * [Conditional("DEBUG")], so calls to them vanish from builds of calling code without DEBUG
 * defined, while Output stays callable. A message passes when its level number is at most
 * logLevel, FATAL being 0. The settings are static fields shared by the whole process, and a file
 * write failure switches output to the console for the rest of the run.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace PeriodicAccess
{
    public class Log
    {
        public enum LogLevel
        {
            FATAL = 0,
            ERROR = 1,
            WARN = 2,
            INFO = 3,
            DEBUG = 4,
        }

        /// <summary>
        /// DEBUG (4) lets every level through; WARN (2) would pass FATAL, ERROR and WARN only.
        /// </summary>
        public static LogLevel logLevel = LogLevel.DEBUG;
        /// <summary>
        /// false sends lines to standard output instead of the file.
        /// </summary>
        public static bool isFileOut = false;
        /// <summary>
        /// Relative name, resolved against the working directory.
        /// </summary>
        public static string logFileName = "system.log";

        /// <summary>
        /// Whether the call is kept depends on DEBUG in the calling assembly's build, not in this
        /// one.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Fatal(String text)
        {
            Log.Output(text, LogLevel.FATAL);
        }

        [Conditional("DEBUG")]
        public static void Error(String text)
        {
            Log.Output(text, LogLevel.ERROR);
        }

        [Conditional("DEBUG")]
        public static void Error(String text, Exception e)
        {
            // The exception's ToString, with its stack trace, goes on the lines after the text.
            Log.Output(text + "\n" + e.ToString(), LogLevel.ERROR);
        }

        [Conditional("DEBUG")]
        public static void Warn(String text)
        {
            Log.Output(text, LogLevel.WARN);
        }

        [Conditional("DEBUG")]
        public static void Warn(String text, Exception e)
        {
            Log.Output(text + "\n" + e.ToString(), LogLevel.WARN);
        }

        [Conditional("DEBUG")]
        public static void Warn(Exception e)
        {
            Log.Output(e.ToString(), LogLevel.WARN);
        }

        [Conditional("DEBUG")]
        public static void Info(String text)
        {
            Log.Output(text, LogLevel.INFO);
        }

        [Conditional("DEBUG")]
        public static void Info(int value)
        {
            Log.Output(value.ToString(), LogLevel.INFO);
        }


        [Conditional("DEBUG")]
        public static void Debug(String text)
        {
            Log.Output(text, LogLevel.DEBUG);
        }

        [Conditional("DEBUG")]
        public static void Debug(int value)
        {
            Log.Output(value.ToString(), LogLevel.DEBUG);
        }

         

        /// <summary>
        /// 現在の日付と時刻（スレッド固有ではないローカル Microsoft Windows の日付、
        /// ミリ秒付き）の文字列を作成します。
        /// </summary>
        /// <returns>現在の日付と時刻の文字列</returns>
        static private String GetDateTimeString()
        {
            // Local time, 24-hour clock, to the millisecond.
            return DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff");
        }

        /// <summary>
        /// テキストを整形してログ出力します
        /// </summary>
        /// <param name="text">文字列</param>
        /// <param name="logLevel">ログレベル</param>
        public static void Output(String text, LogLevel logLevel)
        {
           

            // null means the message was below the current level and nothing is written.
            String outputText = FormatText(text, logLevel);
            if (outputText != null)
            {
                if (isFileOut == false)
                {
                    System.Console.Out.WriteLine(outputText);
                }
                else
                {
                    try
                    {
                        if (outputText != null)
                        {
                            // true appends; the file is opened and closed for each message.
                            using (StreamWriter w = new StreamWriter(logFileName, true))
                            {
                                w.WriteLine(outputText);
                            }
                        }
                    }
                    catch (System.IO.IOException)
                    {
                        // After one I/O failure, this message and the rest of the run's go to the
                        // console.
                        isFileOut = false;
                        System.Console.Out.WriteLine(outputText);
                    }
                }
            }
        }

        /// <summary>
        /// テキストを整形してログ出力します
        /// </summary>
        /// <param name="text">文字列</param>
        /// <param name="logLevel">ログレベル</param>
        /// <returns>整形されたテキスト</returns>
        private static String FormatText(String text, LogLevel logLevel)
        {
            String rtnText = null;

            // Example: with logLevel INFO (3), a DEBUG (4) message gives 3 >= 4, false, so the
            // result is null.
            if (Log.logLevel >= logLevel) 
            {
                // (2) スタックトレース クラスのインスタンスを生成する
                StackFrame f = new StackFrame(2, true);
                // Frame 2 is Output's caller; when that is a wrapper such as Info, the wrapper's
                // caller is taken instead.
                if (f.GetMethod()?.DeclaringType == typeof(Log))
                {
                    f = new StackFrame(3, true);
                }

                // (3) 呼び出し元情報を取得する
                System.Reflection.MethodBase m = f.GetMethod();

                // (4) 呼び出し元情報が取れなかった場合はnullとなる
                if (m != null)
                {
                    // {1,-5} pads the level to five characters so "INFO " and "ERROR" line up; the
                    // file line number is 0 when no debug symbols are available.
                    rtnText = string.Format("{0} {1, -5} [{3}.{4}:{5}] - {2}",
                            GetDateTimeString(), logLevel.ToString(),
                            text,
                            m.DeclaringType.Name, m.Name, f.GetFileLineNumber());
                }
                else
                {
                    // Used when no caller frame could be resolved, so the bracketed location is
                    // left out.
                    rtnText = string.Format("{0} {1, -5} - {2}",
                        GetDateTimeString(), logLevel.ToString(),
                        text);
                }
            }

            return rtnText;
        }
    }
}
