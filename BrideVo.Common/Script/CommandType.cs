namespace BrideVo.Script
{
    /// <summary>
    /// @UUID: 3E7EC099-619B-44cd-B9CE-A560E7EBF6D5DG4E2BBF-F31B-4577-91A8-630D6B3F6D38
    /// </summary>
    public enum CompileStatus
    {
        None = 0,				// zero
        OK = 1,						// scp & dat(if any) & dll(if any) & dep(if any) compile all correct
        ParseError = 2,				// XS Syntax error
        TranslateError = 3,			// XS Semicode error
        DependencyError = 4,		// XS Dependency error
        CompileError = 5,			// XS Source code error
        DBError = 6,   				// XS DB error
        DLLError = 7,				// XS error when doing DLL thing
        Error = 8,			// UNKNOWN error
        ScriptNotExist = 9  //script doesn't exist.
    }

    /// <summary>
    /// 腳本的緊急程度，存在 StatusMask 的位元中（編譯成功後清除）
    /// </summary>
    [System.Flags]
    public enum UrgentLevel
    {
        /// <summary>
        /// These flags occupy bits 8 to 10. Normal is its own bit rather than zero, so "no level
        /// set" and Normal remain distinguishable.
        /// </summary>
        Normal = 0x100,
        Important = 0x200,
        UrgentImportant = 0x400
    }
}
