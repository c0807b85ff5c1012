/*
 * Checks the script language front end: SyntaxParse for grammar alone, ParseHelper for the full
 * parse against user functions, and TranslateHelper for the C++ produced from the parsed tree.
 * Translate runs parse then translate inside a work stage and returns the header and C++ text,
 * which the tests search for fragments; other tests expect ELException error codes with their line
 * and position. The rest cover parser reuse after a failure, numbers under a comma culture,
 * declaration-word rewriting, field lookup, variable XML export and the list of user functions a
 * script calls.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using BrideVo.Common;
using BrideVo.Script;
using BrideVo.Script.Property.Arg;
using XQScriptParser;
using XQScriptParser.Object;
using XQScriptParser.Var;
using XQScriptTranslator;
using Xunit;

namespace Program.Tests
{
    public class ParserTests
    {
        const string User = "PARSER1";

        static GlobalConfig Login()
        {
            // Every test logs in as the same user with the SQLite store configuration.
            return GlobalConfig.GetConfig("APP1", User, "StoreSqlite.config");
        }

        static ScriptDoc Script(ScriptType type, string sName, string sXS, ELType retType = ELType.None)
        {
            return new ScriptDoc { ID = "ID" + sName, Name = sName, AppID = "APP1", UserID = User, Scripttype = (int)type, RetType = retType, XS = sXS };
        }

        // A user function MyAvg(Price, Length) as the store hands it to the parser
        static FuncDocMap UserFunctions()
        {
            var fnc = Script(ScriptType.Function, "MyAvg", "MyAvg = Average(Price, Length);", ELType.Numeric);
            // Price and Length become the function's two parameters in this order, so a call such
            // as MyAvg(Close, Length) resolves with two arguments.
            fnc.ParamList.Add(new Param("Price", "Price", ELType.Numeric, ArgSubType.None, "", true, false, false));
            fnc.ParamList.Add(new Param("Length", "Length", ELType.Numeric, ArgSubType.None, "", false, false, false));
            var map = new FuncDocMap();
            map.AddFunc(fnc);
            return map;
        }

        // Parses and translates as the compiler does; returns the script's header and C++
        static string Translate(GlobalConfig config, ScriptDoc script, FuncDocMap map)
        {
            // Parsing and translation both run inside a work stage on the temp folder, disposed
            // once the text is read.
            using (config.CreateWorkStage(GlobalConfig.TempDir))
            {
                // TranslateScript leaves its output in the script's HCode and CPPCode rather than
                // returning it; by then the script's ParamList, PlotList and UserFunctionList are
                // filled too.
                new TranslateHelper(config).TranslateScript(script, new ParseHelper(config).ParseScript(script, map, true), "tw");
                return script.HCode + script.CPPCode;
            }
        }

        [Fact]
        public void IndicatorParsesIntoATreeThatTranslatesEveryPart()
        {
            // One script touching inputs, variables, an array, if, for, switch, a user function
            // call, an array function and a plot, so one translation covers each part.
            var script = Script(ScriptType.Indicator, "MyInd", @"input: Length(10), Ratio(1.5, ""Ratio"");
variable: diff(0), i(0);
array: arr[10](0);
if Close > Close[1] then diff = Close - Close[1] else diff = 0;
for i = 1 to 10 begin arr[i] = Average(Close, Length); end;
switch (diff) begin case 1, 2: diff = 2; case > 5: diff = 5; default: diff = 0; end;
Value1 = MyAvg(Close, Length) * Ratio;
Value2 = Array_Sum(arr, 1, 10);
Plot1(Average(Close, Length), ""MA"");");

            using (var config = Login())
            {
                var cpp = Translate(config, script, UserFunctions());

                Assert.Contains("IVarPrimitive<double>* _Length;", cpp);
                // Inputs are numbered from 0 in declaration order, so Length is input 0 with its
                // default 10.
                Assert.Contains("_Length = GetInput_DBL(0, 10);", cpp);
                Assert.Contains("_arr.SetScriptBase(this, 1, 10);", cpp);
                // Close[1] becomes an offset of 1 in F_DBL, plain Close an offset of 0.
                Assert.Contains("if ((Greater(F_DBL(TA_Close, 0, FREQ::None), F_DBL(TA_Close, 1, FREQ::None))))", cpp);
                Assert.Contains("for (_i.Set(0, ForFrom(1,10)); LessEq(_i.Get(0), ForTo(1,10)); _i.Set(0, _i.Get(0) + 1))", cpp);
                Assert.Contains("_arr.Set(0,BIF::Average(this, F_DBL(TA_Close, 0, FREQ::None),(double)_Length->Get(0)),1,INT(_i.Get(0)));", cpp);
                // A case listing 1, 2 becomes an OR of equality tests, and case > 5 becomes a
                // later else-if on Greater.
                Assert.Contains("if (Eq(sVar[0], 1) || Eq(sVar[0], 2))", cpp);
                Assert.Contains("else if (((Greater(sVar[0],5))))", cpp);
                // The MyAvg call becomes a function object, fnc_1, given its two arguments.
                Assert.Contains("fnc_1->SetArgumentCount(2);", cpp);
                Assert.Contains("_Value1.Set(0, (fnc_1->Get(0) * _Ratio->Get(0)));", cpp);
                Assert.Contains("_Value2.Set(0, BIF::Array_Sum(_arr,(double)1,(double)10));", cpp);
                Assert.Contains("plotData1->SetPoint(", cpp);
                Assert.Equal(new[] { "Length", "Ratio" }, script.ParamList.GetChilds<Param>().Select(p => p.name));
                Assert.Equal("MA", script.PlotList.GetPlotCollection().Single().name);
                // No width was given in Plot1, so the plot's width is 0.
                Assert.Equal(0u, script.PlotList.GetPlotCollection().Single().width);
                Assert.True(script.UserFunctionList.Contains("MyAvg"));
            }
        }

        [Fact]
        public void FunctionSensorAndFilterParseWithTheirTypesRules()
        {
            using (var config = Login())
            {
                var fnc = Script(ScriptType.Function, "MyFunc", "input: Length(numericsimple); MyFunc = Average(Close, Length)[1];", ELType.Numeric);
                // The function's own name on the left of the assignment translates to its return
                // variable; with a null map no user functions are known.
                Assert.Contains("_RetVal.Set(0, BIF::Average(", Translate(config, fnc, null));
                Assert.True(fnc.ParamList.GetChilds<Param>().Single().name == "Length");

                var sensor = Script(ScriptType.Sensor, "MySensor", @"if Close crosses above Average(Close, 5) then begin RetMsg = ""up""; RetVal = 1; end;");
                Assert.Contains("BIF::SetRetMsg(this, \"up\");", Translate(config, sensor, null));

                // OutputField2 comes first in the source and is emitted as field 1, so output
                // fields are numbered in order of appearance, not by the digit in their name.
                var filter = Script(ScriptType.Filter, "MyFilter", @"OutputField2(Volume); SetOutputName1(""Close""); OutputField1(Close); if Volume > 1000 then RetVal = 1;");
                var cpp = Translate(config, filter, null);
                Assert.Contains("BIF::OnOutputField(this, 1, F_DBL(TA_Volume, 0, FREQ::None));", cpp);
                Assert.Contains("m_extSvcFilterField->OnOutputFieldName(1, std::string(\"欄位2\").c_str());", cpp);
                Assert.Contains("BIF::OnOutputField(this, 2, F_DBL(TA_Close, 0, FREQ::None));", cpp);

                // Each script type rejects what belongs to another: RetMsg in an indicator and a
                // plot in a filter give E1030, and the input type numeric in an indicator gives
                // E1022.
                var ex = Assert.Throws<ELException>(() => new ParseHelper(config).ParseScript(Script(ScriptType.Indicator, "I", @"RetMsg = ""x"";"), null, true));
                Assert.Equal("E1030", ex.ErrorCode);
                ex = Assert.Throws<ELException>(() => new ParseHelper(config).ParseScript(Script(ScriptType.Filter, "F", "Plot1(Close);"), null, true));
                Assert.Equal("E1030", ex.ErrorCode);
                ex = Assert.Throws<ELException>(() => new ParseHelper(config).ParseScript(Script(ScriptType.Indicator, "I", "input: Length(numeric);"), null, true));
                Assert.Equal("E1022", ex.ErrorCode);
            }
        }

        [Fact]
        public void NestedOnceStatementsEachMarkTheirOwnFlagDone()
        {
            using (var config = Login())
            {
                var cpp = Translate(config, Script(ScriptType.Indicator, "I", "once (Close > 0) begin value1 = 1; once (Close > 1) value2 = 2; end; Plot1(value1);"), null);

                // Each once block gets its own flag, OnceVar_0 for the outer and OnceVar_1 for the
                // inner, each set true in the generated code.
                Assert.Contains("if (!OnceVar_0[0]&&(", cpp);
                Assert.Contains("OnceVar_0[0]=true;", cpp);
                Assert.Contains("OnceVar_1[0]=true;", cpp);
            }
        }

        // The argument after the frequency is the field's param, which Close has none of
        [Theory]
        [InlineData(@"value1 = GetField(""Close"", ""D"", 1);")]
        [InlineData(@"value1 = GetFieldDate(""Close"", ""D"", 1);")]
        [InlineData(@"value1 = GetSymbolField(""2330.TW"", ""Close"", ""D"", 1);")]
        public void APositionalParamOfAFieldFunctionIsChecked(string sXS)
        {
            using (var config = Login())
                Assert.Equal("E1071", Assert.Throws<ELException>(() => new ParseHelper(config).ParseScript(Script(ScriptType.Indicator, "I", sXS + " Plot1(value1);"), null, true)).ErrorCode);
        }

        [Theory]
        [InlineData("value1 = 1;\nvalue2 = # 2;", "E0003", 2, 10)]
        [InlineData("if value1 > 1\n Plot1(value1);", "E0004", 2, 2)]
        [InlineData("value1 = 1", "E1041", 1, 11)]
        [InlineData("value1 = 1; { not closed", "E0005", 1, 13)]
        public void SyntaxErrorsGiveTheirCodeAndPosition(string sXS, string sCode, int nLine, int nPos)
        {
            using (Login())
            {
                var ex = Assert.Throws<ELException>(() => ParseHelper.SyntaxParse(Script(ScriptType.Indicator, "I", sXS), true));
                Assert.Equal(new object[] { sCode, nLine, nPos }, new object[] { ex.ErrorCode, ex.SrcLineNumber, ex.SrcPosition });
            }
        }

        [Theory]
        [InlineData("Plot(1);", "E1038", 1, 1)]
        [InlineData("input: Mode(1, \"Mode\", inputkind:=Dict([1, 1],\n [2, 2, 3])); Plot1(Mode);", "E1068", 2, 2)]
        [InlineData("CallFunction;", "E1036", 1, 1)]
        [InlineData("SetInputName;", "E1035", 1, 1)]
        public void SemanticErrorsGiveTheirCodeAndPosition(string sXS, string sCode, int nLine, int nPos)
        {
            using (var config = Login())
            {
                var ex = Assert.Throws<ELException>(() => new ParseHelper(config).ParseScript(Script(ScriptType.Indicator, "I", sXS), null, true));
                Assert.Equal(new object[] { sCode, nLine, nPos }, new object[] { ex.ErrorCode, ex.SrcLineNumber, ex.SrcPosition });
            }
        }

        [Fact]
        public void SyntaxParseAcceptsAValidScriptAndParseRejectsUnknownNames()
        {
            using (var config = Login())
            {
                Assert.True(ParseHelper.SyntaxParse(Script(ScriptType.Indicator, "I", "if Close > Open then Plot1(Close);"), true));
                Assert.Contains("THEN", Assert.Throws<ELException>(() => ParseHelper.SyntaxParse(Script(ScriptType.Indicator, "I", "if Close > Open Plot1(Close);"), true)).Message);
                // Each of the three entry points must report the missing THEN with the word
                // appearing once in the message.
                foreach (var parse in new Func<ScriptDoc, object>[] { s => ParseHelper.SyntaxParse(s, true), s => new ParseHelper(config).ParseScript(s, null, true), s => new ParseHelper(config).ParseToGetFuncList(s, null, true) })
                    Assert.Single(Regex.Matches(Assert.Throws<ELException>(() => parse(Script(ScriptType.Indicator, "I", "if Close > Open Plot1(Close);"))).Message, "THEN").Cast<Match>());

                var ex = Assert.Throws<ELException>(() => new ParseHelper(config).ParseScript(Script(ScriptType.Indicator, "I", "value1 = Nothing + 1;"), null, true));
                // Column 10 is where Nothing starts; an unknown function name gets the same code
                // as an unknown variable.
                Assert.Equal(new object[] { "E1013", 1, 10 }, new object[] { ex.ErrorCode, ex.SrcLineNumber, ex.SrcPosition });
                Assert.Equal("E1013", Assert.Throws<ELException>(() => new ParseHelper(config).ParseScript(Script(ScriptType.Indicator, "I", "value1 = NoFunc(1);"), null, true)).ErrorCode);
            }
        }

        [Fact]
        public void AParserUsedAgainAfterAFailedScriptNumbersTheInputsFromZero()
        {
            using (var config = Login())
            using (config.CreateWorkStage(GlobalConfig.TempDir))
            {
                // The parser is built once and reused; the failed script declares input A, and the
                // second parse must still number Length as input 0, so no input count carries over
                // from the failure.
                var parser = new ELParserImp(GrammarFactory.GetGrammar(true), null, config);
                Assert.Throws<ELException>(() => parser.Parse(Script(ScriptType.Indicator, "Bad", "input: A(1); value1 = Nothing;")));
                var script = Script(ScriptType.Indicator, "I", "input: Length(10); Plot1(Length);");
                new TranslateHelper(config).TranslateScript(script, parser.Parse(script), "tw");
                Assert.Contains("_Length = GetInput_DBL(0, 10);", script.CPPCode);
            }
        }

        [Fact]
        public void NumbersReadAndTranslateWithADotUnderACommaCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // German culture writes decimals with a comma; the previous culture is restored in
            // finally so later tests on this thread keep theirs.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (var config = Login())
                {
                    var script = Script(ScriptType.Indicator, "I", "input: Ratio(1.5, inputkind:=NumRange(0.5, 10, 0.5)); Plot1(Close * 2.25 * Ratio);");
                    var cpp = Translate(config, script, null);
                    Assert.Contains("_Ratio = GetInput_DBL(0, 1.5);", cpp);
                    Assert.Contains("* 2.25)", cpp);
                    var param = script.ParamList.GetChilds<Param>().Single();
                    // The input's default stays the source text, while the NumRange bounds and
                    // step are read as doubles with the dot.
                    Assert.Equal(new object[] { "1.5", 0.5, 10.0, 0.5 }, new object[] { param.value, param.min, param.max, param.step });
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DeclarationWordsAreUnifiedOnlyAsWholeWordsOutsideStrings()
        {
            var sXS = "vars: myvar(0); Switch (myvar) Begin Case myvar: Print(\"inputs: \", myvar); End;";
            // transfer rewrites in place through ref: vars: becomes variable:, while inputs:
            // inside the string and myvar, which contains var, are left alone.
            UnityWord.Global.transfer(ref sXS);
            Assert.Equal("variable: myvar(0); Switch (myvar) Begin Case myvar: Print(\"inputs: \", myvar); End;", sXS);
        }

        [Fact]
        public void FieldsAreFoundByNameAloneAndVariablesExportTheirLanguageType()
        {
            var close = FieldIDParser.QueryByName("Close", ScriptType.Indicator, BrideVo.Common.FieldType.FieldType.TA);
            // Leaving out the script type, or passing ScriptType.None, must find the same field as
            // naming the indicator type.
            Assert.Equal(new[] { close, close }, new[] { FieldIDParser.QueryByName("Close"), FieldIDParser.QueryByName("Close", ScriptType.None, BrideVo.Common.FieldType.FieldType.TA) });
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("Vars"));
            // VarMapXML writes one child element per variable, whose type attribute gives the
            // language type by name.
            new VarMap { { "Ratio", new VarBase("Ratio", ELType.Numeric, false, false, false, true, 0, false) } }.VarMapXML(doc.DocumentElement);
            Assert.Equal("Numeric", ((XmlElement)doc.DocumentElement.FirstChild).GetAttribute("type"));
        }

        [Fact]
        public void DependencyParseFindsTheUserFunctionsAScriptCalls()
        {
            using (var config = Login())
            {
                var map = UserFunctions();
                var script = Script(ScriptType.Indicator, "I", @"value1 = Average(Close, 5) + MyAvg(Close, 5);
if Close crosses above value1 then value2 = 1;");
                // Only functions from the map are listed: the built-in Average is not, nor
                // anything implied by crosses above.
                Assert.Equal(new[] { "MyAvg" }, new ParseHelper(config).ParseToGetFuncList(script, map, true).Select(f => f.Name));

                script = Script(ScriptType.Indicator, "I", @"MyAvg(Close, 3); value1 = CallFunction(""MyAvg"", Close, 3);");
                // MyAvg called directly and again by name through CallFunction is still listed
                // once.
                Assert.Equal(new[] { "MyAvg" }, new ParseHelper(config).ParseToGetFuncList(script, map, true).Select(f => f.Name));
                // A script calling only built-ins lists nothing.
                Assert.Empty(new ParseHelper(config).ParseToGetFuncList(Script(ScriptType.Indicator, "I", "value1 = Highest(High, 5);"), map, true));
            }
        }
    }
}
