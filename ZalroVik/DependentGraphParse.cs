/*
 * Works out compile dependencies between scripts by parsing each one for the functions it calls,
 * then orders them so that dependencies come first. ParseUsedFunctions walks the call graph
 * depth-first. It fills each script's UsedFunctions and RefByFunctions and appends finished
 * scripts to m_cache, while m_path holds the chain being walked so that a repeat raises
 * CyclicException. GetBuildOrder returns that list, and GetBuildOrderConcurrently turns it into
 * CompileNode links from each script to the scripts that use it. Both fields are reset at the
 * start of each public walk and are shared by every call on the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVo.Common;
using BrideVo.Script;
using BrideVo.Util;
using XQScriptParser;
using XQScriptStore;

namespace ZalroVik
{
    public class DependentGraphParse : IDependentGraph
    {
        private BrideVo.Common.GlobalConfig m_config;
        /// <summary>
        /// Scripts whose dependencies have been fully walked, in completion order; it serves as the
        /// visited set and as the returned build order.
        /// </summary>
        ScriptDocCollection m_cache;
        /// <summary>
        /// Scripts on the current recursion chain, used only to detect cycles; a finished walk
        /// removes everything it added.
        /// </summary>
        ScriptDocCollection m_path = new ScriptDocCollection();

        public DependentGraphParse(GlobalConfig config)
        {
            m_config = config;
        }

        /// <summary>
        /// Example: if A uses B and B uses C, the result is C, B, A, because a script is appended
        /// only after everything it uses.
        /// </summary>
        public ScriptDocCollection GetBuildOrder(ScriptDocCollection scripts)
        {            
            var funcMap = new FuncDocMapImp(m_config);
            // The given scripts are registered in the function map before parsing, so calls among
            // them can resolve to one another.
            funcMap.AddFunc(scripts);

            m_cache = new ScriptDocCollection();
            m_path.Clear();
            foreach(var script in scripts)
            {                
                ParseUsedFunctions(script, script, true, funcMap);
            }
            return m_cache;
        }

        public CompileNodeCollection GetBuildOrderConcurrently(ScriptDocCollection scripts)
        {
            CompileNodeCollection build_order = new CompileNodeCollection();
            foreach (var script in GetBuildOrder(scripts))
            {
                // Children of a node are the scripts that reference it, taken from the
                // RefByFunctions lists filled by the walk, so edges run from a dependency to its
                // dependents.
                BuildOrderConcurrently(script, script, build_order);
            }
            return build_order;
        
        }

        public Dictionary<string, bool> GetDependentScript(ScriptDoc script)
        {
            using(new Utils.TimeMeasureLogger("GetDependentScript", script))
            {
                // Unlike GetBuildOrder, no scripts are added to this function map before parsing.
                var funcMap = new FuncDocMapImp(m_config);

                m_cache = new ScriptDocCollection();
                m_path.Clear();
                ParseUsedFunctions(script, script, true, funcMap);

                Dictionary<string, bool> mapFunc = new Dictionary<string, bool>();
                // The root script itself is not put in the map, only the functions reachable
                // through UsedFunctions.
                Traverse(ref mapFunc, script);
                return mapFunc;            
            }

        }

        public static void BuildOrderConcurrently(ScriptDoc callee, ScriptDoc caller, CompileNodeCollection build_order)
        {
            // Nodes are matched with Script.Equals, so a script is found by equality rather than
            // by reference.
            var parent = build_order.Find(x => x.Script.Equals(caller));
            if (parent == null)
            {
                parent = new CompileNode(caller);
                build_order.Add(parent);
            }            
                                                           
            foreach(var next_script in caller.RefByFunctions)
            {                
                var node = build_order.Find(x => x.Script.Equals(next_script));                
                // A dependent with no node yet gets one under parent, and the recursion continues
                // from that dependent. A dependent that already has a node is linked without
                // recursing again.
                if (node == null)
                {
                    node = new CompileNode(next_script);
                    parent.Childs.Add(node);

                    BuildOrderConcurrently(caller, next_script, build_order);
                }
                else
                {
                    parent.Childs.Add(node);
                }
                // Links run both ways: parent lists the dependent as a child, and the dependent
                // lists parent among its Parents.
                node.Parents.Add(parent);                
            }
        }

        protected void Traverse(ref Dictionary<string, bool> mapFunc, ScriptDoc script)
        {
            // Post-order: a function's own dependencies are recorded before it, and a function
            // reached by several routes keeps its first entry. There is no cycle check here.
            foreach (var uf in script.UsedFunctions)
            {
                Traverse(ref mapFunc, uf);
                if (!mapFunc.ContainsKey(uf.ID))
                {
                    mapFunc.Add(uf.ID, uf.IsDirty());
                }
            }
        }

        protected void ParseUsedFunctions(ScriptDoc callee, ScriptDoc caller, bool bUseShareGrammar, FuncDocMap funcMap)
        {
            // Finished scripts are skipped, so a shared dependency is parsed once per walk.
            if (m_cache.Contains(callee)) { return; }
            // Example: with path [A, B] and callee A, the message chain is "A->B->A".
            if (m_path.Contains(callee))
            {
                throw new CyclicException(callee.Name, string.Join("->", m_path.Select(s => s.Name).ToArray()) + "->" + callee.Name);
            }
            callee.UsedFunctions = Parse(callee, bUseShareGrammar, funcMap);
            // This also catches a top-level script that uses itself, since caller equals callee
            // there.
            if (callee.UsedFunctions.Contains(caller))
            {
                throw new CyclicException(callee.Name, caller.Name);                
            }

            m_path.Add(callee);
            foreach (var func in callee.UsedFunctions)
            {
                // The reverse edge is recorded before recursing; BuildOrderConcurrently reads it
                // later.
                func.RefByFunctions.Add(callee);
                ParseUsedFunctions(func, callee, bUseShareGrammar, funcMap);
            }
            // Popping only after all children finish is what puts dependencies ahead of their
            // users in m_cache.
            m_path.Remove(callee);
            m_cache.Add(callee);
        }

        protected ScriptDocCollection GetCallFuncFromDB(ScriptDoc script)
        {
            ScriptDocCollection ret = new ScriptDocCollection();
            // Each name is looked up in this walk's cache, then in the script's app and user
            // scope, then in each preset in turn until one matches. Whatever the lookup returns is
            // added.
            foreach (var uf in script.UserFunctionList)
            {
                var item = m_cache.FindByName(uf.Name);
                if (item == null)
                {
                    item = m_config.ScriptDocHelper.FindScriptDocByName(script.AppID, script.UserID, 
                                                                    string.Empty, uf.Name, (int)ScriptDocHelper.FindOption.BothUserCommon);
                }

                if (item == null)
                {
                    foreach (var strPresetID in m_config.Preset.GetIDList)
                    {
                        item = m_config.ScriptDocHelper.FindScriptDocByName(string.Empty, string.Empty,
                                    strPresetID, uf.Name, (int)ScriptDocHelper.FindOption.BothUserCommon);
                        if (item != null) { break; }
                    }
                }                                
                ret.Add(item);
            }
            return ret;
        }

        protected ScriptDocCollection Parse(ScriptDoc script, bool bUseShareGrammar, FuncDocMap funcMap)
        {
            try
            {
                // Any parse exception yields an empty collection, so that script counts as having
                // no dependencies.
                return new ParseHelper(m_config).ParseToGetFuncList(script, funcMap, bUseShareGrammar);
            }
            catch (Exception)
            {
                return new ScriptDocCollection();
            }
            
        }        
    }

    internal class CyclicException : Exception
    {
         public string ErrorCode { get; set; }

         public CyclicException(string strNodeX, string strNodeY)
            : base(FormatExceptionMsg(strNodeX, strNodeY))
        {
            ErrorCode = FormatExceptionMsg(strNodeX, strNodeY);
        }

        private static string FormatExceptionMsg(string strNodeX, string strNodeY)
        {
            // Only strNodeY appears in the text, for example "Detect cycle in A->B->A".
            return string.Format("Detect cycle in {0}", strNodeY);
        }
    }
}
