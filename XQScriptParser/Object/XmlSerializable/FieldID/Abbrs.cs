/*
 * Models the name sets of a field definition read from XML. Abbrs holds CDataName abbreviations
 * and treats two sets as equal when they share any entry. Names holds the names for one text
 * encoding, which is serialized through its code page. NamesCollection groups Names objects, and
 * adding a set whose encoding is already present merges its names into the existing set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static BrideVo.Xml.XmlHelper;
using BrideVo.Common;
using BrideVo.Attributes;

namespace XQScriptParser.Object.XmlSerializable.FieldID
{
    using XmlSerializable = BrideVo.Xml.XmlHelper.XmlSerializable;

    public class Abbrs:XmlSerializable
    {
        /// <summary>
        /// An overlap test, not set equality: it returns true as soon as one child of this is found
        /// in the other Abbrs. So [a,b] equals [b,c], and an empty Abbrs equals nothing, not even
        /// itself.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(!(obj is Abbrs))
                return false;
            foreach(XmlSerializable n in this)
            {
                if((obj as Abbrs).Contains(n))
                    return true;
            }
            return false;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override string ToString()
        {
            return string.Format("[{0}]", string.Join(",", (from item in this
                                                            select item.ToString()).ToArray()));
        }
        /// <summary>
        /// Each child is cast to CDataName, so every child must be one; the match uses CDataName's
        /// own Equals.
        /// </summary>
        public bool Contains(CDataName abbr)
        {
            foreach(XmlSerializable n in this)
            {
                if(((CDataName)n).Equals(abbr))
                    return true;
            }
            return false;
        }

        public List<string> GetNames()
        {
            return new List<string>(from item in GetChilds<CDataName>()
                   select item.Value);
        }
    }

    public class Names : XmlSerializable
    {
        [XmlIgnore]
        public Encoding Encoding { get; set; }
        [XmlIgnore]
        public List<string> names
        {
            get
            {
                return (from item in this
                        select item.ToString()).ToList();
            }
        }

        public Names(Encoding encoding)
		{
            this.Encoding = encoding;
		}
        /// <summary>
        /// Exposes the encoding as a code page number; setting it replaces Encoding with
        /// Encoding.GetEncoding for that number.
        /// </summary>
        public int codepage
        {
            get { return this.Encoding.CodePage; }
            set { this.Encoding = Encoding.GetEncoding(value); }
        }

        public override string ToString()
        {
            return string.Format("{{{0},[{1}]}}", Encoding.EncodingName, string.Join(",",(from item in this
                                               select item.ToString()).ToArray()));
        }

        /// <summary>
        /// Compares each child's text without regard to case.
        /// </summary>
        public bool Contains(string name)
        {
            return (from item in this
                    select item.ToString()).Any(item => {
                        return item.Equals(name, StringComparison.OrdinalIgnoreCase);
                    });
        }

        public override bool Equals(object obj)
        {
            if(obj is Names)
            {
                Names n = obj as Names;
                // One-way and case-sensitive: every name in this set must appear in the other,
                // which may hold more. Under the same code page, [a] equals [a,b], but [a,b] does
                // not equal [a].
                return this.codepage == n.codepage && (names.Except(n.names)).Count() == 0;
            }
            return base.Equals(obj);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class NamesCollection : IEnumerable<Names>
    {
        private List<Names> m_collection = new List<Names>();

        public NamesCollection() { }

        public NamesCollection(IEnumerable<Names> collection)
        {
            m_collection = new List<Names>(collection);
        }

        public List<string> GetNames(Encoding encoding = null)
        {
            List<string> l = new List<string>();
            foreach (Names n in this)
            {
                if (encoding != null)
                {
                    if (n.Encoding == encoding)
                        l.AddRange(n.names);
                }
                else
                    l.AddRange(n.names);
            }
            return l;
        }

        /// <summary>
        /// If an existing entry's Encoding matches the item's under ==, the item's names are
        /// appended to that entry and the item itself is not stored; otherwise the item is added as
        /// a new entry. The enumerable constructor bypasses this merge.
        /// </summary>
        public void Add(Names item)
        {
            foreach(Names n in this)
            {
                if(n.Encoding == item.Encoding)
                {
                    item.names.ForEach(new Action<string>((string name)=>{
                        n.Add(new CDataName(name));
                    }));
                    return;
                }
            }
            m_collection.Add(item);
        }
        
        /// <summary>
        /// Against another collection, the result is true when every Names in it has an equal Names
        /// here, which holds trivially for an empty collection. Against a string, it is true when
        /// any Names lists that string exactly.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(obj is NamesCollection)
            {
                NamesCollection ns = obj as NamesCollection;
                bool bRet = true;
                foreach(Names n in ns)
                {
                    bRet = this.Contains(n);
                    if(!bRet)
                        break;
                }
                return bRet;
            }
            if(obj is string)
            {
                foreach(Names n in this)
                {
                    if(n.names.Contains(obj as string))
                        return true;
                }
                return false;
            }
            return base.Equals(obj);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public bool Contains(Names names)
        {
            foreach (Names n in this)
            {
                if(n.Equals(names))
                    return true;
            }
            return false;
        }
        #region IEnumerable<Names>

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.m_collection.GetEnumerator();
        }

        IEnumerator<Names> IEnumerable<Names>.GetEnumerator()
        {
            return this.m_collection.GetEnumerator();
        }

        #endregion
    }
}
