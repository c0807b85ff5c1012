/*
 * Holds the options of one parse or compile request and converts between them and an argument
 * string of space-separated "-name value" pairs. ToParam parses and validates such a string into a
 * new instance. ToString writes part of the options back in the same form, and ToCompileURL and
 * ToScanURL render them as query strings for the local compile and dependency services. Script
 * type and the shared-grammar flag are written only through their string-taking setters, which do
 * the conversion.
 */
using System;
using System.IO;
using System.Text;
using BrideVo.Script;

namespace XQLynx
{
    public class XQLynxParam
    {
        /// <summary>
        /// These are the option names as ToParam matches them after lower-casing each token. The
        /// URL builders reuse some of them with the leading dash removed.
        /// </summary>
        public const string PARAM_APPID = "-appid";
        public const string PARAM_UID = "-uid";
        public const string PARAM_VER = "-ver";
        public const string PARAM_ONLY_TRANSLATE = "-t";
        public const string PARAM_OUTPUT_FOLDER = "-out";
        public const string PARAM_INPUT_ID = "-scriptid";
        public const string PARAM_INPUT_FILE = "-inputfile";
        public const string PARAM_PRESET_FOLDER = "-inputpresetscriptfolder";
        public const string PARAM_SCRIPT_TYPE = "-type";
        public const string PARAM_USE_SHARE_GRAMMAR = "-sharegrammar";
        public const string PARAM_LANG = "-lang";
        public const string PARAM_PRESETID = "-presetid";

        /// <summary>
        /// Empty strings, not null, mark options that were not given. ToParam and
        /// XQLynxCompileHelper test these fields against string.Empty.
        /// </summary>
        private string m_strAppID = ""; // -appid
        private string m_strUID = "";   // -uid
        private string m_strPresetID = "";
        private bool m_bOnlyTranslate = false;  // -t
        private string m_strOut = "";   // -out
        private string m_strInputID = "";   // -scriptid
        private string m_strInputFile = "";   // -inputfile
        private string m_strPresetScriptFolder = "";   // -inputpresetscriptfolder
        /// <summary>
        /// Holds an integer ScriptType value and stays 0 until -type is parsed.
        /// </summary>
        private int m_nScriptType = 0;   // -type
        /// <summary>
        /// Shared grammar stays on unless -sharegrammar supplies a value of 0 or less.
        /// </summary>
        private bool m_bUseShareGrammar = true; // -sharegrammar

        /// <summary>
        /// The language defaults to TW when -lang is absent.
        /// </summary>
        private string m_strLang = "TW";

        /// <summary>
        /// Writes appid, uid and type, plus whichever of script ID, preset folder, input file and
        /// output folder are set. Each item is followed by a space, so the result ends in one. -t,
        /// -sharegrammar, -lang and -presetid are not written.
        /// </summary>
        public override string ToString()
        {
            StringBuilder cmdLine = new StringBuilder();
            
            cmdLine.Append(PARAM_APPID);
            cmdLine.Append(" ");
            cmdLine.Append(AppID);
            cmdLine.Append(" ");
            cmdLine.Append(PARAM_UID);
            cmdLine.Append(" ");
            cmdLine.Append(UId);
            cmdLine.Append(" ");
            cmdLine.Append(PARAM_SCRIPT_TYPE);
            cmdLine.Append(" ");
            // The type is written as the enum name, e.g. Indicator, which SetScriptType maps back
            // through ParamHelper. A value with no enum name prints as its number, which
            // SetScriptType accepts through int.TryParse.
            cmdLine.Append(((ScriptType)Scripttype).ToString());
            cmdLine.Append(" ");
            if (!string.IsNullOrEmpty(InputScriptID))
            {
                cmdLine.Append(PARAM_INPUT_ID);
                cmdLine.Append(" ");
                cmdLine.Append(InputScriptID);
                cmdLine.Append(" ");
            }
            if (!string.IsNullOrEmpty(PresetScriptFolder))
            {
                cmdLine.Append(PARAM_PRESET_FOLDER);
                cmdLine.Append(" ");
                cmdLine.Append(PresetScriptFolder);
                cmdLine.Append(" ");
            }
            if (!string.IsNullOrEmpty(InputScriptFile))
            {
                cmdLine.Append(PARAM_INPUT_FILE);
                cmdLine.Append(" ");
                cmdLine.Append(InputScriptFile);
                cmdLine.Append(" ");
            }
            if (!string.IsNullOrEmpty(Out))
            {
                cmdLine.Append(PARAM_OUTPUT_FOLDER);
                cmdLine.Append(" ");
                cmdLine.Append(Out);
                cmdLine.Append(" ");
            }

            return cmdLine.ToString();

        }

