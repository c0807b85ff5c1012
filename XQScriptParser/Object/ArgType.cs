namespace XQScriptParser.Object
{
    /// <summary>
    /// BIF 參數型態（陣列 = 對應的 ELType + 3）
    /// </summary>
    enum ArgType
    {
        /// <summary>
        /// Scalar codes share their numeric values with the matching ELType members.
        /// Compare_ELType_ArgType relies on that when it compares the two as integers.
        /// </summary>
        None = 0,
        Numeric = 1,
        TrueFalse = 2,
        String = 3,
        /// <summary>
        /// Array members sit exactly 3 above their scalar member, so 1 + 3 = 4. The XML uses the
        /// codes 13 to 15 for these instead, and SetArgType maps them here.
        /// </summary>
        NumericArray = 4,
        TrueFalseArray = 5,
        StringArray = 6,
        File = 25
    }

    /// <summary>
    /// BIF 參數之間的型態關係（BIF.xml 的屬性名稱）
    /// </summary>
    enum ArgRelation
    {
        equ,
        neq
    }
}
