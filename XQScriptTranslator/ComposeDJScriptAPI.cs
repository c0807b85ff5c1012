/*
 * Builds the source of the script API module that creates scripts for the host by name. AppendAPI
 * is called once per translated script and appends an #include line and a creation statement to
 * two builders. ComposeDJScriptAPICPP then substitutes those builders, the script type, the
 * release statement and GlobalConfig.ScriptVersion into the embedded DJScriptAPI.cpp.xml template.
 * The user level in m_config decides the form of both appended pieces.
 */
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Linq;
using XQScriptParser;
using BrideVo.Common;
using BrideVo.Script;


namespace XQScriptTranslator
{
    /// <summary>
    /// 三種語意方程式都會做輸出DJScriptAPI的才藝（ScriptInclude.cpp and ScriptInclude.h)
    /// </summary>
    class ComposeDJScriptAPI
    {
        /// <summary>
        /// These builders accumulate text across AppendAPI calls and are only appended to, so one
        /// instance serves one output file.
        /// </summary>
        System.Text.StringBuilder m_strInclude;
        System.Text.StringBuilder m_strCreate;
        System.Text.StringBuilder m_strRelease;
        ScriptType m_ScriptType;

        protected GlobalConfig m_config = null;

        public ComposeDJScriptAPI(ScriptType scriptType, GlobalConfig config)
        {
            m_strInclude = new StringBuilder();
            m_strCreate = new StringBuilder();
            m_strRelease = new StringBuilder();
            m_ScriptType = scriptType;
            m_config = config;

            m_strRelease.Append("pScriptObj->Release();");
        }

        public void AppendAPI(
            ScriptDoc script)
        {
            string sClassName = script.ClassName;

            // case 1: user level customer: 加入動態參數 : 'USRPARAM'
            if (m_config.UserLevel == GlobalConfig.USERLEVEL.Preset)
            {
                // At preset user level the include names both class and URI, so class MACD and URI
                // X give #include "MACD_X.h"; at any other level only the URI is used, giving
                // "X.h".
                m_strInclude.Append(
					string.Format("#include \"{0}_{1}.h\"{2}", script.ClassName, m_config.CurrentWork.UniformResourceIdentifier, GlobalConfig.Newline));
            }
            else
            {
				// case 2: others
				// 開發者 : 不加入'USRPARAM'
                m_strInclude.Append(
					string.Format("#include \"{0}.h\"{1}", m_config.CurrentWork.UniformResourceIdentifier, GlobalConfig.Newline));
            }

            if (m_config.UserLevel == GlobalConfig.USERLEVEL.Preset)
            {
                // Preset scripts get a name test so one factory can dispatch among many scripts:
                // for MACD this emits if (strcmpi("MACD", szScriptName) == 0) return new
                // MACD(ctx); followed by indentation for the next entry.
                m_strCreate.Append(
                    string.Format(
                        "if (strcmpi(\"{0}\" , szScriptName) == 0)\n" + 
						"\t\t\treturn new {0}(ctx);\n\t\t", sClassName));
            }
            else
            {
                m_strCreate.Append(string.Format("return new {0}(ctx);\n", sClassName));
            }
        }

		/// <summary>
		/// Compose DJScript API cpp
		/// </summary>
		/// <returns></returns>
        public string ComposeDJScriptAPICPP()
        {
            // 讀出Xml檔 ScriptAPICpp
            Assembly __assembly = Assembly.GetExecutingAssembly();
            string xmlContent;
            string __filename = "XQScriptTranslator.Config.DJScriptAPI.cpp.xml";
            using (StreamReader _reader = new StreamReader(
                __assembly.GetManifestResourceStream(__filename)))
            {
                xmlContent = _reader.ReadToEnd();
            }

            XmlDocument __doc = new XmlDocument();
            __doc.LoadXml(xmlContent);
            XmlNode __node = __doc.SelectSingleNode("Configuration/Code");
            // A template without a Code node yields ""; a missing resource or Body node throws,
            // and nothing here catches it.
            if (__node == null)
                return "";

            // The Body text is a format pattern: {0} receives the includes, {1} the script type
            // name, {2} the creation code, {3} the release code and {4} the script version.
            XmlNode __node1 = __doc.SelectSingleNode("Configuration/Code/Body");

            // DJScriptAPI Cpp
            string strScriptAPICpp = string.Format(__node1.InnerText, m_strInclude.ToString(), m_ScriptType.ToString(), m_strCreate.ToString(), m_strRelease.ToString(), GlobalConfig.ScriptVersion);

            return strScriptAPICpp;
        }
    }
}
