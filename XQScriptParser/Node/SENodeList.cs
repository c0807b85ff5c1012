/*
 * Ordered container of argument nodes that flattens nested lists as they are added. Add drops
 * null, keeps an SEBracketNodeList as a single entry, and splices in the children of any other
 * SENodeList. Indexer, Count, IndexOf, ToString and both enumerators all work on the one Arguments
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVo.Common;
using System.Collections;

namespace XQScriptParser.Node
{
    public class SENodeList : SENode, IEnumerable<SENode>
    {
        public ListTemp<SENode> Arguments = new ListTemp<SENode>();

        public SENodeList(ELParserImp parser)
            : base(parser)
        {
        }

        public SENodeList(ELParserImp parser, params SENode[] nodes)
            : base(parser)
        {
            foreach (SENode node in nodes)
            {
                this.Add(node);
            }
        }

        public SENodeList(SENodeList arg)
            : base(arg)
        {
            Arguments = new ListTemp<SENode>(arg.Arguments);
        }

        public virtual void Add(SENode node)
        {
            if (node == null) return;

            // A bracket list is stored as one element rather than spliced.
            if (node is SEBracketNodeList)
            {
                Arguments.Add(node);
                return;
            }

            // Flattens one level: adding [a, b] to [x] gives [x, a, b]. Children are added
            // directly, so lists inside them are not flattened again, and null children are kept.
            if (node is SENodeList)
            {
                foreach (SENode nd1 in node as SENodeList)
                {
                    Arguments.Add(nd1);
                }
            }
            else
            {
                Arguments.Add(node);
            }
        }

        /// <summary>
        /// Each item goes through Add, so the same null and flattening rules apply.
        /// </summary>
        public virtual void AddRange(IEnumerable<SENode> list)
        {
            foreach (SENode node in list)
            {
                Add(node);
            }
        }

        /// <summary>
        /// The setter replaces in place; callers use it to swap named-argument wrappers for their
        /// values.
        /// </summary>
        public SENode this[int idx]
        {
            get
            {
                return Arguments[idx];
            }
            set
            {
                Arguments[idx] = value;
            }
        }

        public Int32 Count
        {
            get { return Arguments.Count; }
        }

        public Int32 IndexOf(SENode node)
        {
            return Arguments.IndexOf(node);
        }

        public override SENode Clone()
        {
            return new SENodeList(this);
        }

        /// <summary>
        /// Joins the children's ToString output with ", ".
        /// </summary>
        public override string ToString()
        {
            return String.Join(", ", this.Select(x => x.ToString()).ToArray());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (SENode node in Arguments)
            {
                yield return node;
            }
        }

        IEnumerator<SENode> IEnumerable<SENode>.GetEnumerator()
        {
            foreach (SENode node in Arguments)
            {
                yield return node;
            }
        }
    }
}
