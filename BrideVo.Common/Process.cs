/*
 * Runs external programs: g++ to compile script sources into DLLs or assembly listings, and
 * XSScriptRun.exe to run scripts. Creating a ProcessExecResult is what starts the process; it
 * captures stdout, stderr and the exit code and attaches itself to the process. CompileProcess
 * builds its command line from fixed compiler options, the source files in ReferenceFiles, the
 * extra Arguments it has collected and an optional stderr redirect. Each Compile or Generate
 * method fills those inputs and then calls Exec. Two post-run handlers write an XML failure log or
 * delete the temporary files, depending on the exit code.
 */
using System;
using DJLibrary.Log;
using System.IO;
using System.Xml;
using BrideVo.Script;
using static BrideVo.Util.Utils;

namespace BrideVo.Common
{
    /// <summary>
    /// 用于记录从命令行执行中反馈回来的信息
    /// </summary>
    public class ProcessExecResult
    {
        /// <summary>
        /// 退出代码
        /// </summary>
        public int ExitCode { get; protected set; }
        /// <summary>
        /// 标准错误输出
        /// </summary>
        public string StandardError { get; protected set; }
        /// <summary>
        /// 标准输出
        /// </summary>
        public string StandardOutput { get; protected set; }

        /// <summary>
        /// 以<see cref="ProcessBase"/>初始化执行结果
        /// </summary>
        /// <param name="p">命令行程序</param>
        public ProcessExecResult(ProcessBase p)
        {
            // CommandLine is evaluated here, once, so any argument added after this point does not
            // reach the launched process.
            p.StartInfo.Arguments = p.CommandLine;
            using (new TimeMeasureLogger("Execute", p.StartInfo.FileName, p.CommandLine))
            {
                p.Run();
                this.StandardError = p.StdErrorData;
                this.StandardOutput = p.StdOutputData;
                this.ExitCode = p.ExitCode;
            }

            // Links the result back to the process object so code holding the process can read it.
            p.ExecuteResult = this;
        }
    }


    /// <summary>
    /// 执行用户脚本进程 
    /// </summary>
    public class XSScriptRunProcess : ProcessBase
    {
        public XSScriptRunProcess()
        {
            StartInfo.FileName = "XSScriptRun.exe";
            // Puts the MinGW bin folder ahead of the existing PATH for the child process.
            // XSScriptRun.exe is named without a folder.
            StartInfo.EnvironmentVariables["path"] =
                $"{GlobalConfig.StartingDirectory}\\System\\XSSystem\\Build\\MinGW\\bin;{StartInfo.EnvironmentVariables["path"]}";
        }
    }


    /// <summary>
    /// 通过g++编译脚本
    /// </summary>
    public class GppProcess : ProcessBase
    {
        public GppProcess()
        {
            // g++ is started from its full path under the starting directory, and the same MinGW
            // bin folder is put first on PATH.
            StartInfo.FileName = $"{GlobalConfig.StartingDirectory}\\System\\XSSystem\\Build\\MinGW\\bin\\g++.exe";
            StartInfo.EnvironmentVariables["path"] =
                $"{GlobalConfig.StartingDirectory}\\System\\XSSystem\\Build\\MinGW\\bin;{StartInfo.EnvironmentVariables["path"]}";
        }
    }

    /// <summary>
    /// 用于编译各种脚本体的进程调用
    /// </summary>
    public class CompileProcess : GppProcess
    {
        /// <summary>
        /// 编译器参数
        /// </summary>
        public string Options => "-pipe -nostdinc -s" + " -m32" +
                                 " -O2 -w" + $" -fexec-charset={CultureSpecialization.GetCharSet(this.Lang)}";

        /// <summary>
        /// 预定义编译参数（应用DLL编译）
        /// </summary>
        public string Predefine => "-DDJSCRIPT_EXPORTS" + " -DNDEBUG";

        /// <summary>
        /// 链接库路径
        /// </summary>
        public string LibraryPath => $"-L{GlobalConfig.LibDir} -lXSScriptLib";

        /// <summary>
        /// 包含路径
        /// </summary>
        public string IncludePath => $"-I{GlobalConfig.IncDir} -include ScriptXS";

        /// <summary>
        /// 编译错误日志文件
        /// </summary>
        public string ErrorLog { get; set; }

        /// <summary>
        /// 参考文件列表
        /// </summary>
        public ReferenceFileCollection ReferenceFiles { get; set; }

        /// <summary>
        /// 编译的环境所使用的语言代号
        /// </summary>
        public string Lang { get; set; }

