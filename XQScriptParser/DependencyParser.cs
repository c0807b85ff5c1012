/*
 * Walks a script's source with a GOLD LALR parser and collects the user functions it depends on
 * into a collection the caller supplies. ParseToGetFuncList drives the parse loop, turns parser
 * error messages into ELException codes, and hands each reduction's rule index to ProcessRule.
 * ProcessRule records declared input, variable and array names in listVarmap. For identifiers,
 * function calls, crossing operators and flagged string literals, it first filters out fields,
 * built-ins, constants and declared names, then resolves the remaining names through the
 * FuncDocMap. Order matters: a name counts as declared only once its declaring rule has been
 * reduced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GoldParser;
using DJLibrary;
using System.Resources;
using BrideVo;
using BrideVo.Script;
using BrideVo.Common;
using XQScriptParser.Object;
using static BrideVo.Util.Utils;

namespace XQScriptParser
{
    public class DependencyParser
    {
        internal Grammar m_grammar;
        internal Parser m_parser;
        /// <summary>
        /// Resolves a name plus an owner to a ScriptDoc; the owner is the script's UserID, or the
        /// part before the dot of a namespaced name. It is never null after construction, because a
        /// null argument is replaced by a new FuncDocMap.
        /// </summary>
        internal FuncDocMap m_fncMap;

        /// <summary>
        /// Holds upper-cased names from input, variable and array declarations. Only ProcessRule
        /// fills it and nothing clears it, so names from every script parsed by the same instance
        /// stay in it. A use is recognised only if its declaration was reduced earlier.
        /// </summary>
        internal List<string> listVarmap; //for saving the variable name

        /// <summary>
        /// Its Preset.IsPreset check decides whether an unknown namespace is rejected and whether a
        /// found function counts as a dependency.
        /// </summary>
        private GlobalConfig m_config;

        public DependencyParser(Grammar grammar, FuncDocMap funcMap, GlobalConfig config)
        {
            m_grammar = grammar;
            if (funcMap == null)
                m_fncMap = new BrideVo.Script.FuncDocMap();
            else
                m_fncMap = funcMap;
            listVarmap = new List<string>();

            m_config = config;
        }

        /// <summary>
        /// Parses script.XS to the end and adds the ScriptDoc of each referenced user function to
        /// UserFuncList, throwing ELException on the first lexical, syntax, comment or rule error.
        /// The collection is only added to, never replaced, so entries already present are kept and
        /// not repeated.
        /// </summary>
        public void ParseToGetFuncList(ScriptDoc script, ref BrideVo.Script.ScriptDocCollection UserFuncList)
        {
            // Creates a fresh parser per call; GetTokenText and the other token helpers read from
            // this instance, so they only make sense while a Reduction is being handled.
            m_parser = new Parser(new StringReader(script.XS), m_grammar);
            m_parser.TrimReductions = true;

            bool fDone = false;             // Controls when we leave the loop

            while (!fDone)
            {
                ParseMessage message = m_parser.Parse();

                switch (message)
                {
                    case ParseMessage.NotLoadedError:
                        // Grammar not loaded

                        throw new ELException("E0001", m_parser.TokenLineNumber, m_parser.TokenLinePosition);

                    case ParseMessage.InternalError:
                        // INTERNAL ERROR! Something is horribly wrong.

                        throw new ELException("E0002", m_parser.TokenLineNumber, m_parser.TokenLinePosition);

                    case ParseMessage.LexicalError:
                        // Cannot recognize token
                        throw new ELException("E0003", m_parser.TokenLineNumber, m_parser.TokenLinePosition, m_parser.TokenText);

                    case ParseMessage.SyntaxError:
                        // Does not fit grammar rules
                        Symbol[] tokens = m_parser.GetExpectedTokens();
                        // Expected token names are upper-cased so that the Contains checks below
                        // can match them exactly.
                        List<string> expectedTkList = new List<string>();

                        for (int i = 0; i < tokens.Length; i++)
                        {
                            expectedTkList.Add(tokens[i].Name.ToUpper());
                        }

                        // When DOWNTO is among the expected tokens, the operator and crossing
                        // keywords are appended as well, so the error lists them too.
                        if (expectedTkList.Contains("DOWNTO"))
                        {
                            expectedTkList.Add("OR");
                            expectedTkList.Add("XOR");
                            expectedTkList.Add("AND");
                            expectedTkList.Add("=");
                            expectedTkList.Add("<>");
                            expectedTkList.Add("<");
                            expectedTkList.Add(">");
                            expectedTkList.Add("<=");
                            expectedTkList.Add(">=");
                            expectedTkList.Add("Crosses Above");
                            expectedTkList.Add("Crosses Over");
                            expectedTkList.Add("Crosses Below");
                            expectedTkList.Add("Crosses Under");
                            expectedTkList.Add("+");
                            expectedTkList.Add("-");
                            expectedTkList.Add("*");
                            expectedTkList.Add("/");
                        }
                        // Moves THEN to the end of the list: Remove drops its first occurrence and
                        // Add appends it, so [THEN, DO, TO] becomes [DO, TO, THEN].
                        if (expectedTkList.Contains("THEN"))
                        {
                            expectedTkList.Remove("THEN");
                            expectedTkList.Add("THEN");
                        }

                        // At end of input the error is raised as E1041, with CharIndex plus one as
                        // its position; any other unexpected token gives E0004 with the token's
                        // line position.
                        if (m_parser.TokenString == "(EOF)")
                        {
                            throw new ELException("E1041", m_parser.TokenString, expectedTkList.ToArray(), m_parser.TokenLineNumber, m_parser.CharIndex + 1);
                        }
                        else
                        {
                            throw new ELException("E0004", m_parser.TokenString, expectedTkList.ToArray(), m_parser.TokenLineNumber, m_parser.TokenLinePosition);
                        }

                    case ParseMessage.CommentError:
                        // Comment missing end tag
                        throw new ELException("E0005", m_parser.TokenLineNumber, m_parser.CharIndex + 1);

                    // Accept is the only message that ends the loop normally; every error message
                    // throws instead.
                    case ParseMessage.Accept:
                        // ACCEPT
                        fDone = true;
                        break;
                    case ParseMessage.TokenRead:
                        // Token read
                        break;

                    case ParseMessage.Reduction:
                        // Reduction
                        int ruleVal = m_parser.ReductionRule.Index;

                        // Holds the location of the reduction's first token, used to place errors
                        // raised by ProcessRule; an empty reduction leaves both values at 0.
                        int errorLineNum = 0, errorPos = 0;
                        if (m_parser.ReductionCount > 0)
                        {
                            errorLineNum = GetTokenLineNumber(0);
                            errorPos = GetTokenLinePosition(0);
                        }

                        try
                        {
                            // ProcessRule reads the reduction's tokens and may add to UserFuncList
                            // or listVarmap.
                            ProcessRule(ruleVal, script, ref UserFuncList);
                        }
                        catch (ELException ex)
                        {
                            // An ELException that already carries a positive line number keeps its
                            // own location. Otherwise, for example when it was built without a
                            // location, it is stamped with the location of the reduction's first
                            // token before being rethrown.
                            if (ex.SrcLineNumber > 0)
                                throw;

                            ex.SrcLineNumber = errorLineNum;
                            ex.SrcPosition = errorPos;
                            throw;
                        }
                        catch (Exception ex)
                        {
                            // Any other exception is wrapped as E1001 at the same location,
                            // passing the original exception along.
                            throw new ELException("E1001", errorLineNum, errorPos, ex);
                        }
                        break;

                    case ParseMessage.CommentBlockRead:
                        // Block comment read

                        break;
                    case ParseMessage.CommentLineRead:
                        // Line comment read

                        break;
                }   // switch
            }   // while

        }

        /// <summary>
        /// Returns the text of the token at nIndex within the current reduction.
        /// </summary>
        internal string GetTokenText(int nIndex)
        {
            return m_parser.GetReductionTokenText(nIndex);
        }

        /// <summary>
        /// Returns the line and position of a reduction token; the callers use index 0 to place
        /// errors on the name being checked.
        /// </summary>
        internal int GetTokenLineNumber(int nIndex)
        {
            return m_parser.GetReductionTokenLineNumber(nIndex);
        }

        internal int GetTokenLinePosition(int nIndex)
        {
            return m_parser.GetReductionTokenLinePosition(nIndex);
        }

        /// <summary>
        /// Maps one reduced grammar rule to its effect on listVarmap or UserFuncList; rules not
        /// named in the switch, and the bracketed function-call rules at the end, do nothing.
        /// </summary>
        private void ProcessRule(int rule, ScriptDoc script, ref BrideVo.Script.ScriptDocCollection UserFuncList)
        {
            RuleConstants constant = (RuleConstants)rule;
            switch (constant)
            {
                #region InputDecl
                case RuleConstants.RULE_INPUTDECLARATION_IDENTIFIER_LPAREN_RPAREN:
                    // In these input declaration rules the declared name is the token at index 1.
                    listVarmap.Add(GetTokenText(1).ToUpper());
                    break;

                case RuleConstants.RULE_INPUTDECLARATION_IDENTIFIER_LBRACKET_RBRACKET_LPAREN_RPAREN:
                    listVarmap.Add(GetTokenText(1).ToUpper());
                    break;

                case RuleConstants.RULE_INPUTDECLARATION_IDENTIFIER_LBRACKET_RBRACKET_LPAREN_COMMA_RPAREN:
                    listVarmap.Add(GetTokenText(1).ToUpper());
                    break;

                // A rank-list entry is either a lone identifier at index 0, or a list, a comma and
                // the identifier at index 2.
                case RuleConstants.RULE_INPUTARRAYRANKLIST_IDENTIFIER:
                    listVarmap.Add(GetTokenText(0).ToUpper());
                    break;

                case RuleConstants.RULE_INPUTARRAYRANKLIST_COMMA_IDENTIFIER:
                    listVarmap.Add(GetTokenText(2).ToUpper());
                    break;

                // These container rules add nothing; their identifiers were recorded when the
                // inner rules were reduced.
                case RuleConstants.RULE_INPUTDECLARATIONLIST:
                    break;

                case RuleConstants.RULE_INPUTDECLARATIONLIST_COMMA:
                    break;

                case RuleConstants.RULE_INPUTDECLARATION:
                    break;
                #endregion

                #region VarDecl
                // Variable and array declarations carry the name at index 2.
                case RuleConstants.RULE_VARDECLARATION_IDENTIFIER_LPAREN_RPAREN:
                    listVarmap.Add(GetTokenText(2).ToUpper());
                    break;

                case RuleConstants.RULE_ARRAYDECLARATION_IDENTIFIER_LBRACKET_RBRACKET_LPAREN_RPAREN:
                    listVarmap.Add(GetTokenText(2).ToUpper());
                    break;
                #endregion

                #region Value
                // A bare identifier is checked against each known kind of name in turn, and the
                // first match ends processing; only names that pass every check are looked up as
                // user functions.
                case RuleConstants.RULE_VALUE_IDENTIFIER:
                    #region Value -> identifier
                    {
                        string strIdentifier = GetTokenText(0);

                        // A result of 0 rejects the identifier for this script type with E1030,
                        // and 1 means it is a supported field that needs nothing more. Any other
                        // value continues with the checks below.
                        int retFieldID = FieldIDParser.IsSupportedByAbbrAndScriptType(strIdentifier, (BrideVo.Script.ScriptType)script.Scripttype);
                        if (retFieldID == 0)
                            throw new ELException("E1030", GetTokenLineNumber(0), GetTokenLinePosition(0), strIdentifier, BrideVo.Script.ScriptTypeStr.GetScriptTypeStr((BrideVo.Script.ScriptType)script.Scripttype));
                        if (retFieldID == 1)
                            break;

                        //check if it's preset variable or regular variable name -> and ignore it
                        if (UtilityTranslate.isPreDeclNum(strIdentifier)
                            || UtilityTranslate.isPreDeclCond(strIdentifier))
                            break;

                        if (UtilityTranslate.isPlot(strIdentifier))
                            break;

                        if (strIdentifier.Equals("NOPLOT", StringComparison.OrdinalIgnoreCase))
                            break;

                        if (strIdentifier.Equals("GetQuote", StringComparison.OrdinalIgnoreCase))
                            break;
                        if (strIdentifier.Equals("GetField", StringComparison.OrdinalIgnoreCase))
                            break;
                        if (strIdentifier.Equals("GetFieldName", StringComparison.OrdinalIgnoreCase))
                            break;
                        if (strIdentifier.Equals("GetFieldDate", StringComparison.OrdinalIgnoreCase))
                            break;
                        if (strIdentifier.Equals("GetFreq", StringComparison.OrdinalIgnoreCase))
                            break;
                        if (strIdentifier.Equals("GetSymbolQuote", StringComparison.OrdinalIgnoreCase))
                            break;
                        if (strIdentifier.Equals("GetSymbolField", StringComparison.OrdinalIgnoreCase))
                            break;

                        //check if it's variable declared in Output statement
                        if (UtilityTranslate.isOutputField(strIdentifier) || UtilityTranslate.isSetOutputName(strIdentifier))
                            break;

                        // Declared names are stored upper-cased, so upper-casing here makes the
                        // lookup ignore case.
                        if (listVarmap.Contains(strIdentifier.ToUpper()))
                            break;

                        // A function script that refers to its own name is not a dependency on
                        // itself.
                        if (strIdentifier.Equals(script.Name, StringComparison.OrdinalIgnoreCase)
                            && ((BrideVo.Script.ScriptType)script.Scripttype).Is(BrideVo.Script.ScriptType.Function))
                            break;

                        //check BIF
                        if (BIFNameParser.Global.IsDefined(strIdentifier))
                            break;
                        //check Constant
                        if (ConstantNameParser.ParseToValue(strIdentifier) != null)
                            break;

                        ScriptDoc scriptDoc = null;
                        //-------------------------------------------------------------------------------------
                        //否則要判斷此function identifier是否存在
                        using (var m = new TimeMeasureLogger(string.Format("Solve dependency of '{0}' in '{1}'", strIdentifier, script.Name)))
                        {
                            //向下找function使用情形
                            string[] retNamespaceFunctionName = strIdentifier.Split(new char[] { '.' }, 3);

                            if (retNamespaceFunctionName.Length == 2) //for check function w/ namespace
                            {
                                // Two parts name a namespace and a function. A defined namespace
                                // needs no lookup, and a namespace that is not a preset is
                                // rejected with E1017. Otherwise the function is looked up with
                                // the namespace as its owner.
                                if (NamespaceParser.Global.IsDefined(retNamespaceFunctionName[0]))
                                    break;
                                else
                                {
                                    if (m_config.Preset.IsPreset(retNamespaceFunctionName[0]) == false)
                                    {
                                        throw new ELException("E1017");
                                    }

                                    scriptDoc = m_fncMap.GetFunc(retNamespaceFunctionName[1], retNamespaceFunctionName[0]);
                                }
                            }
                            else if (retNamespaceFunctionName.Length == 3)
                            {
                                // With three parts only a trailing GetQuote, in any case, is
                                // skipped; any other three-part name leaves scriptDoc null and
                                // goes on to the checks after this block.
                                if (string.Compare(retNamespaceFunctionName[2], "GetQuote", true) == 0)
                                {
                                    break;
                                }
                            }
                            else  //function w/o namespace
                            {
                                // A plain name is looked up under the owner of the script being
                                // parsed.
                                scriptDoc = m_fncMap.GetFunc(strIdentifier, script.UserID);
                            }

                            if (scriptDoc != null)
                            {
                                // A found function counts as a dependency when its owner is not a
                                // preset or is the script's own owner. A preset-owned function
                                // from another owner is not added, and processing continues below.
                                if (m_config.Preset.IsPreset(scriptDoc.UserID) == false || scriptDoc.UserID.Equals(script.UserID, StringComparison.OrdinalIgnoreCase))
                                {
                                    if (!UserFuncList.Contains(scriptDoc))
                                        UserFuncList.Add(scriptDoc);

                                    // This break leaves the switch case, and leaving the using
                                    // block disposes the timing logger.
                                    break;
                                }
                            }
                        }
                        //-----------------------------------------------------------------------------------

                        if (NotSupportWordParser.Global.IsDefined(strIdentifier))
                            break;

                        //check if it's word begins of Basic Audit reserve words
                        string strBasicAuditReserveWords = "";
                        NotSupportWordParser.Global.IsBeginWithReserve(strIdentifier, ref strBasicAuditReserveWords);
                    }
                    #endregion
                    break;
                #endregion

                #region CompareExp
                // Both spellings of the upward crossing operator depend on a function named
                // CrossOver, which must exist either as a user function under the script's owner
                // or as a built-in.
                case RuleConstants.RULE_COMPAREEXP_CROSSESABOVE:
                case RuleConstants.RULE_COMPAREEXP_CROSSESOVER:
                    {
                        string strVerb = "CrossOver";
                        ScriptDoc scriptDoc = m_fncMap.GetFunc(strVerb, script.UserID);
                        // Throws E1013 when neither exists. A built-in alone adds nothing, and a
                        // user function is added under the same ownership rule as identifiers.
                        if (scriptDoc == null && !BIFNameParser.Global.IsDefined(strVerb))
                            throw new ELException("E1013", GetTokenLineNumber(0), GetTokenLinePosition(0), strVerb);
                        else if (scriptDoc != null)
                        {
                            if (m_config.Preset.IsPreset(scriptDoc.UserID) == false || scriptDoc.UserID.Equals(script.UserID, StringComparison.OrdinalIgnoreCase))
                            {
                                if (!UserFuncList.Contains(scriptDoc))
                                    UserFuncList.Add(scriptDoc);
                            }
                        }
                    }
                    break;

                // The downward crossing operators do the same with CrossUnder.
                case RuleConstants.RULE_COMPAREEXP_CROSSESBELOW:
                case RuleConstants.RULE_COMPAREEXP_CROSSESUNDER:
                    {
                        string strVerb = "CrossUnder";
                        ScriptDoc scriptDoc = m_fncMap.GetFunc(strVerb, script.UserID);
                        if (scriptDoc == null && !BIFNameParser.Global.IsDefined(strVerb))
                            throw new ELException("E1013", GetTokenLineNumber(0), GetTokenLinePosition(0), strVerb);
                        else if (scriptDoc != null)
                        {
                            if (m_config.Preset.IsPreset(scriptDoc.UserID) == false || scriptDoc.UserID.Equals(script.UserID, StringComparison.OrdinalIgnoreCase))
                            {
                                if (!UserFuncList.Contains(scriptDoc))
                                    UserFuncList.Add(scriptDoc);
                            }
                        }
                    }
                    break;
                #endregion

                #region FunctionExpSemi
                // String literals, function calls with or without parentheses, and statement-level
                // calls share one path, taking the first token as the name.
                case RuleConstants.RULE_LITERAL_STRINGLITERAL:
                case RuleConstants.RULE_FUNCTIONEXP_IDENTIFIER_LPAREN_RPAREN:
                case RuleConstants.RULE_FUNCTIONEXPSEMI_IDENTIFIER_LPAREN_RPAREN_SEMI:
                case RuleConstants.RULE_FUNCTIONEXPSEMI_IDENTIFIER_SEMI:

                    {
                        string strVerb = GetTokenText(0);

                        if (rule == (int)RuleConstants.RULE_LITERAL_STRINGLITERAL)
                        {
                            // A string literal is handled only when the parser has flagged it as a
                            // function name; its surrounding double quotes are then stripped, so
                            // "Abc" becomes Abc. Other literals are ignored.
                            if (m_parser.HasLiteralFunctionName == true)
                            {
                                strVerb = strVerb.Trim('"');
                                // The flag is cleared so that only this one literal is treated as
                                // a name.
                                m_parser.HasLiteralFunctionName = false;
                            }
                            else
                                break;
                        }

                        // From here the checks and the lookup match the bare-identifier case
                        // above, applied to strVerb.
                        int retFieldID = FieldIDParser.IsSupportedByAbbrAndScriptType(strVerb, (BrideVo.Script.ScriptType)script.Scripttype);
                        if (retFieldID == 0)
                            throw new ELException("E1030", GetTokenLineNumber(0), GetTokenLinePosition(0), strVerb, BrideVo.Script.ScriptTypeStr.GetScriptTypeStr((BrideVo.Script.ScriptType)script.Scripttype));
                        if (retFieldID == 1)
                            break;

                        if (UtilityTranslate.isPreDeclNum(strVerb) || UtilityTranslate.isPreDeclCond(strVerb))
                            break;

                        if (UtilityTranslate.isPlot(strVerb))
                            break;

                        if (strVerb.Equals("NOPLOT", StringComparison.OrdinalIgnoreCase))
                            break;

                        if (strVerb.Equals("GetQuote", StringComparison.OrdinalIgnoreCase)
                            || strVerb.Equals("GetField", StringComparison.OrdinalIgnoreCase)
                            || strVerb.Equals("GetFieldName", StringComparison.OrdinalIgnoreCase)
                            || strVerb.Equals("GetFieldDate", StringComparison.OrdinalIgnoreCase)
                            || strVerb.Equals("GetFreq", StringComparison.OrdinalIgnoreCase)
                            || strVerb.Equals("GetSymbolQuote", StringComparison.OrdinalIgnoreCase)
                            || strVerb.Equals("GetSymbolField", StringComparison.OrdinalIgnoreCase)
                            )
                            break;

                        //check if it's variable declared in Output statement
                        if (UtilityTranslate.isOutputField(strVerb) || UtilityTranslate.isSetOutputName(strVerb))
                            break;
                        if (listVarmap.Contains(strVerb.ToUpper()))
                            break;

                        //Check if it's recursive call of itself.
                        if (strVerb.Equals(script.Name, StringComparison.OrdinalIgnoreCase)
                            && ((BrideVo.Script.ScriptType)script.Scripttype).Is(BrideVo.Script.ScriptType.Function))
                            break;

                        //check BIF
                        if (BIFNameParser.Global.IsDefined(strVerb))
                            break;
                        //check Constant
                        if (ConstantNameParser.ParseToValue(strVerb) != null)
                            break;

                        //-------------------------------------------------------------------------------------
                        //否則要判斷此function identifier是否存在
                        ScriptDoc scriptDoc = null;
                        using (var m = new TimeMeasureLogger(string.Format("Solve dependency of '{0}' in '{1}'", strVerb, script.Name)))
                        {
                            //向下找function使用情形
                            string[] retNamespaceFunctionName = strVerb.Split(new char[] { '.' }, 3);

                            if (retNamespaceFunctionName.Length == 2) //for check function w/ namespace
                            {
                                if (NamespaceParser.Global.IsDefined(retNamespaceFunctionName[0]))
                                    break;
                                else
                                {
                                    if (m_config.Preset.IsPreset(retNamespaceFunctionName[0]) == false)
                                    {
                                        throw new ELException("E1017");
                                    }

                                    scriptDoc = m_fncMap.GetFunc(retNamespaceFunctionName[1], retNamespaceFunctionName[0]);
                                }
                            }
                            else if (retNamespaceFunctionName.Length == 3)
                            {
                                if (string.Compare(retNamespaceFunctionName[2], "GetQuote", true) == 0)
                                {
                                    break;
                                }
                            }
                            else  //function w/o namespace
                            {
                                scriptDoc = m_fncMap.GetFunc(strVerb, script.UserID);
                            }

                            if (scriptDoc != null)
                            {
                                if (m_config.Preset.IsPreset(scriptDoc.UserID) == false || scriptDoc.UserID.Equals(script.UserID, StringComparison.OrdinalIgnoreCase))
                                {
                                    if (!UserFuncList.Contains(scriptDoc))
                                        UserFuncList.Add(scriptDoc);

                                    break;
                                }
                            }
                        }
                        //-----------------------------------------------------------------------------------

                        if (NotSupportWordParser.Global.IsDefined(strVerb))
                            break;

                        //check if it's word begins of Basic Audit reserve words
                        string strBasicAuditReserveWords = "";
                        NotSupportWordParser.Global.IsBeginWithReserve(strVerb, ref strBasicAuditReserveWords);
                    }
                    break;
                #endregion

                #region FunctionExpSemi
                // Calls with bracket suffixes are reduced without any dependency or declaration
                // work.
                case RuleConstants.RULE_FUNCTIONEXPSEMI_IDENTIFIER_LPAREN_RPAREN_LBRACKET_RBRACKET_SEMI:
                case RuleConstants.RULE_FUNCTIONEXPSEMI_IDENTIFIER_LBRACKET_RBRACKET_LPAREN_RPAREN_SEMI:
                    break;

                #endregion
            }   // switch
        }
    }
}
