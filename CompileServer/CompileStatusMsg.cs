/*
 * Maps compile status codes to localized message text. The constant table holds the resource keys
 * that GetMsg looks up. GetMsg picks one of three generated resource tables from the configured
 * message culture, and ReqTaskException builds the same key shape from a numeric status.
 */
using System;
using System.Text;
using BrideVo.Common;

namespace CompileServer
{
    /// <summary>
    /// Each key is STATUS followed by four digits, the same shape ReqTaskException produces with
    /// the format STATUS{0:0000}.
    /// </summary>
    public class CompileStatusMsgTable
    {
        public const string STATUS_SUCCESS = "STATUS0000";
        public const string STATUS_FAIL = "STATUS0001";
        public const string STATUS_PARSE_ERROR = "STATUS0002";
        public const string STATUS_TRANSLATATION_ERROR = "STATUS0003";
        public const string STATUS_COMPILE_ERROR = "STATUS0004";
        public const string STATUS_NOT_DEFINE_INPUT = "STATUS0005";
        public const string STATUS_WRONG_PRESET_GROUP_NAME = "STATUS0006";
        public const string STATUS_ERROR_LOAD_SCRIPTDOCHELPER = "STATUS0007";
        public const string STATUS_ERROR_URL = "STATUS0008";
        public const string STATUS_DELETE_DLL_ERROR = "STATUS0009";
        public const string STATUS_SCRIPT_NOT_EXIST = "STATUS0010";
    }


    public class CompileStatusMsg
    {
        public static string GetMsg(string strErrCode)
        {
            // The setting is upper-cased before comparing, so "en" and "En" both select the
            // English table. The table's Culture starts null, and ResourceManager treats a null
            // culture as the current UI culture.
            if (GlobalConfig.ErrMsgCulture.ToUpper() == "EN")
            {
                return XQLynxHelper.CompileStatusMsgTableEn.ResourceManager.GetString(strErrCode, XQLynxHelper.CompileStatusMsgTableEn.Culture);
            }
            else if (GlobalConfig.ErrMsgCulture.ToUpper() == "TW")
            {
                return XQLynxHelper.CompileStatusMsgTableCh.ResourceManager.GetString(strErrCode, XQLynxHelper.CompileStatusMsgTableCh.Culture);
            }
            else if (GlobalConfig.ErrMsgCulture.ToUpper() == "CN")
            {
                return XQLynxHelper.CompileStatusMsgTableCn.ResourceManager.GetString(strErrCode, XQLynxHelper.CompileStatusMsgTableCn.Culture);
            }
            else
            {
                // Any other culture value is not looked up at all. The method throws instead of
                // falling back to a default table.
                throw new Exception("Load status msg failed");
            }
        }
    }
}
