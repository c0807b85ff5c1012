/*
 * Compiles every user script for one AppID/UserID pair on background threads, then writes a
 * version file once every node has been counted as done. Start launches OnWork, which gathers
 * script documents for each script type and gets a dependency build order from a helper thread. It
 * then hands each level of nodes to a PoolThread and recurses into their children. Cancellation is
 * the m_cancel flag: Stop sets it, wakes waiters and joins the worker, and the loops poll it
 * through IsCancel. Progress and messages go back to the owning form through its On* callbacks,
 * and OnCompileDone runs whether OnWork finishes, returns early or throws.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Configuration;

using DJLibrary.Log;
using BrideVo.Common;
using BrideVo.Util;
using BrideVo.Script;

using XQLynxCompile;

namespace ElteLioForm
{
    public class CompileUserScript
    {
        ElteLioForm m_owner;
        bool        m_cancel;
        UserInfo m_userinfo;
        /// <summary>
        /// Thread running OnWork; Stop joins it, so Start must have run before Stop is called.
        /// </summary>
        Thread      m_worker;

        /// <summary>
        /// Guards m_cancel and is also the monitor that OnWork waits on for the build order.
        /// </summary>
        object      m_mtx = new object();

        public CompileUserScript(ElteLioForm owner)
        {
            m_owner = owner;
        }
        public void Start()
        {
            lock (m_mtx)
            {
                // Clears any earlier cancel so a restarted worker does not exit at its first
                // IsCancel check.
                m_cancel = false;

                m_worker = new Thread( OnWork );
                m_worker.Start();
            }
        }
        bool IsCancel()
        {
            lock (m_mtx)
            {
                return m_cancel;
            }
        }
        void OnWork()
        {
            try
            {
                m_owner.OnInit(true);

	            // 載入AP Script設定檔
                string strApScriptCheckFilePath = string.Format(@"{0}\XS\\Bin\\User\\{1}\\{2}\\.version", GlobalConfig.StartingDirectory, m_userinfo.AppID, m_userinfo.UserID);

                Progress progress = new Progress();

                ScriptDocCollection scripts = new ScriptDocCollection();

                using (GlobalConfig config = GlobalConfig.GetConfig(m_userinfo.AppID, m_userinfo.UserID, null))
                {
                    m_owner.OnMessage("蒐集腳本 ...");

                    // Walks every ScriptType value; None is skipped, and types with no documents
                    // add nothing.
                    foreach (ScriptType type in Enum.GetValues(typeof(ScriptType)))
                    {
                        if (IsCancel())
                        {
                            return;
                        }

                        if (type.Is(ScriptType.None))
                        {
                            continue;
                        }

                        ScriptDocCollection docs = config.ScriptDocHelper.FindAllScriptDoc(config.AppID, config.UserID, string.Empty, (Int32)type);
                        if (docs.Any() == false)
                        {
                            continue;
                        }

                        if (type.Is(ScriptType.Indicator) && ConfigurationManager.AppSettings["CommentIndicatorSetTotalBar"] == "1")
                        {
                            // Matches a settotalbar(...); call with optional braces around it, so
                            // that the call can be rewritten wrapped in braces.
                            Regex regex = new Regex(
                                @"[{]?(settotalbar[ \t\r\n]*\([ \t\r\n]*([^;)]|[\r\n])+[ \t\r\n]*\)[ \t\r\n]*;)[}]?",
                                RegexOptions.IgnoreCase);

                            foreach (ScriptDoc script in docs)
                            {
                                string strXS = regex.Replace(script.XS, @"{$1}");
                                // The script is only changed when braces were added, e.g.
                                // "settotalbar(100);" (17 chars) becomes "{settotalbar(100);}"
                                // (19). An already braced call gives the same length and stays
                                // untouched.
                                if (strXS.Length > script.XS.Length)
                                {
                                    script.XS = strXS;
                                }
                            }
                        }

                        scripts.AddRange(docs);
                    }

                    if (scripts.Any())
                    {
                        m_owner.OnMessage("分析相依性 ...");
                        // The analysis dependent relationship
                        CompileNodeCollection build_order = null;

                        lock (m_mtx)
                        {
                            // Computes the build order on a separate thread so that Stop can wake
                            // this worker and abort the computation instead of waiting for it.
                            Thread worker_build_order = new Thread((o) =>
                            {
                                try
                                {
                                    CompileNodeCollection val = config.DependentGraphHelper.GetBuildOrderConcurrently(scripts);

                                    lock (m_mtx)
                                    {
                                        build_order = val;
                                        Monitor.Pulse(m_mtx);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex);
                                    // Setting m_cancel through Stop wakes the waiting worker,
                                    // which then returns at the next IsCancel check instead of
                                    // waiting forever for a result.
                                    Stop();
                                }
                            });

                            worker_build_order.Start();

                            // Wait releases m_mtx so the helper can take it to store its result.
                            // It wakes on the helper's Pulse or on Stop's PulseAll.
                            Monitor.Wait(m_mtx);

                            if (m_cancel)
                            {
                                worker_build_order.Abort();
                            }
                            else
                            {
                                worker_build_order.Join();
                            }
                        }


                        if (IsCancel())
                        {
                            return;
                        }

                        progress.Total = build_order.DeepCount;

                        m_owner.OnScriptCount(progress.Total);

                        // Compile Node
                        CompileNodes(build_order, config, progress);
                    }
                }

                // The version file is written only after a complete run. With no scripts at all,
                // Current and Total both stay 0, so the file is still written. A cancel that stops
                // after 5 of 8 nodes leaves 5 != 8 and skips it.
                if (progress.Current != progress.Total)
                {
                    return;
                }

                Utils.CheckFilePath(strApScriptCheckFilePath);

                // FileMode.Create truncates any older file. Program.Main reads this value back to
                // decide whether compiling can be skipped.
                using (BinaryWriter writer = new BinaryWriter(File.Open(strApScriptCheckFilePath, FileMode.Create)))
                {
                    writer.Write(GlobalConfig.ScriptVersion);
                }

                return;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                m_owner.OnCompileDone();
            }
        }
        /// <summary>
        /// Compiles a node after first recursing into all of its parents, so dependencies are
        /// handled before the script that needs them. Exceptions are logged rather than thrown, and
        /// the finally block always reports the name and marks the node done.
        /// </summary>
        void CompileNode(GlobalConfig config, CompileNode node)
        {
            try
            {
                node.OnStart();

                foreach (CompileNode parent in node.Parents)
                {
                    if (IsCancel())
                    {
                        return;
                    }
                    CompileNode(config, parent);
                }

                if (IsCancel())
                {
                    return;
                }

                // A parent already finished through another path is not compiled again.
                if (node.Done == false)
                {
                    ScriptCompiler compiler = new ScriptCompiler(config);
                    compiler.CompileUserScript(new ScriptCompiler.CompilerRequest(node.Script, true, "TW"));
                }

                return;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                m_owner.OnMessage(node.Script.Name);
                node.OnDone();
            }
        }
        /// <summary>
        /// Runs one level of the build order on a pool with one thread per processor, waits until
        /// every task of that level has finished or a cancel is seen, then recurses into each
        /// node's Childs. Levels therefore run one after another, and nodes within a level run
        /// concurrently.
        /// </summary>
        void CompileNodes(CompileNodeCollection nodes, GlobalConfig config, Progress progress)
        {
            if (IsCancel() || nodes.Any() == false)
            {
                return;
            }

            PoolThread pool = new PoolThread(Environment.ProcessorCount);

            object mtx = new object();
            // The lock is held while tasks are queued. A task that finishes early blocks at
            // lock(mtx) until Monitor.Wait releases it, so no Pulse is lost before the wait
            // begins.
            lock (mtx)
            {
                int pending = nodes.Count;

                foreach (CompileNode node in nodes)
                {
                    pool.AddTask(() =>
                    {
                        try
                        {
                            node.OnStart();

                            if (node.Done)
                            {
                                return;
                            }

                            // Compile
                            CompileNode(config, node);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogException(ex);
                        }
                        finally
                        {
                            // The index sent is the count before this task's increment, e.g. the
                            // first finished task reports 0.
                            m_owner.OnPerformStepScript(progress.Current, string.Format("{0}", node.Script.Name));

                            node.OnDone();

                            lock (mtx)
                            {
                                progress.Current++;
                                // Once m_cancel is set, every finishing task pulses, so the
                                // waiting loop notices a cancel at the next completion.
                                if (m_cancel || --pending <= 0)
                                {
                                    Monitor.Pulse(mtx);
                                }
                            }
                        }
                    });
                }

                while (!m_cancel && pending > 0)
                {
                    Monitor.Wait(mtx);
                }
            }

            // The pool is stopped only after the wait loop ends, and its threads are joined before
            // the next level starts.
            pool.Stop();

            foreach (CompileNode node in nodes)
            {
                if (IsCancel())
                {
                    return;
                }
                CompileNodes(node.Childs, config, progress);
            }
        }
        /// <summary>
        /// Sets m_cancel only once, since later calls return at once. PulseAll wakes a worker
        /// blocked waiting for the build order. The join then waits for OnWork to end. The worker
        /// only posts to the form with BeginInvoke, so this join does not wait on the UI thread.
        /// </summary>
        public void Stop()
        {
            lock (m_mtx)
            {
                if (m_cancel)
                {
                    return;
                }
                m_cancel = true;
                Monitor.PulseAll(m_mtx);
            }
            m_worker.Join();
        }
        public void SetUserInfo(UserInfo userinfo)
        {
            m_userinfo = userinfo;
        }
        /// <summary>
        /// Shared counters for one run; Current is incremented by pool tasks under CompileNodes'
        /// local lock.
        /// </summary>
        class Progress
        {
            public Int32 Current { get; set; }
            public Int32 Total { get; set; }

            public Progress()
            {
                Current = 0;
                Total = 0;
            }
        }
    }

    /// <summary>
    /// Fixed set of threads that take queued delegates in FIFO order until Stop. Tasks still queued
    /// when Stop is called are never run.
    /// </summary>
    class PoolThread
    {
        /// <summary>
        /// Represents a method.
        /// </summary>
        public delegate void TaskObject();

        private Boolean m_disposed = false;
        private Object m_mtx = new Object();

        private List<Thread> m_pool_threads = new List<Thread>();
        private Queue<TaskObject> m_jobs = new Queue<TaskObject>();

        public PoolThread(Int32 thread_num)
        {
            // Clamps the thread count to 1..32, e.g. 0 gives 1 and 64 gives 32.
            thread_num = (thread_num < 1) ? 1 : (thread_num > 32) ? 32 : thread_num;

            lock (m_mtx)
            {
                for (int i = 0; i < thread_num; i++)
                {
                    Thread thd = new Thread((o) =>
                    {
                        while (true)
                        {
                            TaskObject task = null;

                            lock (m_mtx)
                            {
                                // Sleeps until a job arrives or Stop sets m_disposed; the loop
                                // re-checks after each wake.
                                while (m_disposed == false && m_jobs.Any() == false)
                                {
                                    Monitor.Wait(m_mtx);
                                }

                                if (m_disposed == true)
                                {
                                    break;
                                }

                                task = m_jobs.Dequeue();
                            }
                            // Runs outside the lock so other threads can dequeue and run jobs at
                            // the same time.
                            task();
                        }
                    });
                    thd.Start();
                    m_pool_threads.Add(thd);
                }
            }
        }
        /// <summary>
        /// Add task to thread pool.
        /// </summary>
        /// <param name="job">Task.</param>
        public void AddTask(TaskObject job)
        {
            lock (m_mtx)
            {
                m_jobs.Enqueue(job);
                // Pulse wakes one idle thread per queued job.
                Monitor.Pulse(m_mtx);
            }
        }
        /// <summary>
        /// Stop all threads in pool.
        /// </summary>
        public void Stop()
        {
            lock (m_mtx)
            {
                if (m_disposed)
                {
                    return;
                }

                m_disposed = true;
                // Wakes every idle thread so each sees m_disposed and leaves its loop; threads
                // busy with a task stop after it finishes.
                Monitor.PulseAll(m_mtx);
            }
            foreach (Thread thd in m_pool_threads)
            {
                thd.Join();
            }
            m_pool_threads.Clear();
        }
    }
}