        /// <summary>
        /// 命令行参数
        /// </summary>
        public override string CommandLine
        {
            get
            {
                CmdArgumentCollection AllFiles = new CmdArgumentCollection();
                foreach (string p in this.ReferenceFiles.SourceFiles)
                {
                    AllFiles.Add(new CmdArgument(p));
                }

                // Order of parts: options, predefines, include path, quoted-or-plain source files,
                // library path, extra arguments and, only when ErrorLog is non-empty, a "2>file"
                // stderr redirect. An empty ErrorLog passes null instead.
                return this.ComposeCommandLine(this.Options, this.Predefine,
                    this.IncludePath
                    , AllFiles.CommandLine, this.LibraryPath,
                    this.Arguments.CommandLine
                    , string.IsNullOrEmpty(this.ErrorLog) ? null : $"2>{this.ErrorLog}");
            }
        }

        /// <summary>
        /// 当前用户的环境设定
        /// </summary>
        public GlobalConfig CurrentConfig { get; protected set; }


        /// <summary>
        /// 初始化编译进程
        /// </summary>
        /// <param name="config">运行环境</param>
        /// <param name="sLang">语言代号</param>
        public CompileProcess(GlobalConfig config, string sLang)
        {
            this.CurrentConfig = config;
            this.Lang = sLang;
            // An empty ErrorLog means no stderr redirect until GenerateCod sets one.
            this.ErrorLog = string.Empty;
            this.ReferenceFiles = new ReferenceFileCollection();
            this.Arguments = new CmdArgumentCollection();

            // On a non-zero exit, writes an XML summary to TempDir under the current work's
            // identifier, replacing any earlier file of that name. It holds the timing, the
            // executable, the arguments, the exit code and both output streams as CDATA.
            this.OnPostEvent += (sender, args) =>
            {
                if (this.ExitCode == 0)
                {
                    return;
                }
                using (var fs = new StreamWriter(GlobalConfig.TempDir + "\\" + this.CurrentConfig.CurrentWork.UniformResourceIdentifier + ".log"))
                {
                    var xmlDoc = new XmlDocument();
                    var summary = xmlDoc.AppendChild(xmlDoc.CreateElement("summary")) as XmlElement;
                    summary.SetAttribute("id", this.CurrentConfig.CurrentWork.UniformResourceIdentifier);
                    summary.SetAttribute("start-time", this.StartTime.ToString());
                    summary.SetAttribute("exit-time", this.ExitTime.ToString());
                    summary.SetAttribute("user-processor-time", this.UserProcessorTime.ToString());
                    summary.SetAttribute("total-processor-time", this.TotalProcessorTime.ToString());
                    summary.AppendChild(xmlDoc.CreateElement("path")).AppendChild(xmlDoc.CreateTextNode(this.StartInfo.FileName));
                    summary.AppendChild(xmlDoc.CreateElement("arguments")).AppendChild(xmlDoc.CreateTextNode(this.StartInfo.Arguments));
                    summary.AppendChild(xmlDoc.CreateElement("errorlevel")).AppendChild(xmlDoc.CreateTextNode(ExitCode.ToString()));
                    summary.AppendChild(xmlDoc.CreateElement("standard-output")).AppendChild(xmlDoc.CreateCDataSection(this.StdOutputData));
                    summary.AppendChild(xmlDoc.CreateElement("standard-error")).AppendChild(xmlDoc.CreateCDataSection(this.StdErrorData));
                    xmlDoc.Save(fs);
                }
            };

            // On a zero exit, and only when IsDeleteTmpFile is set, deletes every reference file.
            // A failed delete is logged and the loop goes on to the next file.
            this.OnPostEvent += (sender, args) =>
            {
                if (this.ExitCode != 0)
                    return;
                if (!GlobalConfig.IsDeleteTmpFile)
                    return;

                foreach (string file in this.ReferenceFiles)
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception p)
                    {
                        Logger.LogException(p);
                    }
            };
        }

        /// <summary>
        /// 执行编译
        /// </summary>
        /// <returns>执行编译的结果</returns>
        protected ProcessExecResult Exec()
        {
            return new ProcessExecResult(this);
        }

        /// <summary>
        /// 编译预置脚本基类
        /// </summary>
        /// <param name="sPresetName">脚本文件名（不带扩展名）</param>
        /// <param name="scriptType">脚本类型</param>
        /// <param name="ref_files">引用文件列表</param>
        /// <param name="sLang">语言代号</param>
        /// <returns>执行编译的结果</returns>
        public ProcessExecResult CompilePreset(string sPresetName, ScriptType scriptType, ReferenceFileCollection ref_files, string sLang)
        {
            // Replaces the whole ReferenceFiles collection, unlike GenerateCod, which appends to
            // it.
            this.ReferenceFiles = ref_files;

            // Example: UserID "u1" and type abbreviation "X" give "u1_X.dll". Language "cn" in any
            // letter case gives "u1_X_CN.dll" instead.
            string sDllPath = $"{CurrentConfig.UserDllDir}\\{CurrentConfig.UserID}_{ScriptTypeStr.GetScriptTypeAbbr(scriptType)}.dll";
            if (sLang.ToLower() == "cn")
                sDllPath = $"{CurrentConfig.UserDllDir}\\{CurrentConfig.UserID}_{ScriptTypeStr.GetScriptTypeAbbr(scriptType)}_{sLang.ToUpper()}.dll";

            // Arguments is never cleared, so calling a compile method twice on one instance adds a
            // second "-shared -o" pair.
            this.Arguments.Add(new CmdArgument("-shared -o",sDllPath));

            return Exec();
        }

