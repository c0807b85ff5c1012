/*
 * Exception that carries a request status and takes its message from the localized status table.
 */
using System;

namespace CompileServer
{
    public class ReqTaskException : System.ApplicationException
    {
        public ReqStatus CompileStatus { get; set; }

        /// <summary>
        /// The status number is padded to four digits to form the key, so a status of 4 gives
        /// STATUS0004. If the message culture is unsupported, GetMsg throws here and the
        /// constructor never completes.
        /// </summary>
        public ReqTaskException(ReqStatus compile_status)
            : base(CompileStatusMsg.GetMsg(string.Format("STATUS{0:0000}",
                                           (ushort)compile_status)))
        {
            CompileStatus = compile_status;
        }

        /// <summary>
        /// Same message lookup as above, with the inner exception kept as the cause.
        /// </summary>
        public ReqTaskException(ReqStatus compile_status, Exception innerException)
            : base(
            CompileStatusMsg.GetMsg(string.Format("STATUS{0:0000}", (ushort)compile_status)),
            innerException)
        {
            CompileStatus = compile_status;
        }
    }
}