        /// <summary>
        /// Builds the compile query from appid, uid, the numeric type, and the optional script ID
        /// and preset folder. The input file and output folder are left out.
        /// </summary>
        public string ToCompileURL()
        {
            StringBuilder cmdLine = new StringBuilder();

            cmdLine.Append("http://localhost:8080/Compile.xs?");
            cmdLine.Append(PARAM_APPID.TrimStart('-'));
            cmdLine.Append("=");
            cmdLine.Append(AppID);
            // Pairs are joined with "^&" rather than a bare "&", and the last separator is trimmed
            // off at the end.
            cmdLine.Append("^&");
            cmdLine.Append(PARAM_UID.TrimStart('-'));
            cmdLine.Append("=");
            cmdLine.Append(UId);
            cmdLine.Append("^&");
            cmdLine.Append("type");
            cmdLine.Append("=");
            cmdLine.Append(Scripttype);
            cmdLine.Append("^&");
            if (!string.IsNullOrEmpty(InputScriptID))
            {
                cmdLine.Append("scriptID");
                cmdLine.Append("=");
                cmdLine.Append(InputScriptID);
                cmdLine.Append("^&");
            }
            if (!string.IsNullOrEmpty(PresetScriptFolder))
            {
                cmdLine.Append(PARAM_PRESET_FOLDER.TrimStart('-'));
                cmdLine.Append("=");
                cmdLine.Append(PresetScriptFolder);
                cmdLine.Append("^&");
            }

            // Trimming every trailing '&' and then every trailing '^' removes the final separator.
            // For example, "appid=A^&uid=U^&type=1^&" becomes "appid=A^&uid=U^&type=1".
            return cmdLine.ToString().TrimEnd('&').TrimEnd('^');
        
        }

        /// <summary>
        /// Uses the same scheme as ToCompileURL for the dependency service, limited to appid, uid,
        /// type and the optional script ID.
        /// </summary>
        public string ToScanURL()
        {
            StringBuilder cmdLine = new StringBuilder();

            cmdLine.Append("http://localhost:8080/GetDependency.xs?");
            cmdLine.Append(PARAM_APPID.TrimStart('-'));
            cmdLine.Append("=");
            cmdLine.Append(AppID);
            cmdLine.Append("^&");
            cmdLine.Append(PARAM_UID.TrimStart('-'));
            cmdLine.Append("=");
            cmdLine.Append(UId);
            cmdLine.Append("^&");
            cmdLine.Append("type");
            cmdLine.Append("=");
            cmdLine.Append(Scripttype);
            cmdLine.Append("^&");
            if (!string.IsNullOrEmpty(InputScriptID))
            {
                cmdLine.Append("scriptID");
                cmdLine.Append("=");
                cmdLine.Append(InputScriptID);
                cmdLine.Append("^&");
            }

            return cmdLine.ToString().TrimEnd('&').TrimEnd('^');
        }


        /// <summary>
        /// Neither reads nor changes this instance; it returns a new XQLynxParam, which is why
        /// callers assign the result back. It returns null for a null or empty command and throws
        /// on any validation failure.
        /// </summary>
        public XQLynxParam ToParam(string strCommand)
        {
            if (string.IsNullOrEmpty(strCommand))
            {
                return null;
            }
            // Tokens are split on single spaces, so values cannot contain spaces. Repeated spaces
            // give empty tokens, which match no case and are skipped.
            string[] args = strCommand.Split(' ');
            XQLynxParam param = new XQLynxParam();

            for (int i = 0; i < args.Length; i++)
            {
                // Only option names are lower-cased; each value is taken verbatim from the next
                // token, and ++i consumes it so it is not read as an option. An option at the very
                // end with no value makes args[++i] throw IndexOutOfRangeException. Unknown tokens
                // are ignored, and a repeated option overwrites the earlier value.
                switch (args[i].ToLower())
                {
                    case PARAM_APPID:
                        param.AppID = args[++i];
                        break;
                    case PARAM_UID:
                        param.UId = args[++i];
                        break;
                    case PARAM_USE_SHARE_GRAMMAR:
                        param.SetIsUseShareGrammar(args[++i]);
                        break;
                    case PARAM_ONLY_TRANSLATE:
                        param.IsOnlyTranslate = true;
                        break;
                    case PARAM_OUTPUT_FOLDER:
                        param.Out = args[++i];
                        // The output folder is created during parsing, so parsing a command with
                        // -out already touches the file system.
                        Directory.CreateDirectory(param.Out);
                        if (!Directory.Exists(param.Out))
                        {
                            throw new Exception(string.Format("XQLynxParam: Invalid output path: {0}", param.Out));
                        }
                        break;
                    case PARAM_INPUT_ID:
                        param.InputScriptID = args[++i];
                        break;
                    case PARAM_INPUT_FILE:
                        param.InputScriptFile = args[++i];
                        break;
                    case PARAM_PRESET_FOLDER:
                        param.PresetScriptFolder = args[++i];
                        // Unlike -out, the preset folder is not created and must already exist.
                        if (!Directory.Exists(param.PresetScriptFolder))
                        {
                            throw new Exception(string.Format("XQLynxParam: Preset script folder not exists: {0}", param.PresetScriptFolder));
                        }
                        break;
                    case PARAM_SCRIPT_TYPE:
                        param.SetScriptType(args[++i]);
                        break;
                    case PARAM_PRESETID:
                        param.PresetId = args[++i];
                        break;
                    case PARAM_LANG:
                        param.Lang = args[++i];
                        break;
                }
            }
            // These checks run only after every token is read, so the order of options on the line
            // does not matter.
            if (param.AppID == string.Empty)
            {
                throw new Exception("Not specify appid.");
            }
            if(param.UId == string.Empty)
            {
                throw new Exception("Not specify uid.");
            }
            // Exactly one of script ID, preset folder and input file must be set: none fails here,
            // and two or three fail in the final else. -presetid does not count as an input in
            // this check.
            if (param.InputScriptID == string.Empty && param.PresetScriptFolder == string.Empty && param.InputScriptFile == string.Empty)
            {
                string strErrmsg = "Not specify input path.";
                Console.WriteLine(strErrmsg);
                throw new Exception(strErrmsg);
            }
            else if (param.InputScriptID != string.Empty && param.PresetScriptFolder == string.Empty && param.InputScriptFile == string.Empty)
            {
            }
            else if (param.InputScriptID == string.Empty && param.PresetScriptFolder != string.Empty && param.InputScriptFile == string.Empty)
            {
            }
            else if (param.InputScriptID == string.Empty && param.PresetScriptFolder == string.Empty && param.InputScriptFile != string.Empty)
            {
            }
            else
            {
                throw new Exception("Wrong input setting.");
            }
            // The stored number must equal a ScriptType member other than None. An unknown name,
            // which ParamHelper maps to None, or a number with no matching member fails here.
            bool bFind = false;
            foreach (ScriptType item in Enum.GetValues(typeof(ScriptType)))
            {
                if (item != ScriptType.None && param.Scripttype == (int)item)
                {
                    bFind = true;
                    break;
                }
            }
            if (!bFind)
            {
                throw new Exception("Not specify ScriptType.");
            }
            return param;
        }

