/*
 * Runs an external program as a Process subclass. Run splits StartInfo.Arguments by Windows-style
 * quoting, removes '>file' and '2>file' redirections, re-quotes the remaining arguments for the
 * current platform, and then starts the program with both output streams captured. After the
 * program exits, the captured text is kept in StdOutputData and StdErrorData, written to the
 * redirect files if any were given, and OnPostEvent is raised. Run does not read Arguments or
 * CommandLine, so a caller must place the command line in StartInfo.Arguments first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace BrideVo.Common
{
    /// <summary>
    /// 执行命令行程序：命令行中的 "&gt;file"、"2&gt;file" 由本类转向到文件，
    /// 其余参数原样（含 Windows 路径的反斜线）交给程序
    /// </summary>
    public class ProcessBase : Process
    {
        /// <summary>
        /// 命令行参数集
        /// </summary>
        public CmdArgumentCollection Arguments { get; set; }

        /// <summary>
        /// 完整的命令行参数串
        /// </summary>
        public virtual string CommandLine => Arguments == null ? string.Empty : Arguments.CommandLine;

        public string StdOutputData { get; protected set; }
        public string StdErrorData { get; protected set; }

        /// <summary>
        /// 最近一次执行的结果
        /// </summary>
        public ProcessExecResult ExecuteResult { get; set; }

        /// <summary>
        /// 程序结束后触发
        /// </summary>
        public event EventHandler OnPostEvent;

        /// <summary>
        /// 以分隔符连接各部分，略过空的部分
        /// </summary>
        public string ComposeCommandLine(params string[] parts)
        {
            // Null or empty parts are dropped, e.g. ("a", "", "b") gives "a b" with the default
            // Separator.
            return string.Join(CmdArgument.Separator, parts.Where(p => !string.IsNullOrEmpty(p)).ToArray());
        }

        /// <summary>
        /// 执行 StartInfo.FileName 与 StartInfo.Arguments，等待结束并收集输出
        /// </summary>
        public void Run()
        {
            string sOutFile, sErrFile;
            // Redirect targets are taken out of the argument list here; the files are written only
            // after the program has exited.
            var args = SplitCommandLine(StartInfo.Arguments, out sOutFile, out sErrFile);
            var bUnix = Path.DirectorySeparatorChar == '/';
            if (bUnix)
                StartInfo.FileName = StartInfo.FileName.Replace('\\', '/');
            // Mono splits Arguments like a POSIX shell, where only single quotes keep '\' as is;
            // Windows reads "\\" before the closing quote as one '\', so trailing backslashes are doubled
            StartInfo.Arguments = string.Join(" ", args.Select(a => bUnix ? "'" + a.Replace("'", "'\\''") + "'" : "\"" + a + a.Substring(a.TrimEnd('\\').Length) + "\"").ToArray());
            // Shell execution must be off for the standard streams to be redirected.
            StartInfo.UseShellExecute = false;
            StartInfo.RedirectStandardOutput = true;
            StartInfo.RedirectStandardError = true;

            Start();
            // Stderr is read asynchronously while this thread reads stdout to the end, so a full
            // stderr pipe cannot stall the child while stdout is being drained.
            var errorTask = StandardError.ReadToEndAsync();
            StdOutputData = StandardOutput.ReadToEnd();
            StdErrorData = errorTask.Result;
            // Waiting here ensures the process has exited before the files are written and
            // OnPostEvent is raised.
            WaitForExit();

            if (sOutFile != null)
                File.WriteAllText(sOutFile, StdOutputData);
            if (sErrFile != null)
                File.WriteAllText(sErrFile, StdErrorData);

            OnPostEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// 以 Windows 的规则切分命令行（双引号包住空白，反斜线不转义），取出转向的文件
        /// </summary>
        private static List<string> SplitCommandLine(string sCommandLine, out string sOutFile, out string sErrFile)
        {
            var tokens = new List<string>();
            var redirects = new Dictionary<int, string>();
            var current = new StringBuilder();
            int nRedirect = 0;
            bool bQuoted = false, bToken = false;
            sOutFile = sErrFile = null;

            // Ends the current token. Text that follows a '>' goes to redirect slot 1 or 2, and
            // anything else becomes an argument; bToken lets a quoted empty "" still count as an
            // argument.
            Action flush = () =>
            {
                if (!bToken) return;
                if (nRedirect != 0)
                    redirects[nRedirect] = current.ToString();
                else
                    tokens.Add(current.ToString());
                current.Clear();
                bToken = false;
                nRedirect = 0;
            };

            foreach (char c in sCommandLine ?? string.Empty)
            {
                // Quote characters only toggle quoting and are not kept in the text; a backslash
                // is kept as a plain character.
                if (c == '"')
                {
                    bQuoted = !bQuoted;
                    bToken = true;
                }
                else if (!bQuoted && char.IsWhiteSpace(c))
                {
                    flush();
                }
                else if (!bQuoted && c == '>')
                {
                    // Only a token that is exactly "2" before '>' selects stderr. So 'run 2>e.txt'
                    // sends stderr to e.txt, while 'x2>o.txt' keeps x2 as an argument and sends
                    // stdout to o.txt.
                    var bStdErr = nRedirect == 0 && current.ToString() == "2";
                    if (bStdErr)
                    {
                        current.Clear();
                        bToken = false;
                    }
                    flush();
                    // The next token becomes the redirect target; flush resets this marker after
                    // storing it.
                    nRedirect = bStdErr ? 2 : 1;
                }
                else
                {
                    current.Append(c);
                    bToken = true;
                }
            }
            flush();

            // If a stream is redirected twice, the last target wins because flush overwrites the
            // slot; TryGetValue leaves null when no target was given.
            redirects.TryGetValue(1, out sOutFile);
            redirects.TryGetValue(2, out sErrFile);
            return tokens;
        }
    }
}
