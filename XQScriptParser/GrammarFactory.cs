/*
 * Loads the compiled grammar table embedded in the assembly. It hands out either one cached
 * grammar that callers share or a freshly built one. Load failures are logged and come back as
 * null rather than as exceptions.
 */
using System;
using System.IO;
using System.Reflection;
using static BrideVo.Util.Utils;
using DJLibrary.Log;
using GoldParser;

namespace XQScriptParser
{
    public class GrammarFactory
    {

        /// <summary>
        /// Reports false when the shared grammar could not be built, so startup can detect a
        /// missing or unreadable grammar resource early.
        /// </summary>
        public static bool Init()
        {
            Grammar g = GetSharedGrammar();
            if (null == g)
            {
                // EL Engine FATAL: Cannot create the grammar
                return false;
            }
            return true;
        }

        public static Grammar GetGrammar(bool bShare)
        {
            if (bShare)
            {
                return GetSharedGrammar();
            }
            else
            {
                return CreateGrammar();
            }
        }

        // 单步编译、浏览器未重启以前都是线程安全地访问一个全局的m_grammar
        private static Grammar GetSharedGrammar()
        {
            // Returns the cached grammar without taking the lock once it exists. If a build fails,
            // the null result leaves the cache empty, so the next call tries to build again.
            if (null != m_grammar)
            {
                return m_grammar;
            }
            lock (m_mtx)
            {
                m_grammar = CreateGrammar();
            }

            return m_grammar;
        }

        private static Grammar CreateGrammar()
        {
            using (new TimeMeasureLogger(MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    using (BinaryReader reader = new BinaryReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("XQScriptParser.Grammar.EL.cgt")))
                    {
                        return new Grammar(reader);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                    return null;
                }
            }
        }

        private static object m_mtx = new object();
        private static Grammar m_grammar = null;
    }

    
}
