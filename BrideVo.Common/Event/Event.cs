/*
 * Builds compile-time and script-deletion callbacks from XML configuration sections. CompileEvents
 * and ScriptEvents both implement IConfigurationSectionHandler: Create receives the section node,
 * and the private constructor reads its PreEvent and PostEvent children. Every SyncDLL element
 * under PostEvent that has a usable XSFolder attribute adds one handler to the PostEvent delegate.
 * That handler mirrors the user's DLL into the XSFolder tree: after a compile it copies or deletes
 * the DLL, and after a script is deleted it deletes the mirrored copy. EventBase gives each
 * derived type a shared static Empty instance made by its public parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using BrideVo.Script;
using static BrideVo.Util.Utils;
using DJLibrary.Log;

namespace BrideVo.Common.Event
{
    /// <summary>
    /// 描述一个可观察事件的状态
    /// </summary>
    public class EventBase<T>
        where T:new()
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        protected EventBase() { }
        /// <summary>
        /// 置空
        /// </summary>
        public static T Empty = new T();
    }


    /// <summary>
    /// 描述编译前和编译后的回调函数
    /// </summary>
    public class CompileEvents : EventBase<CompileEvents>, IConfigurationSectionHandler
    {
        /// <summary>
        /// 编译前回调函数
        /// </summary>
        public CompileCallback PreEvent;
        /// <summary>
        /// 编译后回调函数
        /// </summary>
        public CompileCallback PostEvent;

        /// <summary>
        /// 构建该对象时回调
        /// </summary>
        /// <param name="parent">父节点</param>
        /// <param name="configContext">配置内容</param>
        /// <param name="section">当前节点</param>
        /// <returns>该事件类型</returns>
        public object Create(object parent, object configContext, XmlNode section)
        {
            // The parent and configContext arguments are ignored; only the section node shapes the
            // handlers.
            return new CompileEvents(section);
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public CompileEvents() { }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="section">配置节点</param>
        private CompileEvents(XmlNode section)
        {
            // Parsing happens during construction, so every handler is already attached when
            // Create returns the object.
            this.HandlePreEvents(section);
            this.HandlePostEvents(section);
        }

        /// <summary>
        /// 处理编译前操作
        /// </summary>
        /// <param name="node">配置节点</param>
        private void HandlePreEvents(XmlNode node)
        {
            XmlNode child = node.SelectSingleNode("PreEvent");
        }

        /// <summary>
        /// 处理编译后操作
        /// </summary>
        /// <param name="node">配置节点</param>
        private void HandlePostEvents(XmlNode node)
        {
            // With no PostEvent child, no handler is added and PostEvent stays null.
            XmlNode child = node.SelectSingleNode("PostEvent");
            if (child == null)
                return;
            // Only element children are visited, so comments and text nodes inside PostEvent are
            // skipped; elements not named SyncDLL are ignored.
            foreach (XmlElement postEvent in child.ChildNodes.OfType<XmlElement>())
            {
                if (postEvent.Name.Equals("SyncDLL"))
                {
                    if (postEvent.HasAttribute("XSFolder"))
                    {
                        var dst_folder = postEvent.Attributes["XSFolder"].Value;
                        // No handler is added when the folder is empty or when
                        // DirectoryHelper.CompareDirectories matches it with the starting
                        // directory. This also makes the Last() call below safe, because the
                        // string is known to be non-empty.
                        if (!string.IsNullOrEmpty(dst_folder) && !DirectoryHelper.CompareDirectories(GlobalConfig.StartingDirectory, dst_folder))
                        {
                            // Forward slashes are changed to backslashes and one trailing
                            // backslash is removed. For example, "D:/Mirror/" becomes "D:\Mirror".
                            // That matters because the UserDllDir remainder appended later begins
                            // with its own separator.
                            dst_folder = dst_folder.Replace('/', '\\');
                            if (dst_folder.Last().Equals('\\'))
                                dst_folder = dst_folder.Remove(dst_folder.Length - 1);
                            // The lambda captures this iteration's dst_folder, so each SyncDLL
                            // element gets its own handler with its own target folder.
                            this.PostEvent += (GlobalConfig sender, object[] args) =>
                            {
                                // args[0] must be the ScriptDoc and args[1] the
                                // CompileExceptionGroup. Too few arguments, a null sender or a
                                // wrong type makes the handler return silently without doing
                                // anything.
                                if (args.Length < 2)
                                    return;
                                var config = sender;
                                if (config == null)
                                    return;
                                var doc = args[0] as ScriptDoc;
                                if (doc == null)
                                    return;
                                var ceg = args[1] as CompileExceptionGroup;
                                if (ceg == null)
                                    return;

                                using (var timeLogger = new TimeMeasureLogger("SyncDLL"))
                                {
                                    var srcFile = $"{config.UserDllDir}\\{doc.DLLName}";
                                    // The starting directory is removed from UserDllDir and the
                                    // remainder is placed under the mirror folder. Example:
                                    // StartingDirectory "C:\App", UserDllDir "C:\App\User\Dll",
                                    // mirror "D:\Mirror" and DLLName "a.dll" give
                                    // "D:\Mirror\User\Dll\a.dll".
                                    var dstFile = $"{dst_folder}{config.UserDllDir.Replace(GlobalConfig.StartingDirectory, string.Empty)}\\{doc.DLLName}";   
                                    timeLogger.SetLogger(TimeMeasureLogger.Status.Info, false, srcFile, dstFile);
                                    try
                                    {
                                        // A successful build overwrites the mirrored DLL. Any
                                        // other status deletes the mirrored copy, so the mirror
                                        // does not keep a DLL that the current build did not
                                        // produce.
                                        if (doc.CompileStatus == CompileStatus.OK)
                                        {
                                            timeLogger.SetLogger(TimeMeasureLogger.Status.Info, false,"Copy");
                                            CheckFilePath(dstFile);
                                            File.Copy(srcFile, dstFile, true);
                                        }
                                        else
                                        {
                                            timeLogger.SetLogger(TimeMeasureLogger.Status.Info, false, "Delete");
                                            if (File.Exists(dstFile))
                                                File.Delete(dstFile);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // A failed copy or delete changes an OK status to DLLError
                                        // and stores the message. A status that is already non-OK
                                        // is left as it is. In both cases a CompileException is
                                        // added to the group, so the caller sees the failure.
                                        timeLogger.SetLogger(TimeMeasureLogger.Status.Exception, false, e.Message);
                                        if (doc.CompileStatus == CompileStatus.OK)
                                        {
                                            doc.CompileStatus = CompileStatus.DLLError;
                                            doc.CompileMsg = e.Message;
                                        }
                                        ceg.Add(new CompileException(doc.Name, doc.ID, doc.Scripttype, -1, -1, e));
                                    }
                                }
                            };
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// 描述脚本删除前的操作和删除后的操作
    /// </summary>
    public class ScriptEvents : EventBase<ScriptEvents>, IConfigurationSectionHandler
    {
        /// <summary>
        /// 删除前回调函数
        /// </summary>
        public ScriptOperateCallback PreEvent;
        /// <summary>
        /// 删除后回调函数
        /// </summary>
        public ScriptOperateCallback PostEvent;

        /// <summary>
        /// 构建该对象时回调
        /// </summary>
        /// <param name="parent">父节点</param>
        /// <param name="configContext">配置内容</param>
        /// <param name="section">当前节点</param>
        /// <returns>该事件类型</returns>
        public object Create(object parent, object configContext, XmlNode section)
        {
            // The handlers added by the constructor come first; this one, which deletes the local
            // DLL, is appended after them.
            var p = new ScriptEvents(section);
            p.PostEvent += (GlobalConfig config, ScriptDoc script) =>
            {
                // Runs only for the User level. If FindScriptDocByGUID still finds a script with
                // the same app, user, ID and type, the DLL is treated as still in use and is kept.
                if (config.UserLevel != GlobalConfig.USERLEVEL.User)
                    return;
                if (config.ScriptDocHelper.FindScriptDocByGUID(script.AppID, script.UserID, string.Empty,
                        script.ID, script.Scripttype) != null)
                    return;

                // A failed delete is logged and not rethrown, so other handlers and the caller go
                // on.
                try
                {
                    File.Delete($"{config.UserDllDir}\\{script.DLLName}");
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
            };
            return p;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ScriptEvents() { }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="section">配置节点</param>
        private ScriptEvents(XmlNode section)
        {
            this.HandlePreEvents(section);
            this.HandlePostEvents(section);
        }

        /// <summary>
        /// 处理删除前操作
        /// </summary>
        /// <param name="node">配置节点</param>
        private void HandlePreEvents(XmlNode node)
        {
            XmlNode child = node.SelectSingleNode("PreEvent");
        }

        /// <summary>
        /// 处理删除后操作
        /// </summary>
        /// <param name="node">配置节点</param>
        private void HandlePostEvents(XmlNode node)
        {
            // Parses the configuration the same way CompileEvents does, but each handler only
            // removes the mirrored DLL.
            XmlNode child = node.SelectSingleNode("PostEvent");
            if (child == null)
                return;
            foreach (XmlElement postEvent in child.ChildNodes.OfType<XmlElement>())
            {
                if (postEvent.Name.Equals("SyncDLL"))
                {
                    if (postEvent.HasAttribute("XSFolder"))
                    {
                        var dst_folder = postEvent.Attributes["XSFolder"].Value;
                        if (!string.IsNullOrEmpty(dst_folder) && !DirectoryHelper.CompareDirectories(GlobalConfig.StartingDirectory, dst_folder))
                        {
                            dst_folder = dst_folder.Replace('/', '\\');
                            if (dst_folder.Last().Equals('\\'))
                                dst_folder = dst_folder.Remove(dst_folder.Length - 1);

                            this.PostEvent += (GlobalConfig config, ScriptDoc script) =>
                            {
                                // Uses the same level and still-exists checks as the local-delete
                                // handler in Create, so the mirror copy is removed only when the
                                // local one would be.
                                if (config.UserLevel != GlobalConfig.USERLEVEL.User)
                                    return;
                                if (config.ScriptDocHelper.FindScriptDocByGUID(script.AppID, script.UserID, string.Empty,
                                        script.ID, script.Scripttype) != null)
                                    return;

                                try
                                {
                                    // Builds the mirror path the same way as the SyncDLL handler
                                    // in CompileEvents. The existence check means a missing copy
                                    // is not treated as an error.
                                    var dstPath = $"{dst_folder}{config.UserDllDir.Replace(GlobalConfig.StartingDirectory, string.Empty)}\\{script.DLLName}";
                                    if (File.Exists(dstPath))
                                        File.Delete(dstPath);
                                }
                                catch (Exception e)
                                {
                                    Logger.LogException(e);
                                }
                            };
                        }
                    }
                }
            }
        }
    }
}
