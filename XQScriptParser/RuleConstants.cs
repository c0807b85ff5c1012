namespace XQScriptParser
{
    /// <summary>
    /// Rules of the EL grammar (Grammar/EL.cgt); each value is the rule's index there, i.e. its
    /// order in the grammar text, 0-based. Names follow GOLD's template: head, then the rule's terminals.
    /// Change this list and the grammar together.
    /// </summary>
    public enum RuleConstants : int
    {
        /// <summary>
        /// A source with no statements, or only comments, reduces by the empty Program rule, so
        /// SyntaxCheck accepts it.
        /// </summary>
        RULE_PROGRAM                                                           =   0,   // <Program> ::= <Statements>
        RULE_PROGRAM2                                                          =   1,   // <Program> ::=
        /// <summary>
        /// List rules such as this one are left-recursive, so an LR parser reduces the statements
        /// in source order, first to last.
        /// </summary>
        RULE_STATEMENTS                                                        =   2,   // <Statements> ::= <Statements> <Statement>
        RULE_STATEMENTS2                                                       =   3,   // <Statements> ::= <Statement>
        /// <summary>
        /// Statement forms end with their own ';'. The matching Element forms (58-65) have none,
        /// because an Element is followed by the ';' of the enclosing if or for.
        /// </summary>
        RULE_STATEMENT                                                         =   4,   // <Statement> ::= <InputDeclStmt>
        RULE_STATEMENT2                                                        =   5,   // <Statement> ::= <VarDeclStmt>
        RULE_STATEMENT3                                                        =   6,   // <Statement> ::= <ArrayDeclStmt>
        RULE_STATEMENT4                                                        =   7,   // <Statement> ::= <EmptyStatement>
        RULE_STATEMENT5                                                        =   8,   // <Statement> ::= <BlockSemi>
        RULE_STATEMENT6                                                        =   9,   // <Statement> ::= <IfStatement>
        RULE_STATEMENT7                                                        =  10,   // <Statement> ::= <IfElseStatement>
        RULE_STATEMENT8                                                        =  11,   // <Statement> ::= <OnceStatement>
        RULE_STATEMENT9                                                        =  12,   // <Statement> ::= <SwitchStatement>
        RULE_STATEMENT10                                                       =  13,   // <Statement> ::= <WhileStatement>
        RULE_STATEMENT11                                                       =  14,   // <Statement> ::= <RepeatStatement>
        RULE_STATEMENT12                                                       =  15,   // <Statement> ::= <ForStatement>
        RULE_STATEMENT13                                                       =  16,   // <Statement> ::= <BreakStatement>
        RULE_STATEMENT14                                                       =  17,   // <Statement> ::= <ReturnStatement>
        RULE_STATEMENT15                                                       =  18,   // <Statement> ::= <AssignmentStatementSemi>
        RULE_STATEMENT16                                                       =  19,   // <Statement> ::= <FunctionExpSemi>
        /// <summary>
        /// A lone ';' is a complete statement.
        /// </summary>
        RULE_EMPTYSTATEMENT_SEMI                                               =  20,   // <EmptyStatement> ::= ';'
        RULE_RETURNELEMENT_RETURN                                              =  21,   // <ReturnElement> ::= return
        RULE_RETURNSTATEMENT_RETURN_SEMI                                       =  22,   // <ReturnStatement> ::= return ';'
        RULE_BREAKELEMENT_BREAK                                                =  23,   // <BreakElement> ::= break
        RULE_BREAKSTATEMENT_SEMI                                               =  24,   // <BreakStatement> ::= <BreakElement> ';'
        /// <summary>
        /// Block is the Element form used after then, else and for. It never takes a ';'.
        /// </summary>
        RULE_BLOCK_BEGIN_END                                                   =  25,   // <Block> ::= begin end
        RULE_BLOCK_BEGIN_END2                                                  =  26,   // <Block> ::= begin <Statements> end
        /// <summary>
        /// As a statement, an empty "begin end" needs no ';', but a non-empty block must end with
        /// "end;".
        /// </summary>
        RULE_BLOCKSEMI_BEGIN_END                                               =  27,   // <BlockSemi> ::= begin end
        RULE_BLOCKSEMI_BEGIN_END_SEMI                                          =  28,   // <BlockSemi> ::= begin <Statements> end ';'
        RULE_IFELEMENT_IF_THEN                                                 =  29,   // <IfElement> ::= if <Expression> then <Element>
        RULE_IFELEMENT_IF_THEN_ELSE                                            =  30,   // <IfElement> ::= if <Expression> then <Element> else <Element>
        RULE_IFSTATEMENT_IF_THEN_SEMI                                          =  31,   // <IfStatement> ::= if <Expression> then <Element> ';'
        RULE_IFELSESTATEMENT_IF_THEN_ELSE_SEMI                                 =  32,   // <IfElseStatement> ::= if <Expression> then <Element> else <Element> ';'
        /// <summary>
        /// The condition is optional; "once x = 1;" and "once x = 1 y = 2;" both parse, by 34 and
        /// 33.
        /// </summary>
        RULE_ONCESTATEMENT_ONCE                                                =  33,   // <OnceStatement> ::= once <Expression> <Statement>
        RULE_ONCESTATEMENT_ONCE2                                               =  34,   // <OnceStatement> ::= once <Statement>
        /// <summary>
        /// The body of a switch must have at least one case. Each case body is one Statement, so it
        /// carries its own ';'.
        /// </summary>
        RULE_SWITCHSTATEMENT_SWITCH_BEGIN_END_SEMI                             =  35,   // <SwitchStatement> ::= switch <Expression> begin <CaseStatements> end ';'
        RULE_CASESTATEMENTS                                                    =  36,   // <CaseStatements> ::= <CaseStatements> <CaseStatement>
        RULE_CASESTATEMENTS2                                                   =  37,   // <CaseStatements> ::= <CaseStatement>
        /// <summary>
        /// A case label is an Arguments list, so one case may list several values separated by
        /// commas. Because Arguments may be empty (171), "case :" also parses.
        /// </summary>
        RULE_CASESTATEMENT_CASE_COLON                                          =  38,   // <CaseStatement> ::= case <Arguments> ':' <Statement>
        RULE_CASESTATEMENT_DEFAULT_COLON                                       =  39,   // <CaseStatement> ::= default ':' <Statement>
        /// <summary>
        /// These are the Element forms of assignment, with no ';'. 53-54 are the statement forms.
        /// </summary>
        RULE_ASSIGNMENTSTATEMENT_IDENTIFIER                                    =  40,   // <AssignmentStatement> ::= Identifier <AssignMethod> <Expression>
        /// <summary>
        /// An indexed target takes an Arguments list, so "a[1,2] = 3" assigns into two dimensions.
        /// </summary>
        RULE_ASSIGNMENTSTATEMENT_IDENTIFIER_LBRACKET_RBRACKET                  =  41,   // <AssignmentStatement> ::= Identifier '[' <Arguments> ']' <AssignMethod> <Expression>
        RULE_ASSIGNMENTSTATEMENTSEMI_IDENTIFIER_SEMI                           =  42,   // <AssignmentStatementSemi> ::= Identifier <AssignMethod> <Expression> ';'
        RULE_ASSIGNMENTSTATEMENTSEMI_IDENTIFIER_LBRACKET_RBRACKET_SEMI         =  43,   // <AssignmentStatementSemi> ::= Identifier '[' <Arguments> ']' <AssignMethod> <Expression> ';'
        /// <summary>
        /// The same '=' terminal is also the equality operator (123) and a prefix operator (149).
        /// The parser state decides which one applies.
        /// </summary>
        RULE_ASSIGNMETHOD_EQ                                                   =  44,   // <AssignMethod> ::= '='
        RULE_ASSIGNMETHOD_PLUSEQ                                               =  45,   // <AssignMethod> ::= '+='
        RULE_ASSIGNMETHOD_MINUSEQ                                              =  46,   // <AssignMethod> ::= '-='
        RULE_ASSIGNMETHOD_TIMESEQ                                              =  47,   // <AssignMethod> ::= '*='
        RULE_ASSIGNMETHOD_DIVEQ                                                =  48,   // <AssignMethod> ::= '/='
        /// <summary>
        /// The body is a full Statement, so "while c x = 1;" ends with the body's own ';'.
        /// </summary>
        RULE_WHILESTATEMENT_WHILE                                              =  49,   // <WhileStatement> ::= while <Expression> <Statement>
        /// <summary>
        /// repeat takes a statement list directly, so no begin/end is needed around several
        /// statements.
        /// </summary>
        RULE_REPEATSTATEMENT_REPEAT_UNTIL_SEMI                                 =  50,   // <RepeatStatement> ::= repeat <Statements> until <Expression> ';'
        /// <summary>
        /// The loop range is part of the Expression: "i = 1 to 10" parses as the Expression "1 to
        /// 10" (114).
        /// </summary>
        RULE_FORELEMENT_FOR_IDENTIFIER_EQ                                      =  51,   // <ForElement> ::= for Identifier '=' <Expression> <Element>
        RULE_FORSTATEMENT_FOR_IDENTIFIER_EQ_SEMI                               =  52,   // <ForStatement> ::= for Identifier '=' <Expression> <Element> ';'
        /// <summary>
        /// A bare identifier followed by ';' is a call statement with no arguments.
        /// </summary>
        RULE_FUNCTIONEXPSEMI_IDENTIFIER_SEMI                                   =  53,   // <FunctionExpSemi> ::= Identifier ';'
        RULE_FUNCTIONEXPSEMI_IDENTIFIER_LPAREN_RPAREN_SEMI                     =  54,   // <FunctionExpSemi> ::= Identifier '(' <Arguments> ')' ';'
        RULE_FUNCTIONEXPSEMI_IDENTIFIER_LBRACKET_RBRACKET_SEMI                 =  55,   // <FunctionExpSemi> ::= Identifier '[' <Arguments> ']' ';'
        /// <summary>
        /// Call and index can be chained in either order (56 and 57), but only once each.
        /// </summary>
        RULE_FUNCTIONEXPSEMI_IDENTIFIER_LPAREN_RPAREN_LBRACKET_RBRACKET_SEMI   =  56,   // <FunctionExpSemi> ::= Identifier '(' <Arguments> ')' '[' <Arguments> ']' ';'
        RULE_FUNCTIONEXPSEMI_IDENTIFIER_LBRACKET_RBRACKET_LPAREN_RPAREN_SEMI   =  57,   // <FunctionExpSemi> ::= Identifier '[' <Arguments> ']' '(' <Arguments> ')' ';'
        /// <summary>
        /// A bare identifier is an Element, so "if c then f;" parses without parentheses.
        /// </summary>
        RULE_ELEMENT_IDENTIFIER                                                =  58,   // <Element> ::= Identifier
        RULE_ELEMENT                                                           =  59,   // <Element> ::= <AssignmentStatement>
        RULE_ELEMENT2                                                          =  60,   // <Element> ::= <IfElement>
        RULE_ELEMENT3                                                          =  61,   // <Element> ::= <ForElement>
        RULE_ELEMENT4                                                          =  62,   // <Element> ::= <Block>
        RULE_ELEMENT5                                                          =  63,   // <Element> ::= <BreakElement>
        RULE_ELEMENT6                                                          =  64,   // <Element> ::= <ReturnElement>
        RULE_ELEMENT7                                                          =  65,   // <Element> ::= <FunctionExp>
        /// <summary>
        /// The list must sit between "input:" and ';'. Entries may be empty (72).
        /// </summary>
        RULE_INPUTDECLSTMT_INPUT_COLON_SEMI                                    =  66,   // <InputDeclStmt> ::= input ':' <InputDeclarationList> ';'
        RULE_INPUTDECLARATIONLIST_COMMA                                        =  67,   // <InputDeclarationList> ::= <InputDeclarationList> ',' <InputDeclaration>
        RULE_INPUTDECLARATIONLIST                                              =  68,   // <InputDeclarationList> ::= <InputDeclaration>
        /// <summary>
        /// DeclType may be empty (111), so the type keyword in front of an input is optional.
        /// </summary>
        RULE_INPUTDECLARATION_IDENTIFIER_LPAREN_RPAREN                         =  69,   // <InputDeclaration> ::= <DeclType> Identifier '(' <Arguments> ')'
        /// <summary>
        /// For array inputs the ranks are Identifiers, unlike variable arrays (103-104), which take
        /// DecLiteral.
        /// </summary>
        RULE_INPUTDECLARATION_IDENTIFIER_LBRACKET_RBRACKET_LPAREN_RPAREN       =  70,   // <InputDeclaration> ::= <DeclType> Identifier '[' <InputArrayRankList> ']' '(' <InDefault> ')'
        RULE_INPUTDECLARATION_IDENTIFIER_LBRACKET_RBRACKET_LPAREN_COMMA_RPAREN =  71,   // <InputDeclaration> ::= <DeclType> Identifier '[' <InputArrayRankList> ']' '(' <InDefault> ',' <Arguments> ')'
        /// <summary>
        /// Because this alternative is empty, "input: ;" and "input: a(1),;" both parse.
        /// </summary>
        RULE_INPUTDECLARATION                                                  =  72,   // <InputDeclaration> ::=
        RULE_INDEFAULT                                                         =  73,   // <InDefault> ::= <Expression>
        /// <summary>
        /// A default can be a type name instead of a value, e.g. "a[n](NumericArray)".
        /// </summary>
        RULE_INDEFAULT2                                                        =  74,   // <InDefault> ::= <InitType>
        RULE_INPUTARRAYRANKLIST_COMMA_IDENTIFIER                               =  75,   // <InputArrayRankList> ::= <InputArrayRankList> ',' Identifier
        RULE_INPUTARRAYRANKLIST_IDENTIFIER                                     =  76,   // <InputArrayRankList> ::= Identifier
        /// <summary>
        /// These type names are terminals of their own. They are valid only where InDefault or
        /// Arguments (167, 170) allows them.
        /// </summary>
        RULE_INITTYPE_NUMERIC                                                  =  77,   // <InitType> ::= Numeric
        RULE_INITTYPE_NUMERICARRAY                                             =  78,   // <InitType> ::= NumericArray
        RULE_INITTYPE_NUMERICARRAYREF                                          =  79,   // <InitType> ::= NumericArrayRef
        RULE_INITTYPE_NUMERICREF                                               =  80,   // <InitType> ::= NumericRef
        RULE_INITTYPE_NUMERICSERIES                                            =  81,   // <InitType> ::= NumericSeries
        RULE_INITTYPE_NUMERICSIMPLE                                            =  82,   // <InitType> ::= NumericSimple
        RULE_INITTYPE_STRING                                                   =  83,   // <InitType> ::= String
        RULE_INITTYPE_STRINGARRAY                                              =  84,   // <InitType> ::= StringArray
        RULE_INITTYPE_STRINGARRAYREF                                           =  85,   // <InitType> ::= StringArrayRef
        RULE_INITTYPE_STRINGREF                                                =  86,   // <InitType> ::= StringRef
        RULE_INITTYPE_STRINGSERIES                                             =  87,   // <InitType> ::= StringSeries
        RULE_INITTYPE_STRINGSIMPLE                                             =  88,   // <InitType> ::= StringSimple
        RULE_INITTYPE_TRUEFALSE                                                =  89,   // <InitType> ::= TrueFalse
        RULE_INITTYPE_TRUEFALSEARRAY                                           =  90,   // <InitType> ::= TrueFalseArray
        RULE_INITTYPE_TRUEFALSEARRAYREF                                        =  91,   // <InitType> ::= TrueFalseArrayRef
        RULE_INITTYPE_TRUEFALSEREF                                             =  92,   // <InitType> ::= TrueFalseRef
        RULE_INITTYPE_TRUEFALSESERIES                                          =  93,   // <InitType> ::= TrueFalseSeries
        RULE_INITTYPE_TRUEFALSESIMPLE                                          =  94,   // <InitType> ::= TrueFalseSimple
        /// <summary>
        /// Each variable needs an initial value in parentheses. The Intrabarpersist and DeclType
        /// parts before the name are both optional (113, 111).
        /// </summary>
        RULE_VARDECLSTMT_VARIABLE_COLON_SEMI                                   =  95,   // <VarDeclStmt> ::= variable ':' <VarDeclarationList> ';'
        RULE_VARDECLARATIONLIST_COMMA                                          =  96,   // <VarDeclarationList> ::= <VarDeclarationList> ',' <VarDeclaration>
        RULE_VARDECLARATIONLIST                                                =  97,   // <VarDeclarationList> ::= <VarDeclaration>
        RULE_VARDECLARATION_IDENTIFIER_LPAREN_RPAREN                           =  98,   // <VarDeclaration> ::= <Intrabarpersist> <DeclType> Identifier '(' <Expression> ')'
        RULE_ARRAYDECLSTMT_ARRAY_COLON_SEMI                                    =  99,   // <ArrayDeclStmt> ::= array ':' <ArrayDeclarationList> ';'
        RULE_ARRAYDECLARATIONLIST_COMMA                                        = 100,   // <ArrayDeclarationList> ::= <ArrayDeclarationList> ',' <ArrayDeclaration>
        RULE_ARRAYDECLARATIONLIST                                              = 101,   // <ArrayDeclarationList> ::= <ArrayDeclaration>
        /// <summary>
        /// ArrayRankList may be empty (105), so "arr[](0)" parses with no dimensions given.
        /// </summary>
        RULE_ARRAYDECLARATION_IDENTIFIER_LBRACKET_RBRACKET_LPAREN_RPAREN       = 102,   // <ArrayDeclaration> ::= <Intrabarpersist> <DeclType> Identifier '[' <ArrayRankList> ']' '(' <Expression> ')'
        /// <summary>
        /// to and downto bind more loosely than any other operator, and both sides are OrExp. So "a
        /// to b to c" is a syntax error, while "a + 1 to b * 2" groups as "(a + 1) to (b * 2)".
        /// </summary>
        RULE_ARRAYRANKLIST_COMMA_DECLITERAL                                    = 103,   // <ArrayRankList> ::= <ArrayRankList> ',' DecLiteral
        RULE_ARRAYRANKLIST_DECLITERAL                                          = 104,   // <ArrayRankList> ::= DecLiteral
        RULE_ARRAYRANKLIST                                                     = 105,   // <ArrayRankList> ::=
        RULE_DECLTYPE_INT                                                      = 106,   // <DeclType> ::= int
        RULE_DECLTYPE_FLOAT                                                    = 107,   // <DeclType> ::= float
        RULE_DECLTYPE_DOUBLE                                                   = 108,   // <DeclType> ::= double
        RULE_DECLTYPE_STRING                                                   = 109,   // <DeclType> ::= String
        RULE_DECLTYPE_BOOL                                                     = 110,   // <DeclType> ::= bool
        RULE_DECLTYPE                                                          = 111,   // <DeclType> ::=
        RULE_INTRABARPERSIST_INTRABARPERSIST                                   = 112,   // <Intrabarpersist> ::= IntrabarPersist
        RULE_INTRABARPERSIST                                                   = 113,   // <Intrabarpersist> ::=
        RULE_EXPRESSION_TO                                                     = 114,   // <Expression> ::= <OrExp> to <OrExp>
        RULE_EXPRESSION_DOWNTO                                                 = 115,   // <Expression> ::= <OrExp> downto <OrExp>
        RULE_EXPRESSION                                                        = 116,   // <Expression> ::= <OrExp>
        RULE_OREXP_OR                                                          = 117,   // <OrExp> ::= <OrExp> or <XorExp>
        RULE_OREXP                                                             = 118,   // <OrExp> ::= <XorExp>
        /// <summary>
        /// The Crosses operators are single two-word terminals on the same level as '&lt;' and
        /// '&gt;'. So "a Crosses Above b + 1" compares a with "b + 1".
        /// </summary>
        RULE_XOREXP_XOR                                                        = 119,   // <XorExp> ::= <XorExp> xor <AndExp>
        RULE_XOREXP                                                            = 120,   // <XorExp> ::= <AndExp>
        RULE_ANDEXP_AND                                                        = 121,   // <AndExp> ::= <AndExp> and <EqualityExp>
        RULE_ANDEXP                                                            = 122,   // <AndExp> ::= <EqualityExp>
        RULE_EQUALITYEXP_EQ                                                    = 123,   // <EqualityExp> ::= <EqualityExp> '=' <CompareExp>
        RULE_EQUALITYEXP_LTGT                                                  = 124,   // <EqualityExp> ::= <EqualityExp> '<>' <CompareExp>
        RULE_EQUALITYEXP                                                       = 125,   // <EqualityExp> ::= <CompareExp>
        /// <summary>
        /// "1 + 2 * 3" reduces "2 * 3" in MultiExp first, giving 7.
        /// </summary>
        RULE_COMPAREEXP_LT                                                     = 126,   // <CompareExp> ::= <CompareExp> '<' <AddExp>
        RULE_COMPAREEXP_GT                                                     = 127,   // <CompareExp> ::= <CompareExp> '>' <AddExp>
        RULE_COMPAREEXP_LTEQ                                                   = 128,   // <CompareExp> ::= <CompareExp> '<=' <AddExp>
        RULE_COMPAREEXP_GTEQ                                                   = 129,   // <CompareExp> ::= <CompareExp> '>=' <AddExp>
        /// <summary>
        /// Prefix operators take a Value, not another UnaryExp. So "- -x" and "not not x" fail, and
        /// "-a * b" is "(-a) * b".
        /// </summary>
        RULE_COMPAREEXP_CROSSESABOVE                                           = 130,   // <CompareExp> ::= <CompareExp> 'Crosses Above' <AddExp>
        RULE_COMPAREEXP_CROSSESOVER                                            = 131,   // <CompareExp> ::= <CompareExp> 'Crosses Over' <AddExp>
        RULE_COMPAREEXP_CROSSESBELOW                                           = 132,   // <CompareExp> ::= <CompareExp> 'Crosses Below' <AddExp>
        /// <summary>
        /// Comparison operators can also be used as prefix operators, so "&lt; 5" is a complete
        /// expression.
        /// </summary>
        RULE_COMPAREEXP_CROSSESUNDER                                           = 133,   // <CompareExp> ::= <CompareExp> 'Crosses Under' <AddExp>
        RULE_COMPAREEXP                                                        = 134,   // <CompareExp> ::= <AddExp>
        RULE_ADDEXP_PLUS                                                       = 135,   // <AddExp> ::= <AddExp> '+' <MultiExp>
        RULE_ADDEXP_MINUS                                                      = 136,   // <AddExp> ::= <AddExp> '-' <MultiExp>
        RULE_ADDEXP                                                            = 137,   // <AddExp> ::= <MultiExp>
        RULE_MULTIEXP_TIMES                                                    = 138,   // <MultiExp> ::= <MultiExp> '*' <UnaryExp>
        RULE_MULTIEXP_DIV                                                      = 139,   // <MultiExp> ::= <MultiExp> '/' <UnaryExp>
        RULE_MULTIEXP                                                          = 140,   // <MultiExp> ::= <UnaryExp>
        RULE_UNARYEXP_MINUS                                                    = 141,   // <UnaryExp> ::= '-' <Value>
        RULE_UNARYEXP_PLUS                                                     = 142,   // <UnaryExp> ::= '+' <Value>
        /// <summary>
        /// default is a Value as well as a case label (39).
        /// </summary>
        RULE_UNARYEXP_NOT                                                      = 143,   // <UnaryExp> ::= not <Value>
        RULE_UNARYEXP_LT                                                       = 144,   // <UnaryExp> ::= '<' <Value>
        /// <summary>
        /// A bracketed list is a Value on its own.
        /// </summary>
        RULE_UNARYEXP_GT                                                       = 145,   // <UnaryExp> ::= '>' <Value>
        /// <summary>
        /// Indexing is a left-recursive postfix, so "a[1][2]" applies two indexes in turn.
        /// </summary>
        RULE_UNARYEXP_LTEQ                                                     = 146,   // <UnaryExp> ::= '<=' <Value>
        RULE_UNARYEXP_GTEQ                                                     = 147,   // <UnaryExp> ::= '>=' <Value>
        RULE_UNARYEXP_LTGT                                                     = 148,   // <UnaryExp> ::= '<>' <Value>
        RULE_UNARYEXP_EQ                                                       = 149,   // <UnaryExp> ::= '=' <Value>
        RULE_UNARYEXP                                                          = 150,   // <UnaryExp> ::= <Value>
        RULE_VALUE                                                             = 151,   // <Value> ::= <Literal>
        /// <summary>
        /// FunctionExp requires parentheses. A bare identifier is parsed as a Value instead (153).
        /// </summary>
        RULE_VALUE2                                                            = 152,   // <Value> ::= <FunctionExp>
        /// <summary>
        /// Named arguments use ':='. Plain '=' inside an argument is equality.
        /// </summary>
        RULE_VALUE_IDENTIFIER                                                  = 153,   // <Value> ::= Identifier
        /// <summary>
        /// The left part may be the empty list (171), so "f(, 1)" parses as an empty first argument
        /// followed by 1.
        /// </summary>
        RULE_VALUE_DEFAULT                                                     = 154,   // <Value> ::= default
        RULE_VALUE_LPAREN_RPAREN                                               = 155,   // <Value> ::= '(' <Expression> ')'
        RULE_VALUE_LBRACKET_RBRACKET                                           = 156,   // <Value> ::= '[' <Arguments> ']'
        RULE_VALUE_LBRACKET_RBRACKET2                                          = 157,   // <Value> ::= <Value> '[' <Arguments> ']'
        RULE_LITERAL_DECLITERAL                                                = 158,   // <Literal> ::= DecLiteral
        RULE_LITERAL_REALLITERAL                                               = 159,   // <Literal> ::= RealLiteral
        /// <summary>
        /// This empty alternative lets "f()" parse. It also lets an empty argument appear before
        /// any comma.
        /// </summary>
        RULE_LITERAL_STRINGLITERAL                                             = 160,   // <Literal> ::= StringLiteral
        RULE_LITERAL_TRUE                                                      = 161,   // <Literal> ::= true
        RULE_LITERAL_FALSE                                                     = 162,   // <Literal> ::= false
        RULE_FUNCTIONEXP_IDENTIFIER_LPAREN_RPAREN                              = 163,   // <FunctionExp> ::= Identifier '(' <Arguments> ')'
        RULE_NAMEDPARAMETER_IDENTIFIER_COLONEQ                                 = 164,   // <NamedParameter> ::= Identifier ':=' <Expression>
        RULE_ARGUMENTS_COMMA                                                   = 165,   // <Arguments> ::= <Arguments> ',' <Expression>
        RULE_ARGUMENTS_COMMA2                                                  = 166,   // <Arguments> ::= <Arguments> ',' <NamedParameter>
        RULE_ARGUMENTS_COMMA3                                                  = 167,   // <Arguments> ::= <Arguments> ',' <InitType>
        RULE_ARGUMENTS                                                         = 168,   // <Arguments> ::= <Expression>
        RULE_ARGUMENTS2                                                        = 169,   // <Arguments> ::= <NamedParameter>
        RULE_ARGUMENTS3                                                        = 170,   // <Arguments> ::= <InitType>
        RULE_ARGUMENTS4                                                        = 171    // <Arguments> ::=
    }
}
