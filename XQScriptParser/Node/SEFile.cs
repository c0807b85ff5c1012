/*
 * Builds a file-path node from a single string argument. The string's value is rewritten as a
 * directory with a trailing backslash plus the file name, and any [ScriptName] marker is replaced
 * by the current script name. Any failure while checking or rewriting the path is reported as
 * E1057. Translation emits the argument's translation with backslashes doubled, and a back
 * reference leaves the node unchanged.
 */
using System;
using System.Linq;
using BrideVo.Common;
using System.Text.RegularExpressions;

namespace XQScriptParser.Node
{
    class SEFile : SENode
    {
        SENode Arg;
        public SEFile(ELParserImp Parser, SENodeList args)
            : base(Parser)
        {
            if (args.Count != 1)
                throw new ELException("E1035", LineNumber, LinePosition, new object[] { "File", 1 });
            if (!(args[0] is SEString))
                throw new ELException("E1037", LineNumber, LinePosition, new object[] { NodeName, 1, ELType.String });
            try
            {
                SEString se = args[0] as SEString;
                string strPath = System.IO.Path.GetDirectoryName(se.Value);
                // Ensures the separator so the file name can be appended directly. If
                // GetDirectoryName yields null, the call here throws, and that failure also
                // becomes E1057.
                if (!strPath.EndsWith("\\",StringComparison.OrdinalIgnoreCase))
                    strPath += "\\";
                // Removes the quotes and the path root before splitting, so the drive part of an
                // absolute path, whose colon is not a valid file-name character, isn't checked.
                string[] arrPath = se.TokenText.Replace("\"", "").Replace(System.IO.Path.GetPathRoot(strPath), "").Split(new char[] { '\\' });
                char[] InvalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();
                // True when any segment holds a character from GetInvalidFileNameChars; the bare
                // exception only serves to reach the catch below.
                if ((from x in (from x in arrPath from p in x where InvalidFileNameChars.Contains(p) select p) select x).Any())
                    throw new Exception();
                se.Value = string.Format("{0}{1}", strPath, System.IO.Path.GetFileName(se.Value));
                se.Value = Regex.Replace(se.Value, "\\[ScriptName\\]", Parser.CurrentScript.Name, RegexOptions.IgnoreCase);
            }
            catch
            {
                throw new ELException("E1057", LineNumber, LinePosition, new object[] { NodeName });
            }

            Type = ELType.File;
            Arg = args[0];
        }
        public SEFile(SEFile node)
            : base(node)
        {
            this.Arg = node.Arg;
        }
        public override string NodeTranslate(BrideVo.Common.IELTranslator translator, bool bBreak, int nTab)
        {
            // Each backslash becomes two in the output, so a\b is emitted as a\\b.
            return this.Arg.NodeTranslate(translator, bBreak, nTab).Replace("\\", "\\\\");
        }

        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            return this;
        }

        public override string GetELCode()
        {
            return Arg.GetELCode();
        }

        public override SENode Clone()
        {
            return new SEFile(this);
        }

    }
}
