/*
 * Loads the built-in function table from the embedded BIF.xml resource, once, in the constructor.
 * The table is a single case-insensitive map from function name to FuncPrototype, and every query
 * reads from it. Parse and IsDefined return null or false for an unknown name, but the Get*,
 * IsSupportScriptType and argument-checking methods throw for one, so callers should check
 * IsDefined first. The argument checks take the caller's SENodeList: they compare each node's
 * ELType with the ArgType codes the XML allows, and they compare argument types with each other
 * using the relation rules.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Xml;
using System.IO;
using XQScriptParser.Node;
using BrideVo.Script;
using BrideVo.Common;

namespace XQScriptParser.Object
{
    class BIFNameParser
    {
        /// <summary>
        /// Shared instance created by the static initializer; a BIF.xml parse failure surfaces as a
        /// TypeInitializationException the first time the type is used.
        /// </summary>
        public static BIFNameParser Global = new BIFNameParser();

        /// <summary>
        /// Keys compare ignoring case under the current culture, so "Foo" and "FOO" name the same
        /// prototype.
        /// </summary>
        private Dictionary<String, FuncPrototype> m_map;

        public BIFNameParser()
        {
            m_map = new Dictionary<string, FuncPrototype>(StringComparer.CurrentCultureIgnoreCase);

            try
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                String strSource;

                // The resource bytes are decoded with Encoding.Default before LoadXml sees them,
                // so the file must be stored in that encoding; a missing resource makes
                // GetManifestResourceStream return null and the StreamReader constructor throw.
                using (StreamReader sr = new StreamReader(asm.GetManifestResourceStream("XQScriptParser.Config.BIF.xml"), Encoding.Default))
                {
                    strSource = sr.ReadToEnd();
                }

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(strSource);

                XmlElement element = doc.SelectSingleNode("/BIFSec") as XmlElement;
                XmlNodeList listBIF = element.SelectNodes("BIF");

                foreach (XmlElement p in listBIF)
                {
                    String strBIFname = p.GetAttribute("name");

                    FuncPrototype funcProto = new FuncPrototype();
                    // GetAttribute returns an empty string for a missing attribute: rettype then
                    // maps to ELType.None, but an empty argcount, argcountbiggerthan or needCtx
                    // makes its Parse call throw and aborts the whole table.
                    funcProto.retType = SetELType(p.GetAttribute("rettype"));
                    funcProto.nArgCount = int.Parse(p.GetAttribute("argcount"));
                    funcProto.nArgCountBiggerThan = int.Parse(p.GetAttribute("argcountbiggerthan"));
                    funcProto.bNeedCtx = bool.Parse(p.GetAttribute("needCtx"));

                    // When ScriptType is empty, listSupportScriptType stays null, and
                    // IsSupportScriptType reads that as allowed for every script type.
                    String strScriptType = p.GetAttribute("ScriptType");
                    String[] aryScriptType = null;
                    if (strScriptType != "")
                    {
                        aryScriptType = strScriptType.Split(';');
                    }

                    if (aryScriptType != null && aryScriptType.Length > 0)
                    {
                        funcProto.listSupportScriptType = new ScriptTypeCollection();
                        foreach (string argType in aryScriptType)
                        {
                            int nType;
                            // Each semicolon-separated piece must be an integer; a number is kept
                            // only if it equals a defined ScriptType value other than None, and
                            // other numbers are dropped silently. A non-numeric piece, including
                            // the empty piece in "1;;2", throws.
                            if (int.TryParse(argType, out nType))
                            {
                                foreach (ScriptType type in Enum.GetValues(typeof(ScriptType)))
                                {
                                    if (type != ScriptType.None && nType == (int)type)
                                    {
                                        funcProto.listSupportScriptType.Add((ScriptType)nType);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                throw new Exception("Not support script type.");
                            }
                        }
                    }

                    // Arguments are kept in document order, so an arg element's position is the
                    // argument index used by the checking methods.
                    XmlNodeList listArgs = p.SelectNodes("arg");

                    List<FuncArg> listArg = new List<FuncArg>();
                    foreach (XmlElement elemArgSec in listArgs)
                    {
                        FuncArg arg = new FuncArg();
                        String strArgType = elemArgSec.GetAttribute("type");
                        string[] aryArgType = null;
                        // A type of "0" leaves listSupportArgType null; IsArgTypeCorrect then
                        // reports a mismatch at that position and GetSupportArgType returns null.
                        if (strArgType != "0")
                        {
                            aryArgType = strArgType.Split(';');
                        }

                        if (aryArgType != null && aryArgType.Length > 0)
                        {
                            arg.listSupportArgType = new List<ArgType>();
                            foreach (string argType in aryArgType)
                            {
                                arg.listSupportArgType.Add(SetArgType(argType));
                            }
                        }

                        listArg.Add(arg);
                        // A second relation attribute in the same arg element that names the same
                        // target index throws from Dictionary.Add.
                        FuncArgRelation.Parse(elemArgSec, arg);
                    }
                    funcProto.funcArg = listArg;

                    // When a name repeats, ignoring case, the first definition is kept and later
                    // ones are ignored.
                    if (m_map.ContainsKey(strBIFname) == false)
                    {
                        m_map.Add(strBIFname, funcProto);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including format errors in the numeric and boolean attributes, is
                // rethrown with the original as InnerException.
                throw new Exception("Parse BIF.xml with exception", ex);
            }
        }

        /// <summary>
        /// Maps the numeric code strings of an arg type attribute to ArgType; an unlisted code such
        /// as "4" becomes ArgType.None rather than an error.
        /// </summary>
        private ArgType SetArgType(String rettype)
        {
            switch (rettype.ToLower())
            {
                case "1": return ArgType.Numeric;
                case "2": return ArgType.TrueFalse;
                case "3": return ArgType.String;
                case "13": return ArgType.NumericArray;
                case "14": return ArgType.TrueFalseArray;
                case "15": return ArgType.StringArray;
                case "25": return ArgType.File;
                default: return ArgType.None;
            }
        }

        /// <summary>
        /// Same mapping for return types, but without the array codes, so "13" gives ELType.None.
        /// </summary>
        private ELType SetELType(String rettype)
        {
            switch (rettype.ToLower())
            {
                case "1": return ELType.Numeric;
                case "2": return ELType.TrueFalse;
                case "3": return ELType.String;
                case "25": return ELType.File;
                default: return ELType.None;
            }
        }

        public FuncPrototype Parse(String strFuncName)
        {
            FuncPrototype funcProto;
            if (m_map.TryGetValue(strFuncName, out funcProto))
            {
                return funcProto;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the key as it is spelled in BIF.xml, found by a case-insensitive comparison: the
        /// token "foo" yields "Foo" if that is the stored key. It scans every entry rather than
        /// using the map's lookup.
        /// </summary>
        public String ParseToString(String strToken)
        {
            foreach (KeyValuePair<String, FuncPrototype> p in m_map)
            {
                if (String.Compare(p.Key, strToken, true) == 0)
                {
                    return p.Key;
                }
            }
            return null;
        }


        public bool IsDefined(String strFuncName)
        {
            return (Parse(strFuncName) != null);
        }

        /// <summary>
        /// True when the prototype lists no script types; otherwise true only if scriptType is
        /// among the listed values. Throws for an unknown name.
        /// </summary>
        public bool IsSupportScriptType(String strFuncName, ScriptType scriptType)
        {
            FuncPrototype funcProto;
            if (m_map.TryGetValue(strFuncName, out funcProto))
            {
                if (funcProto.listSupportScriptType == null)
                {
                    return true;
                }

                bool bFound = false;
                foreach (ScriptType type in funcProto.listSupportScriptType)
                {
                    if (scriptType == type)
                    {
                        bFound = true;
                    }
                }
                return bFound;
            }
            else
            {
                throw new Exception("Function prototype is null");
            }
        }

        /// <summary>
        /// The counts are stored as Double but were parsed from integers, so the cast back to int
        /// loses nothing.
        /// </summary>
        public int GetArgCount(String strFuncName)
        {
            FuncPrototype funcProto;
            if (m_map.TryGetValue(strFuncName, out funcProto))
            {
                return (int)funcProto.nArgCount;
            }
            else
            {
                throw new Exception("Function prototype is null");
            }
        }

        public int GetArgCountBiggerThan(String strFuncName)
        {
            FuncPrototype funcProto;
            if (m_map.TryGetValue(strFuncName, out funcProto))
            {
                return (int)funcProto.nArgCountBiggerThan;
            }
            else
            {
                throw new Exception("Function prototype is null");
            }
        }

        public ELType GetRetType(String strFuncName)
        {
            FuncPrototype funcProto;
            if (m_map.TryGetValue(strFuncName, out funcProto))
            {
                return funcProto.retType;
            }
            else
            {
                throw new Exception("Function prototype is null");
            }
        }

        public bool GetIsNeedCtx(String strFuncName)
        {
            FuncPrototype funcProto;
            if (m_map.TryGetValue(strFuncName, out funcProto))
            {
                return funcProto.bNeedCtx;
            }
            else
            {
                throw new Exception("Function prototype is null");
            }
        }

        /// <summary>
        /// Returns the allowed type names, each followed by a space (for example "Numeric String
        /// "), or null when the argument has no type list. An nIndex past the declared arguments
        /// throws from the list indexer.
        /// </summary>
        public String GetSupportArgType(String strFuncName, int nIndex)
        {
            FuncPrototype funcProto;
            if (m_map.TryGetValue(strFuncName, out funcProto))
            {
                FuncArg funcArg = funcProto.funcArg[nIndex];

                if (funcArg.listSupportArgType != null)
                {
                    String str = "";
                    foreach (ArgType argType in funcArg.listSupportArgType)
                    {
                        str = str + argType.ToString() + " ";
                    }

                    return str;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                throw new Exception("Function prototype is null");
            }
        }

        /// <summary>
        /// True only when nIndex is within the declared arguments, that argument has a type list,
        /// and args[nIndex] matches one entry under Compare_ELType_ArgType; every other case for a
        /// known name gives false.
        /// </summary>
        public bool IsArgTypeCorrect(String strFuncName, int nIndex, SENodeList args, bool IsArray)
        {
            bool bTypeNoError = false;
            FuncPrototype funcProto;
            if (m_map.TryGetValue(strFuncName, out funcProto))
            {
                if ((funcProto.funcArg != null) && (funcProto.funcArg.Count > nIndex))
                {
                    FuncArg funcArg = funcProto.funcArg[nIndex];

                    if (funcArg.listSupportArgType != null)
                    {
                        foreach (ArgType argType in funcArg.listSupportArgType)
                        {
                            if (Compare_ELType_ArgType((int)args[nIndex].Type, IsArray, (int)argType))
                            {
                                bTypeNoError = true;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                throw new Exception("Function prototype is null");
            }


            return bTypeNoError;
        }

        /// <summary>
        /// Checks each relation declared for argument nIndex against the argument it names: equ
        /// needs both nodes to have the same type, and neq needs the types to differ. Returns null
        /// when all relations hold; when several fail, the last failing one in the table's order
        /// sets the result. The index nIndex and every related index must be valid positions in
        /// args.
        /// </summary>
        public KeyValuePair<ELType, string>? IsArgTypeRelationshipCorrect(String strFuncName, int nIndex, SENodeList args)
        {
            KeyValuePair<ELType, string>? Retval = null;

            FuncPrototype funcProto;
            if (m_map.TryGetValue(strFuncName, out funcProto))
            {
                foreach (KeyValuePair<Int16, ArgRelation> kv in funcProto.funcArg[nIndex].Relations.Table)
                {
                    switch (kv.Value)
                    {
                        case ArgRelation.equ:
                            if (args[kv.Key].Type != args[nIndex].Type)
                            {
                                // For equ the reported type is the related argument's, the type
                                // the current argument was expected to match.
                                Retval = new KeyValuePair<ELType, string>(args[kv.Key].Type, "E1037");
                            }
                            break;

                        case ArgRelation.neq:
                            if (args[kv.Key].Type == args[nIndex].Type)
                            {
                                // For neq the reported type is the current argument's, the type it
                                // wrongly shares with the related argument.
                                Retval = new KeyValuePair<ELType, string>(args[nIndex].Type, "E1052");
                            }
                            break;
                    }
                }
            }
            else
            {
                throw new Exception("Function prototype is null");
            }


            return Retval;
        }


        /// <summary>
        /// Compares the enums' integer values: a scalar matches when the values are equal, and an
        /// array matches when argType is elType plus 3. For example, elType 1 with isArray true
        /// matches only argType 4.
        /// </summary>
        private bool Compare_ELType_ArgType(int elType, bool isArray, int argType)
        {
            return (elType == argType && !isArray) || (elType + 3 == argType && isArray);
        }
    }
}
