/*
 * Holds five settable values for one script result in a class deriving from
 * XmlHelper.XmlSerializable.
 */
using System;
using BrideVo.Xml;

namespace CompileServer.Result
{
    public class Script : XmlHelper.XmlSerializable
    {
        public string ID { get; set; }
        public int Type { get; set; }
        public int Num { get; set; }
        public int pos { get; set; }
        public string Dec { get; set; }
    }
}
