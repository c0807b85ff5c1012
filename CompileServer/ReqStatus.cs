using BrideVo;

namespace CompileServer
{
    public enum ReqStatus : ushort
    {
        //0 = success; 1 = fail; 2 = parse error; 3 = translatation error; 4 = compile error
        SUCCESS = 0, FAIL = 1, PARSE_ERROR, TRANSLATATION_ERROR, COMPILE_ERROR, 
        //上传的文件中没有定义Input，无法编译
        NOT_DEFINE_INPUT,
        //映射剧本的参数组名字写错了，这样会导致源代码不能正常转录为节点树
        WRONG_PRESET_GROUP_NAME,
        /// <summary>
        /// These continue implicitly as 7 through 10; inserting a member earlier renumbers every
        /// later code.
        /// </summary>
        ERROR_LOAD_SCRIPTDOCHELPER, ERROR_URL, DELETE_DLL_ERROR, SCRIPT_NOT_EXIST
    }
}
