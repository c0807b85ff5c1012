/*
 * Keeps a script's variables in a case-insensitive dictionary keyed by name. It turns them into
 * XML Var elements, clones, 1-based input positions, and translator statements for names that
 * UtilityTranslate treats as predeclared. ELTreeImp calls NodeTranslate before translating the
 * statement tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XQScriptParser.Object;
using BrideVo.Common;

namespace XQScriptParser.Var
{
    public class VarMap : Dictionary<string, IVarBase>
    {
        public VarMap() : base(StringComparer.CurrentCultureIgnoreCase)
        {
        }

        /// <summary>
        /// Replaces any existing entry with the same name, ignoring case, rather than throwing. The
        /// key is stored as the name was passed.
        /// </summary>
        public IVarBase CreateVar(string strName, ELType elType, bool IsSeries, bool IsArray, bool IsRef, bool IsInput, int ArrayDim, bool bIsIntrabarpersist)
        {
            IVarBase vb = new VarBase(strName, elType, IsSeries, IsArray, IsRef, IsInput, ArrayDim, bIsIntrabarpersist);
            this[strName] = vb;
            return vb;
        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing.
        /// </summary>
        public IVarBase GetVar(string strName)
        {
            IVarBase var;
            if(TryGetValue( strName, out var))
            {
                return var;
            }
            return null;
        }
        /// <summary>
        /// Appends one Var element per entry under the given node, with name, type, ref, serial and
        /// array attributes. Input, dimension and intrabarpersist are not written. The node must
        /// belong to a document.
        /// </summary>
        public void VarMapXML(XmlNode VMapNode)
        {
            foreach (KeyValuePair<string, IVarBase>  pair in this)
            {
                XmlNode InfoNode = AddElement("Var", "", VMapNode);
                AddAttribute("name", pair.Key, InfoNode);
                AddAttribute("type", pair.Value.BaseType.ToString(), InfoNode);
                AddAttribute("ref", pair.Value.IsRef.ToString(), InfoNode);
                AddAttribute("serial", pair.Value.IsSerial.ToString(), InfoNode);
                AddAttribute("array", pair.Value.IsArray.ToString(), InfoNode);
            }
        }
        private static XmlNode AddElement(string tagName, string textContent, XmlNode parent)
        {
            XmlNode nd = parent.OwnerDocument.CreateElement(tagName);
            parent.AppendChild(nd);
            // An empty string still adds a text node; only null skips it.
            if (textContent != null)
            {
                XmlNode text = parent.OwnerDocument.CreateTextNode(textContent);
                nd.AppendChild(text); 
            }
            return nd; 
        }
        private static XmlNode AddAttribute(string attributeName, string textContent, XmlNode parent)
        {
            XmlAttribute Attr = parent.OwnerDocument.CreateAttribute(attributeName);
            Attr.Value = textContent;
            parent.Attributes.Append(Attr);
            return Attr;
        }

        //把varmap中的变量复制到新的varmap中
        public VarMap Clone()
        {
            // Builds new VarBase objects from each entry's properties, so changing IsSerial or
            // IsRef on the clone leaves the original untouched. New keys come from Name, which may
            // differ in case from the original key.
            VarMap result = new VarMap();
            if (this != null)
            {
                foreach (KeyValuePair<string, IVarBase> var in this)
                {
                    IVarBase varBase = var.Value;
                    if (result.GetVar(var.Key) == null)
                    {
                        result.CreateVar(varBase.Name, varBase.BaseType, varBase.IsSerial, varBase.IsArray, varBase.IsRef, varBase.IsInput, varBase.ArrayDim, varBase.IsIntrabarpersist);
                    }
                }
            }
            return result;
        }
        //只获得inputindex
        public int GetInputIndex(string sName)
        {
            // Counts only input variables, in dictionary enumeration order, starting at 1. The
            // name match is exact and case-sensitive, unlike lookups in the map, and 0 means not
            // found. Example: inputs A then B give B the index 2.
            int iStartIndex = 1;
            if (this != null)
            {
                foreach (KeyValuePair<string, IVarBase> pair in this)
                {
                    if (pair.Value.IsInput)
                    {
                        if (pair.Key == sName)
                        {
                            return iStartIndex;
                        }
                        else
                            iStartIndex++;
                    }
                }
            }
            return 0;
        }
        //返回成员内容 暂时全部在外面生成；
        public string NodeTranslate(IELTranslator translator)
        {
            //这里生成的  头文件，source构造种，变量类型声明  IntrabarPersist..
            if (this != null)
            {
                foreach (KeyValuePair<string, IVarBase> pair in this)
                {
                    // Only predeclared numeric or condition names produce code; all other names
                    // are skipped. Each one gets constructor statements, a Reset at evaluation
                    // init, pre-eval-bar statements ending with Restore, and then a header member.
                    if (UtilityTranslate.isPreDeclNum(pair.Key) || UtilityTranslate.isPreDeclCond(pair.Key))
                    {
                        translator.AddCPPConstructorStatement(UtilityTranslate.cppConstructor(pair.Value, null));
                        //intrabarpersist 变量定义放在construct里面同时添加save 内容
                        translator.AddCPPConstructorStatement(UtilityTranslate.cppVarIntrabarpersist(pair.Value));
                        translator.AddCPPEvalInitStatement(string.Format("{0}.Reset();", UtilityTranslate.cppName(pair.Value)));
                        translator.AddCPPPreEvalBarStatement(UtilityTranslate.cppEvalBar(pair.Value, null, null));
                        translator.AddCPPPreEvalBarStatement(UtilityTranslate.cppName(pair.Value) + ".Restore();");
                        //只有前生成NUM 和COND 放在头文件，source中；并需要给header中添加变量声明；
                        translator.AddHMemberStatement(UtilityTranslate.hMember(pair.Value));
                    }
                }
            }
            else
            {
                throw new Exception("VarMap.NodeTranslate: varmap is null");
            }
            
            // Always returns null; all output goes through the translator.
            return null;
        }
    }
}
