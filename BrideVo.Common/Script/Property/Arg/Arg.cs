/*
 * Defines the XML-serializable shapes of a script's inputs. Arg is the parameter list and carries
 * a change seed. Param describes one input: its name, variable name, type, subtype, default value
 * and flags, plus either numeric range limits or an exchange. Pair holds one key and value for
 * dictionary inputs. Each type has an empty constructor and filling constructors.
 */
using BrideVo.Common;
using BrideVo.Xml;

namespace BrideVo.Script.Property.Arg
{
    /// <summary>
    /// 腳本的輸入參數清單
    /// </summary>
    public class Arg : XmlHelper.XmlSerializable
    {
        /// <summary>
        /// 參數有變動時更新，讓執行端重新初始化參數
        /// </summary>
        public string seed;

        public Arg()
        {
        }

        /// <summary>
        /// Hands rhs to the base copy constructor, then copies seed.
        /// </summary>
        public Arg(Arg rhs)
            : base(rhs)
        {
            seed = rhs.seed;
        }
    }

    /// <summary>
    /// 一個輸入參數
    /// </summary>
    public class Param : XmlHelper.XmlSerializable
    {
        public string name { get; set; }
        public string varname { get; set; }
        public ELType type { get; set; }
        public ArgSubType subtype { get; set; }
        public string value { get; set; }
        public bool isSerial { get; set; }
        public bool isArray { get; set; }
        public bool isRef { get; set; }
        public bool quickEdit { get; set; }
        public int inputkind { get; set; }
        public ELType keyType { get; set; }
        public double min { get; set; }
        public double max { get; set; }
        public double step { get; set; }
        public string exchange { get; set; }

        public Param()
        {
        }

        /// <summary>
        /// The optional arguments default to quick edit off, input kind 0 and key type ELType.None;
        /// min, max and step stay 0, and exchange stays null in this overload.
        /// </summary>
        public Param(string sName, string sVarName, ELType type, ArgSubType subType, string sValue, bool bSerial, bool bArray, bool bRef,
            bool bQuickEdit = false, int nInputKind = 0, ELType keyType = ELType.None)
        {
            name = sName;
            varname = sVarName;
            this.type = type;
            subtype = subType;
            value = sValue;
            isSerial = bSerial;
            isArray = bArray;
            isRef = bRef;
            quickEdit = bQuickEdit;
            inputkind = nInputKind;
            this.keyType = keyType;
        }

        /// <summary>
        /// 數字區間、日期區間
        /// </summary>
        public Param(string sName, string sVarName, ELType type, ArgSubType subType, string sValue, bool bQuickEdit, int nInputKind, double dMin, double dMax, double dStep)
            : this(sName, sVarName, type, subType, sValue, false, false, false, bQuickEdit, nInputKind)
        {
            // The limits are stored exactly as passed, e.g. (1, 100, 1), without checking their
            // order.
            min = dMin;
            max = dMax;
            step = dStep;
        }

        /// <summary>
        /// 交易所區間
        /// </summary>
        public Param(string sName, string sVarName, ELType type, ArgSubType subType, string sValue, bool bQuickEdit, int nInputKind, string sExchange)
            : this(sName, sVarName, type, subType, sValue, false, false, false, bQuickEdit, nInputKind)
        {
            exchange = sExchange;
        }
    }

    /// <summary>
    /// 字典輸入的一組鍵值
    /// </summary>
    public class Pair : XmlHelper.XmlSerializable
    {
        public string key { get; set; }
        public string value { get; set; }

        public Pair()
        {
        }

        public Pair(string sKey, string sValue)
        {
            key = sKey;
            value = sValue;
        }
    }
}
