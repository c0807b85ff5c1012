/*
 * Carries a script error as an error code plus the source line and position where it was found,
 * and builds the exception text by looking that code up in one of three localized resource tables
 * chosen by GlobalConfig.ErrMsgCulture. Each constructor hands its arguments to a
 * FormatExceptionMsg overload, which fills the looked-up template with string.Format before the
 * base Exception stores the result as Message.
 */
using System;
using System.Linq;
using System.Text;

namespace XQScriptParser
{
    public class ELException : Exception
    {
        public int SrcLineNumber { get; set; }

        public int SrcPosition { get; set; }

        public string ErrorCode { get; set; }

        /// <summary>
        /// Each read looks the text up again under the current culture setting, so it can differ
        /// from Message if the culture changed after construction; values assigned to it are not
        /// stored.
        /// </summary>
        public string ErrorMsg
        {
            get
            {
                return GetErrMsg(this.ErrorCode);
            }
            set { }
        }

        /// <summary>
        /// Syntax-error form: strErrCode is stored, but the message comes from ERR_SYNTAX or
        /// ERR_SYNTAX_EOF, chosen by the unexpected token, not from strErrCode.
        /// </summary>
        public ELException(string strErrCode, string strUnexpectedToc, string[] expectedSymbol, int nLineNumber, int nLinePos)
            : base(FormatExceptionMsg(expectedSymbol, strUnexpectedToc))
        {
            this.ErrorCode = strErrCode;
            this.SrcLineNumber = nLineNumber;
            this.SrcPosition = nLinePos;
        }
        /// <summary>
        /// SrcLineNumber and SrcPosition stay 0 with this overload.
        /// </summary>
        public ELException(string strErrCode)
            : base(FormatExceptionMsg(strErrCode))
        {
            this.ErrorCode = strErrCode;
        }
        public ELException(string strErrCode, int nLineNumber, int nLinePos)
            : base(FormatExceptionMsg(strErrCode))
        {
            this.ErrorCode = strErrCode;
            this.SrcLineNumber = nLineNumber;
            this.SrcPosition = nLinePos;
        }

        public ELException(string strErrCode, int nLineNumber, int nLinePos, Exception innerException)
            : base(FormatExceptionMsg(strErrCode), innerException)
        {
            this.ErrorCode = strErrCode;
            this.SrcLineNumber = nLineNumber;
            this.SrcPosition = nLinePos;

        }

        /// <summary>
        /// strArgs fill the {n} placeholders of the looked-up template; a call with no extra
        /// arguments binds to the three-argument constructor instead.
        /// </summary>
        public ELException(string strErrCode, int nLineNumber, int nLinePos, params object[] strArgs)
            : base(FormatExceptionMsg(strErrCode, strArgs))
        {
            this.ErrorCode = strErrCode;
            this.SrcLineNumber = nLineNumber;
            this.SrcPosition = nLinePos;

        }


        private static string FormatExceptionMsg(string strErrCode)
        {
            return GetErrMsg(strErrCode);
        }

        private static string FormatExceptionMsg(string strErrCode, params object[] strArgs)
        {
            return string.Format(GetErrMsg(strErrCode), strArgs);
        }

        private static string FormatExceptionMsg(string[] expectedSymbol, string strUnexpectedToc)
        {
            StringBuilder expectedSymbolSB = new StringBuilder();

            // Quotes each symbol and joins them with commas, e.g. {"a", "b"} gives "a", "b"; an
            // empty array gives an empty list.
            foreach (string ss in expectedSymbol)
            {
                expectedSymbolSB.Append(string.Format("\"{0}\"", ss));
                if (ss != expectedSymbol[expectedSymbol.Length - 1])
                {
                    expectedSymbolSB.Append(", ");
                }
            }
            // The EOF template receives only the list, as {0}; the other receives the token as {0}
            // and the list as {1}.
            if (strUnexpectedToc == "(EOF)")
            {
                return string.Format(GetErrMsg(ErrorCodeTable.ERR_SYNTAX_EOF), expectedSymbolSB);
            }
            else
            {
                return string.Format(GetErrMsg(ErrorCodeTable.ERR_SYNTAX), strUnexpectedToc, expectedSymbolSB);
            }
        }

        public static string GetErrMsg(string strErrCode)
        {

            string errMsgData;

            // The culture is matched case-insensitively, and any value other than EN, TW or CN
            // throws rather than falling back. ResourceManager.GetString returns null for a code
            // with no entry, and string.Format in the formatting overloads rejects a null template
            // with ArgumentNullException.
            if (BrideVo.Common.GlobalConfig.ErrMsgCulture.ToUpper() == "EN") //en-us
            {
                errMsgData = BrideVo.Common.ErrorMsgTableEn.ResourceManager.GetString(strErrCode, BrideVo.Common.ErrorMsgTableEn.Culture);
            }
            else if (BrideVo.Common.GlobalConfig.ErrMsgCulture.ToUpper() == "TW") //zh-TW
            {
                errMsgData = BrideVo.Common.ErrorMsgTableCh.ResourceManager.GetString(strErrCode, BrideVo.Common.ErrorMsgTableCh.Culture);
            }
            else if (BrideVo.Common.GlobalConfig.ErrMsgCulture.ToUpper() == "CN") //zh-CN
            {
                errMsgData = BrideVo.Common.ErrorMsgTableCn.ResourceManager.GetString(strErrCode, BrideVo.Common.ErrorMsgTableCn.Culture);
            }
            else
            {
                throw new Exception("Load error msg failed");
            }

            return errMsgData;
        }
    }
}
