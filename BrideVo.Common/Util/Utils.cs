/*
 * Shared helpers: hash combining, directory creation, file-lock probing, and conversion of dates
 * to and from one fixed text format. It wraps a native encryption library: each call hands back
 * its result through a pointer, which is copied into a managed string and then released through
 * the library's FreeBuffer. Also contains a path comparer and a disposable timer that writes one
 * log line with elapsed time, a status and collected items.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using DJLibrary.Log;
using JDEncryptUtilWrap;

namespace BrideVo.Util
{
    /// <summary>
    /// 共用工具
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// 日期時間的文字格式（Script XML 與序列化共用）
        /// </summary>
        public const string DateTimeFormat = "yyyyMMdd-HHmmss";

        /// <summary>
        /// Starts at 17 and, for each value in order, multiplies by 31 and adds the value's hash,
        /// with null counting as 0. For a single int 1 the result is 17*31+1 = 528. Overflow wraps
        /// instead of throwing, and swapping two values usually changes the result.
        /// </summary>
        public static int GenerateHashCode(params object[] values)
        {
            int nHash = 17;
            foreach (var value in values)
                nHash = unchecked(nHash * 31 + (value == null ? 0 : value.GetHashCode()));
            return nHash;
        }

        public static void CreateDir(string sPath)
        {
            if (!Directory.Exists(sPath))
                Directory.CreateDirectory(sPath);
        }

        /// <summary>
        /// 確認檔案所在的目錄存在
        /// </summary>
        public static void CheckFilePath(string sFilePath)
        {
            // Backslashes become the platform separator so Windows-style paths also work
            // elsewhere; a bare file name has no directory part, so nothing is created.
            var sDir = Path.GetDirectoryName(sFilePath.Replace('\\', Path.DirectorySeparatorChar));
            if (!string.IsNullOrEmpty(sDir))
                CreateDir(sDir);
        }

        public static bool IsFileLocked(FileInfo file)
        {
            try
            {
                // Opens for read and write with no sharing; any IOException counts as locked.
                // FileNotFoundException also derives from IOException, so a missing file reports
                // true as well, while errors of other types such as access denial propagate.
                using (file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    return false;
            }
            catch (IOException)
            {
                return true;
            }
        }

        public static DateTime ParseFormatString(string sDateTime)
        {
            // Input must match DateTimeFormat exactly (four-digit year, month, day, a hyphen, then
            // 24-hour time with no separators), otherwise ParseExact throws FormatException.
            return DateTime.ParseExact(sDateTime, DateTimeFormat, CultureInfo.InvariantCulture);
        }

        public static string DateTimeToFormatString(this DateTime dateTime)
        {
            // The invariant culture keeps the digits and calendar the same whatever the machine's
            // regional settings are.
            return dateTime.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 以 JDEncryptUtil 加密 UTF-8 文字；無法加密（如 null）時傳回 null
        /// </summary>
        public static string EncryptMessageWithUTF8(string sMessage)
        {
            return CallEncryptUtil(JDEncryptUtil.EncryptMessageWithUTF8, sMessage);
        }

        /// <summary>
        /// 解密 EncryptMessageWithUTF8 的結果；無法解密時傳回 null
        /// </summary>
        public static string DecryptMessageWithUTF8(string sEncodedMsg)
        {
            return CallEncryptUtil(JDEncryptUtil.DecryptMessageWithUTF8, sEncodedMsg);
        }

        /// <summary>
        /// 解密舊版（非 UTF-8）加密的文字；無法解密時傳回 null
        /// </summary>
        public static string DecryptMessage(string sEncodedMsg)
        {
            return CallEncryptUtil(JDEncryptUtil.DecryptMessage, sEncodedMsg);
        }

        /// <summary>
        /// Matches the native calls' shape: a success flag, with the result buffer returned through
        /// the ref pointer.
        /// </summary>
        private delegate bool EncryptUtilCall(string sInput, ref IntPtr pResult);

        private static string CallEncryptUtil(EncryptUtilCall call, string sInput)
        {
            IntPtr pResult = IntPtr.Zero;
            // On failure the call gives back null and nothing is freed, since the pointer is
            // expected to hold no buffer.
            if (!call(sInput, ref pResult))
                return null;
            try
            {
                // Reads a zero-terminated ANSI string from the native buffer; the finally block
                // releases the buffer even if the copy throws.
                return Marshal.PtrToStringAnsi(pResult);
            }
            finally
            {
                JDEncryptUtil.FreeBuffer(pResult);
            }
        }

        public static class DirectoryHelper
        {
            /// <summary>
            /// 比較兩個路徑是否指向同一個目錄
            /// </summary>
            public static bool CompareDirectories(string sDir1, string sDir2)
            {
                // Both paths are made absolute and compared ignoring case, so "dir\sub\" and
                // "dir/sub" match when they resolve to the same place.
                return string.Equals(Normalize(sDir1), Normalize(sDir2), StringComparison.OrdinalIgnoreCase);
            }

            private static string Normalize(string sDir)
            {
                // Relative paths resolve against the current working directory; the trailing
                // separator is trimmed so a path with and without it compare equal.
                return Path.GetFullPath(sDir.Replace('\\', Path.DirectorySeparatorChar))
                    .TrimEnd(Path.DirectorySeparatorChar);
            }
        }

        /// <summary>
        /// 記錄一段工作所花的時間與結果
        /// </summary>
        public class TimeMeasureLogger : IDisposable
        {
            public enum Status { Info, Exception, Success, Failed }

            /// <summary>
            /// Timing starts when the logger is constructed, not when it is first used.
            /// </summary>
            private readonly Stopwatch m_stopwatch = Stopwatch.StartNew();
            private readonly string m_sName;
            private readonly List<object> m_items = new List<object>();
            /// <summary>
            /// Stays Info unless SetLogger changes it; the status picks the log level in Write.
            /// </summary>
            private Status m_status = Status.Info;

            public TimeMeasureLogger(string sName, params object[] args)
            {
                m_sName = sName;
                m_items.AddRange(args);
            }

            public Stopwatch GetStopwatch()
            {
                return m_stopwatch;
            }

            public void Add(params object[] args)
            {
                m_items.AddRange(args);
            }

            /// <summary>
            /// With bLogNow a line is written at once; Dispose still writes again with the final
            /// elapsed time and all items gathered so far.
            /// </summary>
            public void SetLogger(Status status, bool bLogNow, params object[] args)
            {
                m_status = status;
                m_items.AddRange(args);
                if (bLogNow)
                    Write();
            }

            public void Dispose()
            {
                // Stopping first keeps the reported time fixed at disposal.
                m_stopwatch.Stop();
                Write();
            }

            private void Write()
            {
                // A line reads "name [Status] 42ms item1 item2", items joined by single spaces in
                // the order they were added.
                var sText = string.Format("{0} [{1}] {2}ms {3}", m_sName, m_status, m_stopwatch.ElapsedMilliseconds, string.Join(" ", m_items));
                // Exception and Failed go to the error log; Info and Success go to the info log.
                if (m_status == Status.Exception || m_status == Status.Failed)
                    Logger.LogError(sText);
                else
                    Logger.LogInfo(sText);
            }
        }
    }
}
