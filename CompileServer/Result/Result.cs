/*
 * Data objects that ReqTask fills and then serializes as a reply. Result holds the request's ids,
 * script type, path and an overall status; Depend, Status and Line are added to it as children
 * describing dependencies, the outcome and per-error positions.
 */
using DJLibrary;
using BrideVo.Common;
using HttpSvc.Httpd;
using static BrideVo.Xml.XmlHelper;
namespace CompileServer.Result
{
    public class Result : XmlSerializable
    {
        public string AppID { get; set; }
        public string UID { get; set; }
        public int Type { get; set; }
        public ushort Status { get; set; }//{Execute：0; Error：1}
        public string Script { get; set; }
        public string PreserID { get; set; }
        public string ScriptID { get; set; }
    }
    
    public class Depend : XmlSerializable
    {
        public string ScriptID { get; set; }
        public int IsDirty { get; set; }//{False：0; True：1}
    }

    public class Status : XmlSerializable
    {
        /// <summary>
        /// Holds a ReqStatus value cast to ushort.
        /// </summary>
        public ushort Code { get; set; }
        public long Time { get; set; }
        public string ErrMsg { get; set; }
    }

    public class Line : XmlSerializable
    {
        public int Num { get; set; }//a line number of script
        public int pos { get; set; }
        public string Dec { get; set; }//an exception description of compile error
    }
}