        /// <summary>
        /// 编译脚本
        /// </summary>
        /// <param name="script">脚本文档</param>
        /// <param name="ref_files">引用文件列表</param>
        /// <returns>执行编译的结果</returns>
        public ProcessExecResult CompileScript(ScriptDoc script, ReferenceFileCollection ref_files)
        {
            this.ReferenceFiles = ref_files;

            // The path is wrapped in quotes so it stays one argument if UserDllDir contains
            // spaces.
            string sDllPath = $"\"{CurrentConfig.UserDllDir}\\{script.DLLName}\"";

            this.Arguments.Add(new CmdArgument("-shared -o",sDllPath));

            return Exec();
        }

        /// <summary>
        /// 编译DLL
        /// </summary>
        /// <param name="sOutputFile">用户DLL完全输出名</param>
        /// <param name="ref_files">引用文件列表</param>
        /// <returns>执行编译的结果</returns>
        public ProcessExecResult CompileShareDll(string sOutputFile, ReferenceFileCollection ref_files)
        {
            this.ReferenceFiles = ref_files;

            this.Arguments.Add(new CmdArgument("-shared -o",$"\"{sOutputFile}\""));

            return Exec();
        }

        /// <summary>
        /// 生成脚本汇编文件
        /// </summary>
        /// <param name="script">脚本文档</param>
        /// <param name="sPostfix">生成腳本代码的後綴，如果沒有則是空白</param>
        /// <returns>执行编译的结果</returns>
        public ProcessExecResult GenerateCod(ScriptDoc script, string sPostfix)
        {
            // Setting ErrorLog adds a "2>" redirect, so g++ errors go to Log/app.user.id.txt.
            this.ErrorLog = $"Log/{script.AppID}.{script.UserID}.{script.ID}.txt";

            string sRootPath = $"XS/Bin/User/{script.AppID}/{script.UserID}/Tmp";

            // Adds the API source and the script source to whatever ReferenceFiles already holds.
            this.ReferenceFiles.Add($"{sRootPath}/DJScriptAPI{sPostfix}.cpp");

            string ScriptName = $"{script.ClassName}{sPostfix}";
            this.ReferenceFiles.Add($"{sRootPath}/{ScriptName}.cpp");
            this.Arguments.Add(new CmdArgument("-include", $"{sRootPath}/{ScriptName}.h"));

            // Function scripts are named in the listing file by Name; every other type uses ID.
            string sLogicName = script.ID;
            if (((ScriptType) script.Scripttype).Is(ScriptType.Function))
            {
                sLogicName = script.Name;
            }

            this.Arguments.Add(new CmdArgument(
                $"-IXS/Bin/User/{script.AppID}/{script.UserID}/Tmp/"));

            // -Wa passes the listing options to the assembler, and the ">" sends the listing to a
            // .cod file. Example: app "A", user "U", type abbreviation "F" and a function named
            // "Fn" give XS/Bin/User/A/U/DLL/F_Fn.dll.cod.
            this.Arguments.Add(new CmdArgument($"-Wa,-a,-ad {sRootPath}/{ScriptName}.cpp" +
                                               $">XS/Bin/User/{script.AppID}/{script.UserID}/DLL/" +
                                               $"{ScriptTypeStr.GetScriptTypeAbbr((ScriptType) script.Scripttype)}_{sLogicName}.dll.cod"));
            return Exec();
        }
    }

    /// <summary>
    /// 根据不同的类型产生不同的进程对象
    /// </summary>
    public class ProcessFactory
    {
        /// <summary>
        /// 生成编译定制
        /// </summary>
        /// <param name="config">运行环境</param>
        /// <param name="sLang">语言代号</param>
        /// <returns></returns>
        public static CompileProcess CreateCompileProcess(GlobalConfig config, string sLang)
        {
            return new CompileProcess(config, sLang);
        }

        /// <summary>
        /// 运行脚本的进程调用
        /// </summary>
        /// <returns>用于运行脚本的进程</returns>
        public static XSScriptRunProcess CreateXSScriptRunProcess()
        {
            return new XSScriptRunProcess();
        }
    }
}
