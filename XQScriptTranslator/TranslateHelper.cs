/*
 * Turns parsed scripts into C++ files in the current work's directory. Create picks a translator
 * by script type. Translate runs the tree walk, composes the .cpp and .h text, appends it to files
 * chosen by user level, and records those paths. TranslateScript handles one script and writes its
 * API file right away, while batches call BeginTranslateScripts, then TranslateScripts for each
 * script, then EndTranslateScripts, which writes one shared API file. A preset script counter,
 * cleared by Reset, spreads preset code across a fixed number of .cpp files.
 */
using BrideVo.Common;
using BrideVo.Script;
using static BrideVo.Util.Utils;
using BrideVo.Xml;
using System;
using System.IO;
using System.Reflection;

namespace XQScriptTranslator
{
	public class TranslateHelper
	{
		/// <summary>
		/// Preset scripts rotate across this many .cpp files: counts 0 to 39 map to files 0 to 39,
		/// and count 40 goes back to file 0.
		/// </summary>
		public static readonly int CppFileMaxCount = 40;

		int nPresetScriptCount = 0;

		GlobalConfig m_config;

		ComposeDJScriptAPI m_api_composer;

		/// <summary>
		/// Function translators get the script's back-reference flag immediately; any script type
		/// other than the four listed throws.
		/// </summary>
		public static IELTranslator Create(ScriptDoc script, GlobalConfig config)
		{
			IELTranslator translator = null;

			switch ((ScriptType)script.Scripttype)
			{
				case ScriptType.Function:
					translator = new FunctionTranslator(config);
					translator.SetIsBackRefRetVal(script.IsBackRefRetVal);
					break;
				case ScriptType.Indicator:
					translator = new IndicatorTranslator(config);
					break;
				case ScriptType.Sensor:
					translator = new SensorTranslator(config);
					break;
				case ScriptType.Filter:
					translator = new FilterTranslator(config);
					break;
				default:
					throw new Exception("Initial translator failed with error script type.");
			}

			return translator;
		}

		public TranslateHelper(GlobalConfig config)
		{
			m_config = config;
		}

		/// <summary>
		/// A null script or tree writes nothing. The translator is initialized before the tree
		/// walk, and ComposeCPP runs before ComposeH because composing the .cpp can add header
		/// members.
		/// </summary>
		protected void Translate(ScriptDoc script, IELTree elTree, string strLang)
		{
			if (script == null || elTree == null)
				return;

			using (var l = new TimeMeasureLogger(System.Reflection.MethodBase.GetCurrentMethod().Name, script))
				try
				{

					IELTranslator translator = Create(script, m_config);
					translator.Init(script.Name, script.GetRetTypeString(), script.ID, script.XS, 
						m_config.CurrentWork.UniformResourceIdentifier);
					elTree.Translate(translator);

					script.CPPCode = translator.ComposeCPP(m_config.Preset.IsPreset(script.UserID));
					script.HCode = translator.ComposeH();

					string reffile_cpp = null;
					string reffile_h = null;

					// At user level, every script appends to the same <id>.cpp and <id>.h in the
					// working directory, and both paths are added to ReferenceFiles for each
					// script.
					if (m_config.UserLevel == GlobalConfig.USERLEVEL.User)
					{
						reffile_cpp = string.Format("{0}\\{1}.cpp", m_config.CurrentWork.WorkingDirectory, m_config.CurrentWork.UniformResourceIdentifier);
						reffile_h = string.Format("{0}\\{1}.h", m_config.CurrentWork.WorkingDirectory, m_config.CurrentWork.UniformResourceIdentifier);

						m_config.CurrentWork.ReferenceFiles.Add(reffile_cpp);
						m_config.CurrentWork.ReferenceFiles.Add(reffile_h);
					}
					else if (m_config.UserLevel == GlobalConfig.USERLEVEL.Preset)
					{
						// At preset level, e.g. count 42 writes to 2_<id>.cpp, while the header is
						// named after the script's class. A .cpp path is registered only for the
						// first 40 scripts, because later scripts reuse files already listed.
						int nCurCppFileNum = nPresetScriptCount % CppFileMaxCount;
						reffile_cpp = string.Format("{0}\\{1}_{2}.cpp", m_config.CurrentWork.WorkingDirectory,
							nCurCppFileNum, m_config.CurrentWork.UniformResourceIdentifier);
						reffile_h = string.Format("{0}\\{1}_{2}.h", m_config.CurrentWork.WorkingDirectory,
							script.ClassName, m_config.CurrentWork.UniformResourceIdentifier);

						m_config.CurrentWork.ReferenceFiles.Add(reffile_h);
						if (nPresetScriptCount < CppFileMaxCount)
							m_config.CurrentWork.ReferenceFiles.Add(reffile_cpp);

						nPresetScriptCount++;
					}

					// Opened in append mode, so successive scripts accumulate in shared files
					// instead of overwriting them.
					using (StreamWriter sw = new StreamWriter(reffile_cpp, true))
					{
						string cppCode = script.CPPCode;

						// 若為中文編譯強行轉換成簡體
						if (strLang.ToLower() == "cn")
							cppCode = XmlHelper.ToSimplified(script.CPPCode);

						sw.Write(cppCode);
					}

					// The header is written without the simplified-character conversion applied to
					// the .cpp text.
					using (StreamWriter sw = new StreamWriter(reffile_h, true))
					{
						sw.Write(script.HCode);
					}
				}
				catch (Exception e)
				{
					// On failure the script is marked TranslateError with the message before the
					// exception is rethrown.
					script.CompileStatus = CompileStatus.TranslateError;
					script.CompileMsg = e.Message;

					throw;
				}
		}

		public void TranslateScript(ScriptDoc script, IELTree elTree, string strLang)
		{
			// A fresh API composer holds only this script, and its API file is overwritten rather
			// than appended after translation.
			m_api_composer = new ComposeDJScriptAPI((ScriptType)script.Scripttype, m_config);

			Translate(script, elTree, strLang);

			m_api_composer.AppendAPI(script);
			string strApiPath = string.Format("{0}\\{1}_Api.cpp", m_config.CurrentWork.WorkingDirectory, m_config.CurrentWork.UniformResourceIdentifier);

			using (StreamWriter sw = new StreamWriter(strApiPath))
				sw.Write(m_api_composer.ComposeDJScriptAPICPP());

			m_config.CurrentWork.ReferenceFiles.Add(strApiPath);
		}

		public void BeginTranslateScripts(ScriptType script_type)
		{
			// Clearing the preset counter restarts the .cpp file rotation at file 0 for this
			// batch.
			Reset();
			m_api_composer = new ComposeDJScriptAPI(script_type, m_config);
		}

		public void TranslateScripts(ScriptDoc script, IELTree elTree, string strLang)
		{
			Translate(script, elTree, strLang);
			m_api_composer.AppendAPI(script);
		}

		public void EndTranslateScripts()
		{
			// Overwrites <id>_Api.cpp with the APIs of every script added since
			// BeginTranslateScripts and registers it. Dropping the composer means the next batch
			// needs BeginTranslateScripts first.
			string strApiPath = string.Format("{0}\\{1}_Api.cpp", m_config.CurrentWork.WorkingDirectory, m_config.CurrentWork.UniformResourceIdentifier);

			using (StreamWriter sw = new StreamWriter(strApiPath))
				sw.Write(m_api_composer.ComposeDJScriptAPICPP());

			m_config.CurrentWork.ReferenceFiles.Add(strApiPath);
			m_api_composer = null;
		}

		public void Reset()
		{
			nPresetScriptCount = 0;
		}
	}
}
