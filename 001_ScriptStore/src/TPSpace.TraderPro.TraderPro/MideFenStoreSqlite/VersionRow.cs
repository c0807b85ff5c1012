using System;
using BrideVo.Script;

//----- 版本控制用 -----//
namespace XQScriptStore
{
    class VersionRow
    {
        public int Version
        {
            get;
            set;
        }

        public VersionRow()
        {
        }

        public VersionRow(VersionDoc doc)
        {
            Version = doc.Version;
        }
    }
}