        /// <summary>
        /// 如果你有設定 ID 時, 才表示你是透過過我們此系統如: 線上客戶端, 而傳下來的. 代表可存取 DB 中, 此 ID 中的 Script
        /// </summary>
        public string AppID
        {
            get
            {
                return m_strAppID;
            }
            set
            {
                m_strAppID = value;
            }
        }
        public string UId
        {
            get
            {
                return m_strUID;
            }
            set
            {
                m_strUID = value;
            }
        }

        public string PresetId
        {
            get
            {
                return m_strPresetID;
            }
            set
            {
                m_strPresetID = value;
            }
        }

        public bool IsOnlyTranslate
        {
            get
            {
                return m_bOnlyTranslate;
            }
            set
            {
                m_bOnlyTranslate = value;
            }
        }

        public string Out
        {
            get
            {
                return m_strOut;
            }
            set
            {
                m_strOut = value;
            }
        }

        public string InputScriptID
        {
            get
            {
                return m_strInputID;
            }
            set
            {
                m_strInputID = value;
            }
        }

        public string InputScriptFile
        {
            get
            {
                return m_strInputFile;
            }
            set
            {
                m_strInputFile = value;
            }
        }
        public string PresetScriptFolder
        {
            get
            {
                return m_strPresetScriptFolder;
            }
            set
            {
                m_strPresetScriptFolder = value;
            }
        }
        /// <summary>
        /// Read-only to callers; SetScriptType is its only writer.
        /// </summary>
        public int Scripttype
        {
            get
            {
                return m_nScriptType;
            }
        }
        public void SetScriptType(string strScriptType)
        {
            int nScriptType;
            // A numeric string such as "2" is stored as is, without checking that it names a
            // ScriptType. Any other string goes through ParamHelper, so "filter" becomes
            // (int)ScriptType.Filter.
            m_nScriptType = int.TryParse(strScriptType, out nScriptType) ? nScriptType : ParamHelper.ConvertToScriptType(strScriptType);
        }
        public bool IsUseShareGrammar
        {
            get
            {
                return m_bUseShareGrammar;
            }
        }
        /// <summary>
        /// "1" or any positive integer turns shared grammar on, while "0" or a negative value turns
        /// it off. A non-integer such as "yes" throws.
        /// </summary>
        public void SetIsUseShareGrammar(string strVal)
        {
            int nVal=0;
            if (int.TryParse(strVal, out nVal))
            {
                m_bUseShareGrammar = nVal > 0 ? true : false;
            }
            else
            {
                throw new Exception("ShareGrammar should be integer.");
            }
            
        }

        

        /// <summary>
        /// Passed unchanged into compiler requests. ToString and the URL builders leave it out.
        /// </summary>
        public string Lang
        {
            get { return m_strLang; }
            set { m_strLang = value; }
        }
    }
}
