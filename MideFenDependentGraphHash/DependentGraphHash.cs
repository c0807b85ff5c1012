/*
 * Builds a dependency graph of scripts, keyed by script ID, where each node lists the IDs of the
 * functions that ParseHelper reports the script calls. The graph is used to reject cycles, to
 * produce a build order with dependencies first, and to report which dependencies of a script need
 * recompiling. The graph and the function map are static, so every instance shares them, and each
 * BuildDependentGraph call replaces them. AddScript, DeleteScript and UpdateScript throw until a
 * graph exists, while GetBuildOrder and GetDependentScript build one first and then walk it with
 * GetFuncDFS, whose Visit flags stay on the nodes between walks. Store lookups use the preset's
 * parsed ID as the group when the user ID is a preset, and an empty group otherwise.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using XQScriptParser;
using XQScriptStore;
using BrideVo.Common;
using BrideVo.Script;

namespace MideFenDependentGraphHash
{
    /// <summary>
    /// 依存関係グラフ
    /// </summary>
    public class DependentGraphHash : IDependentGraph
    {
        /// <summary>
        /// Shared by all instances and read by FuncNode.IsTherePathTo; keys are script IDs, and
        /// edges may name IDs that have no key, which every walk skips.
        /// </summary>
        private static Dictionary<string, FuncNode> m_graph;
        /// <summary>
        /// Created lazily by Parse and cleared on each rebuild, so the next parse starts with a
        /// fresh map.
        /// </summary>
        private static FuncDocMapImp m_funcMap;
        private GlobalConfig m_config;
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="config">コンフィグ</param>
        public DependentGraphHash(GlobalConfig config)
        {
            m_config = config;
        }

        #region IDependentGraphクラスのメソッド
        /// <summary>
        /// スクリプト一覧から、依存関係グラフを構築する
        /// </summary>
        /// <param name="scripts">スクリプト一覧</param>
        public void BuildDependentGraph(ScriptDocCollection scripts)
        {
            // Replacing the static graph discards nodes added by earlier AddScript calls and all
            // Visit flags.
            m_graph = new Dictionary<string, FuncNode>();
            m_funcMap = null;
            double fParseTotalTime = 0;
            foreach (ScriptDoc script in scripts)
            {
                FuncNode fn = new FuncNode(script.ID);

                Stopwatch parseTimer = new Stopwatch();
                parseTimer.Reset();
                parseTimer.Start();
                // On failure Parse throws ScanException or a wrapped exception, which ends the
                // build and leaves the partly filled graph in place.
                fn.ListDependentFunc = this.Parse(script);
                parseTimer.Stop();
                // Adds whole milliseconds per script, giving the total that is logged after the
                // loop.
                fParseTotalTime += parseTimer.ElapsedMilliseconds;

                DJLibrary.Log.Logger.LogInfo("Parse {0} with {1} ms", script.Name, parseTimer.ElapsedMilliseconds.ToString());
                
                // Dictionary.Add throws if two scripts in the collection share an ID.
                m_graph.Add(script.ID, fn);
            }
            DJLibrary.Log.Logger.LogInfo("Parse all script with {0} ms", fParseTotalTime.ToString());
            //サイクルがないかを確認する
            List<string> badFuncList = new List<string>();
            // Every node is checked rather than stopping at the first cycle, so the exception
            // message lists all offending IDs joined by commas.
            foreach (KeyValuePair<string, FuncNode> fnPair in m_graph)
            {
                if (CheckCycle(fnPair.Key))
                {
                    badFuncList.Add(fnPair.Key);
                }
            }

            if (badFuncList.Count > 0)
            {
                throw new CyclicException(string.Join(",", badFuncList.ToArray()));
            }
        }

        /// <summary>
        /// ビルド順序を取得する（依存先が先）
        /// </summary>
        /// <param name="scripts"></param>
        /// <returns></returns>
        public ScriptDocCollection GetBuildOrder(ScriptDocCollection scripts)
        {
            BuildDependentGraph(scripts);

            ScriptDocCollection order = new ScriptDocCollection();
            foreach (ScriptDoc script in scripts)
            {
                List<string> listID = new List<string>();
                // This is a post-order walk, so dependencies land in listID before their callers,
                // and nodes marked Visit by an earlier script in this loop are skipped because
                // they are already in order. Example: with A calling B, B calling C, and scripts
                // [A,B,C], A yields [C,B] plus A, so order becomes C,B,A; B then yields only
                // itself, which is already present.
                GetFuncDFS(script.ID, ref listID);
                listID.Add(script.ID);
                // Maps IDs back to documents of the input collection and appends only those not
                // yet placed, so each script appears once.
                foreach (ScriptDoc sd in listID.Select(strID => scripts.Find(x => x.ID == strID)).Where(sd => !order.Contains(sd)))
                    order.Add(sd);

                // 依存先に、呼び出し元を登録する
                foreach (string strID in m_graph[script.ID].ListDependentFunc)
                    scripts.Find(x => x.ID == strID)?.RefByFunctions.Add(script);
            }
            return order;
        }

        /// <summary>
        /// 並行ビルドの順序を取得する
        /// </summary>
        public CompileNodeCollection GetBuildOrderConcurrently(ScriptDocCollection scripts)
        {
            CompileNodeCollection build_order = new CompileNodeCollection();
            foreach (var script in GetBuildOrder(scripts))
            {
                // Each script is handed over in dependencies-first order together with the single
                // build_order collection that is returned afterwards.
                ZalroVik.DependentGraphParse.BuildOrderConcurrently(script, script, build_order);
            }
            return build_order;
        }

        /// <summary>
        /// 指定したスクリプトの関連スクリプトのグローバルIDを取得する
        /// </summary>
        /// <param name="script">親スクリプト</param>
        /// <returns>関連スクリプトのグローバルIDとダーティフラグの辞書</returns>
        public Dictionary<string, bool> GetDependentScript(ScriptDoc script)
        {
            // このスクリプトと、その従属関数（間接のものも）でグラフを構築する
            BuildDependentGraph(new ScriptDocCollection(script));
            // The work list is seeded with the direct callees, and the loop appends the callees of
            // every newly added script, so it grows until the whole transitive set has been
            // loaded.
            List<string> listID = new List<string>(m_graph[script.ID].ListDependentFunc);
            for (int i = 0; i < listID.Count; i++)
            {
                // IDs already in the graph give null and are skipped, which keeps the list from
                // growing forever on repeated IDs or cycles; a null store lookup is skipped the
                // same way.
                ScriptDoc fnc = m_graph.ContainsKey(listID[i]) ? null : FindFuncDoc(script, listID[i]);
                if (fnc != null)
                {
                    // AddScript parses the fetched function and throws CyclicException as soon as
                    // that function closes a cycle.
                    AddScript(fnc);
                    listID.AddRange(m_graph[fnc.ID].ListDependentFunc);
                }
            }

            if (CheckCycle(script.ID))
            {
                throw new CyclicException(script.ID);
            }

            List<string> dependentFuncList = new List<string>();
            // Collects every transitive dependency that has a node, deepest first; the root itself
            // is not included.
            GetFuncDFS(script.ID, ref dependentFuncList);

            Dictionary<string, bool> dirtyFlags = new Dictionary<string,bool>();

            ScriptDoc scriptDoc;
            foreach (string strID in dependentFuncList)
            {
                // Clears the flag that GetFuncDFS just set, so a later walk over this graph visits
                // the node again.
                m_graph[strID].Visit = false;
                scriptDoc = null;
                if (m_config.Preset.IsPreset(script.UserID))
                {
                    //runtime
                    scriptDoc = m_config.ScriptDocHelper.FindScriptDocByGUID(
                        script.AppID,
                        script.UserID,
                        m_config.Preset.ParseToID(script.UserID),
                        strID,
                        (int)ScriptType.Function);
                }
                else
                {
                    //design
                    scriptDoc = m_config.ScriptDocHelper.FindScriptDocByGUID(
                        script.AppID,
                        script.UserID,
                        string.Empty,
                        strID,
                        (int)ScriptType.Function);
                }

                // GetFuncDFS adds each ID at most once, so Add never meets a duplicate key here.
                dirtyFlags.Add(strID, IsScriptDirty(scriptDoc));
            }
            return dirtyFlags;
        }

        /// <summary>
        /// スクリプトを依存関係グラフに追加する
        /// </summary>
        /// <param name="script">スクリプト</param>
        public void AddScript(ScriptDoc script)
        {
            // Precondition: BuildDependentGraph or one of the methods that call it must have run
            // first.
            if (m_graph == null)
            {
                throw new Exception("Should build Dependent Graph first.");
            }

            try
            {
                // An ID that is already present is not parsed again; UpdateScript is the path that
                // refreshes its callees.
                if (!m_graph.ContainsKey(script.ID))
                {
                    FuncNode fn = new FuncNode(script.ID);
                    fn.ListDependentFunc = this.Parse(script);
                    m_graph.Add(script.ID, fn);
                }
                    
                // Runs even when the node already existed.
                if (CheckCycle(script.ID))
                {
                    throw new CyclicException(script.ID);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        /// <summary>
        /// 依存関係グラフからスクリプトを削除する
        /// </summary>
        /// <param name="script">スクリプト</param>
        public void DeleteScript(ScriptDoc script)
        {
            if (m_graph == null)
            {
                throw new Exception("Should build Dependent Graph first.");
            }

            // Only the node is removed, and other nodes may still list this ID; walks then treat
            // it as a leaf because they skip IDs without a key.
            if (m_graph.ContainsKey(script.ID))
            {
                m_graph.Remove(script.ID);
            }
        }

        /// <summary>
        /// 依存関係グラフを更新する
        /// </summary>
        /// <param name="script">スクリプト</param>
        public void UpdateScript(ScriptDoc script)
        {
            if (m_graph == null)
            {
                throw new Exception("Should build Dependent Graph first.");
            }

            try
            {
                // Scripts that are not yet in the graph are ignored rather than added.
                if (m_graph.ContainsKey(script.ID))
                {
                    List<string> listFunc = this.Parse(script);
                    // The new list is stored before the cycle check, so the node still holds it
                    // when CyclicException is thrown.
                    m_graph[script.ID].ListDependentFunc = listFunc;
                    if (CheckCycle(script.ID))
                    {
                        throw new CyclicException(script.ID);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        /// <summary>
        /// スクリプトヘルパーをロードする
        /// </summary>
        /// <param name="sAssembly">アセンブリ名</param>
        /// <param name="sType">ヘルパークラス・タイプ</param>
        /// <returns>スクリプトヘルパー</returns>
        protected static IScriptDocHelper LoadScriptDocHelper(string sAssembly, string sType)
        {
            //load the assembly
            Assembly assembly = Assembly.Load(sAssembly);

            //create an instance of Service
            Type type = assembly.GetType(sType);
            // Activator needs a public parameterless constructor; if Assembly.GetType finds no
            // such type it returns null and CreateInstance throws ArgumentNullException.
            object instance = Activator.CreateInstance(type);
            // as yields null when the created object does not implement IScriptDocHelper.
            return instance as IScriptDocHelper;
        }

        /// <summary>
        /// スクリプト中の関数リストを取得する
        /// </summary>
        /// <param name="script">スクリプト</param>
        /// <returns>関数リスト</returns>
        protected List<string> Parse(ScriptDoc script)
        {
            // Lazily created once and then reused by every parse until the next
            // BuildDependentGraph.
            if (m_funcMap == null)
            {
                m_funcMap = new FuncDocMapImp(m_config);
            }

            ScriptDocCollection llFuncs = null;
            
            try
            {
                llFuncs = new ParseHelper(m_config).ParseToGetFuncList(script, m_funcMap, true);
            }
            catch (ELException e)
            {
                // コンパイルの時にエラーが発生した場合は、LastCompileTimeを更新する
                script.LastCompileTime = DateTime.Parse(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff"));
                // Together with the timestamp above, which goes through a millisecond-precision
                // string and so loses sub-millisecond ticks, the error state is recorded on the
                // script and saved below before the scan error is raised.
                script.CompileStatus = CompileStatus.Error;
                string innerMsg = "";
                if (e.InnerException != null)
                {
                    innerMsg = e.InnerException.Message;
                }
                else
                {
                    innerMsg = e.Message;
                }

                script.CompileMsg = string.Format("{0} At Line:[{1}] Pos:[{2}]", innerMsg, e.SrcLineNumber, e.SrcPosition);

                //runtime script or design script
                if (m_config.Preset.IsPreset(script.UserID))
                {
                    // Saves the error state under the preset group; the else branch uses an empty
                    // group for design scripts.
                    m_config.ScriptDocHelper.UpdateScript(
                        script.AppID,
                        script.UserID,
                        m_config.Preset.ParseToID(script.UserID),
                        script);
                }
                else
                {
                    m_config.ScriptDocHelper.UpdateScript(
                        script.AppID,
                        script.UserID,
                        String.Empty,
                        script);
                }

                // It is thrown from inside a catch clause, so the sibling catch (Exception) does
                // not wrap it and callers see ScanException directly.
                throw new ScanException(
                    script.Name,
                    script.ID,
                    script.Scripttype,
                    e.SrcLineNumber,
                    e.SrcPosition,
                    innerMsg);
            }
            catch (Exception e)
            {
                // Any other parse failure is wrapped with the script name, and the original is
                // kept as InnerException.
                throw new Exception(string.Format("Parse \"{0}\" with exception : {1}", script.Name, e.Message), e);
            }

            List<string> listID = new List<string>();
            // The order and any duplicates of the returned collection are kept as they are.
            foreach (ScriptDoc so in llFuncs)
            {
                listID.Add(so.ID);
            }

            return listID;
        }
        
        /// <summary>
        /// DFSで、従属関数を昇順番にリストアップする
        /// </summary>
        /// <param name="strScriptGUID">スクリプトのグローバルID</param>
        /// <param name="listFunc">関数リスト</param>
        protected static void GetFuncDFS(string strScriptGUID, ref List<string> listFunc)
        {
            //グローバルIDがグラフに存在しなければ、ここは子供がないファンクションです
            if (!m_graph.ContainsKey(strScriptGUID))
            {
                // With no node there are no known callees to follow.
                return;
            }

            foreach (string globalID in m_graph[strScriptGUID].ListDependentFunc)
            {
                // Callees without a key are never added to the list.
                if (m_graph.ContainsKey(globalID))
                {
                    FuncNode fn = m_graph[globalID];
                    if (!fn.Visit)
                    {
                        //funcのchildに行く
                        GetFuncDFS(globalID, ref listFunc);
                        //まず函数をリストにつく
                        listFunc.Add(globalID);
                        // The flag is set only after the node's subtree has been listed and is
                        // never cleared here, so callers must reset it or rebuild the graph before
                        // another independent walk.
                        fn.Visit = true;
                    }
                }
            }
        }
        
        /// <summary>
        /// ある関数が、従属関数にサイクルがないかチェックする
        /// </summary>
        /// <param name="strGUID">スクリプトのグローバルID</param>
        /// <returns>true:検知あり、false:ない</returns>
        protected static bool CheckCycle(string strGUID)
        {
            bool ret = false;

            if (!m_graph.ContainsKey(strGUID))
            {
                return ret;
            }

            foreach (string strId in m_graph[strGUID].ListDependentFunc)
            {
                if (m_graph.ContainsKey(strId))
                {
                    // A child that can reach strGUID closes a cycle through it. Otherwise the
                    // recursion checks the child's own subtree, so a cycle that is reachable from
                    // strGUID but does not contain it, such as A→B→C→B, is still reported when
                    // CheckCycle(B) finds that C leads back to B.
                    ret = m_graph[strId].IsTherePathTo(strGUID) || CheckCycle(strId);
                }

                // Stops at the first cycle; a child without a key leaves ret unchanged.
                if (ret)
                {
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// ScriptStore側から、指定したスクリプトが、dirtyかどうかを取得
        /// </summary>
        /// <param name="script">スクリプト</param>
        /// <returns></returns>
        protected bool IsScriptDirty(ScriptDoc script)
        {
            // アップデートタイムが、最後のコンパイル時間よりもあとであれば、ダーティにする
            if (script.UpdateTime > script.LastCompileOKTime)
            {
                // Example: UpdateTime 10:05 and LastCompileOKTime 10:00 make the script dirty
                // without any look at its callees.
                return true;
            }

            // The graph must hold a node for this script, otherwise the indexer throws
            // KeyNotFoundException.
            List<string> listDependentID = m_graph[script.ID].ListDependentFunc;

            ScriptDoc sd;
            foreach (string strID in listDependentID)
            {
                sd = null;
                if (m_config.Preset.IsPreset(script.UserID))
                {
                    //runtime
                    sd = m_config.ScriptDocHelper.FindScriptDocByGUID(
                        script.AppID,
                        script.UserID,
                        m_config.Preset.ParseToID(script.UserID),
                        strID,
                        (int)ScriptType.Function);
                }
                else
                {
                    //design
                    sd = m_config.ScriptDocHelper.FindScriptDocByGUID(
                        script.AppID,
                        script.UserID,
                        string.Empty,
                        strID,
                        (int)ScriptType.Function);
                } 

                // Recursion goes through the store copy of each callee, so a script is dirty when
                // any transitive dependency was updated after its last successful compile; it ends
                // because cycles were rejected before.
                if (IsScriptDirty(sd))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 関数スクリプトをストアから取得する（ランタイムはプリセット、デザインはユーザー）
        /// </summary>
        protected ScriptDoc FindFuncDoc(ScriptDoc script, string strID)
        {
            // Uses the same group rule as the inline lookups: preset users get the preset's parsed
            // ID, design users an empty group.
            string strGroup = m_config.Preset.IsPreset(script.UserID) ? m_config.Preset.ParseToID(script.UserID) : string.Empty;
            return m_config.ScriptDocHelper.FindScriptDocByGUID(script.AppID, script.UserID, strGroup, strID, (int)ScriptType.Function);
        }

        /// <summary>
        /// 依存関係グラフの1コードクラス
        /// </summary>
        protected class FuncNode
        {
            /// <summary>
            /// 関数名
            /// </summary>
            public string ID { get; set; }

            /// <summary>
            /// 従属関数リスト
            /// </summary>
            public List<string> ListDependentFunc { get; set; }

            /// <summary>
            /// ビジテッドフラグ（子供から順番に、フラグを確認して、でフラグのみ入れる
            /// </summary>
            public bool Visit { get; set; }
            
            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="strGUID">スクリプトのグローバルID</param>
            public FuncNode(string strGUID)
            {
                this.ID = strGUID;
                // Nodes start unvisited, and only GetFuncDFS sets the flag.
                this.Visit = false;
            }

            /// <summary>
            /// 従属関数の中に、ある関数が存在するかを探す
            /// </summary>
            /// <param name="parentGUID">スクリプトのグローバルID</param>
            /// <returns>ある:true、ない:false</returns>
            public bool IsTherePathTo(string parentGUID)
            {
                // A fresh visited set for each query keeps shared sub-dependencies from being
                // explored twice within it.
                return IsTherePathTo(parentGUID, new HashSet<string>());
            }

            private bool IsTherePathTo(string parentGUID, HashSet<string> visited)
            {
                foreach (string childGUID in ListDependentFunc)
                {
                    if (childGUID == parentGUID)
                    {
                        return true;
                    }
                    // visited.Add returns false for an ID seen earlier, which both prunes repeated
                    // branches and keeps the search from looping on cycles that do not contain
                    // parentGUID.
                    if (visited.Add(childGUID) && DependentGraphHash.m_graph.ContainsKey(childGUID)
                        && DependentGraphHash.m_graph[childGUID].IsTherePathTo(parentGUID, visited))
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }

    /// <summary>
    /// 独自例外クラス
    /// </summary>
    class CyclicException : Exception
    {
        public string ErrorCode { get; set; }

        public CyclicException(string strScriptID)
            : base(FormatExceptionMsg(strScriptID))
        {
            // Message and ErrorCode hold the same text, for example "Detect cycle in a,b" when
            // BuildDependentGraph passes several IDs.
            this.ErrorCode = FormatExceptionMsg(strScriptID);
        }
        
        /// <summary>
        /// エラーメッセージを整形
        /// </summary>
        /// <param name="strScriptID">スクリプトのグローバルID</param>
        /// <returns>エラーメッセージ</returns>
        private static String FormatExceptionMsg(string strScriptID)
        {
            return String.Format("Detect cycle in {0}", strScriptID);
        }
    }
}
