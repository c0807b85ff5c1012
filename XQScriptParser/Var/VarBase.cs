/*
 * Describes a script variable: its name, base type and flags. The implementation fixes every value
 * at construction except IsSerial and IsRef, which stay settable.
 */
using BrideVo.Common;

namespace XQScriptParser.Var
{
    public interface IVarBase
    {
        string Name { get; }
        ELType BaseType { get; }
        /// <summary>
        /// Settable through the interface, so callers can change the serial and reference status of
        /// a variable after it is created.
        /// </summary>
        bool IsSerial { get; set; }
        bool IsArray { get; }
        bool IsRef { get; set; }
        bool IsInput { get; }
        int ArrayDim { get; }
        bool IsIntrabarpersist { get; }
    }

    public class VarBase : IVarBase
    {
        /// <summary>
        /// Arguments are stored exactly as passed, with no checks. A variable that is not an array
        /// can still carry a nonzero dimension if a caller passes one.
        /// </summary>
        public VarBase(string strName, ELType type, bool bIsSerial, bool IsArray, bool IsRef, bool IsInput, int nArrayDim, bool bIsIntrabarpersist)
        {
            m_strName = strName;
            m_type = type;
            m_bIsSerial = bIsSerial;
            m_IsArray = IsArray;
            m_bIsRef = IsRef;
            m_IsInput = IsInput;
            m_nArrayDim = nArrayDim;
            m_bIsIntrabarpersist = bIsIntrabarpersist;
        }
        
        public string Name { get { return m_strName; } }

        public ELType BaseType { get { return m_type; } }

        public bool IsSerial { get { return m_bIsSerial; } set { m_bIsSerial = value; }}

        public bool IsArray { get { return m_IsArray; } }

        public bool IsRef { get { return m_bIsRef; } set { m_bIsRef = value; } }

        public bool IsInput { get { return m_IsInput; } }

        public int ArrayDim { get { return m_nArrayDim; } }

        public bool IsIntrabarpersist { get { return m_bIsIntrabarpersist; } }
        
        private string m_strName;
        private ELType m_type;
        private bool   m_bIsRef;
        private bool   m_bIsSerial;
        private bool   m_IsArray;
        private bool   m_IsInput;
        private int    m_nArrayDim;
        private bool   m_bIsIntrabarpersist;
    }
}
