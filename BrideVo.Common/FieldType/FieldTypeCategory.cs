/*
 * Describes rows of a field directory and checks them for duplicates. Each FieldDirectory keeps
 * its cells as strings in a list with one slot per DescriptionColumnIndex value. Typed properties
 * convert some cells: type maps between a type-name string and an ELType number, and categoryid
 * maps between category names and category IDs through the shared static Classes collection.
 * FieldDirectoryCollection refuses a second row whose elname matches an existing one, ignoring
 * case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrideVo.Attributes;

namespace BrideVo.Common.FieldType
{
    ///<summary>
    /// 欄位目錄
    ///</summary>
    public class FieldDirectory
    {
        ///<summary>
        /// 歸類集
        ///</summary>
        public static FieldCategoryCollection Classes = new FieldCategoryCollection();

        /// <summary>
        /// 欄位目錄單元格內容
        /// </summary>
        protected List<string> m_Fields;

        /// <summary>
        /// 构造函数
        /// </summary>
        public FieldDirectory()
        {
            // The list gets one null slot per DescriptionColumnIndex value, so every cell exists
            // but is null until it is set.
            m_Fields = new List<string>(Enumerable.Repeat<string>(null, Enum.GetValues(typeof(DescriptionColumnIndex)).Length));
        }

        ///<summary>
        /// 欄位目錄單元格
        ///</summary>
        [XmlIgnore]
        public string this[DescriptionColumnIndex ci]
        {
            // The cell's position is the value's index in the array from Enum.GetValues, which is
            // sorted by underlying value, so non-contiguous enum values still map to adjacent
            // slots. A value not defined in the enum gives index -1, and the list access then
            // throws.
            get { return m_Fields[Array.IndexOf(Enum.GetValues(typeof(DescriptionColumnIndex)), ci)]; }
            set { m_Fields[Array.IndexOf(Enum.GetValues(typeof(DescriptionColumnIndex)), ci)] = value; }
        }

        ///<summary>
        /// 欄位代號
        ///</summary>
        public string elname
        {
            // Reads slot 0 directly instead of going through the enum lookup.
            get { return m_Fields[0]; }
            set { m_Fields[0] = value; }
        }

        ///<summary>
        /// 欄位說明
        ///</summary>
        public string description
        {
            get { return m_Fields[1]; }
            set { m_Fields[1] = value; }
        }

        ///<summary>
        /// 欄位類型
        ///</summary>
        public int type
        {
            get
            {
                // "Double" and "Numeric" both read back as Numeric (1), and "String" reads back as
                // String (3). Every other text, including "TrueFalse" and "File", reads back as
                // None (0). A null cell makes this throw.
                string s = m_Fields[2];
                if (s.Equals("Double", StringComparison.Ordinal) || s.Equals("Numeric", StringComparison.Ordinal)) return (int)ELType.Numeric;
                if (s.Equals("String", StringComparison.Ordinal)) return (int)ELType.String;
                return (int)ELType.None;
            }
            // Stores the ELType name, so 1 is stored as "Numeric". An undefined number is stored
            // as its digits: 7 becomes "7", which the getter reads back as None.
            set { m_Fields[2] = ((ELType) value).ToString(); }
        }

        ///<summary>
        /// 欄位歸類代號
        ///</summary>
        public string categoryid
        {
            get
            {
                // Turns stored names into IDs. If Classes maps "A" to 1 and "B" to 2, the cell
                // "A;B" returns "1;2". A name missing from Classes makes this throw.
                List<string> list = new List<string>();
                foreach (var s in m_Fields[3].Split(';'))
                    list.Add(Classes[s].Id.ToString());
                return String.Join(";",list.ToArray());
            }
            set
            {
                List<string> list = new List<string>();
                // The reverse of the getter: "1;2" is stored as "A;B". A non-numeric part makes
                // int.Parse throw, and an unknown ID makes the Name lookup throw.
                foreach (var s in value.Split(';')) list.Add(FieldDirectory.Classes[int.Parse(s)].Name);
                m_Fields[3] = String.Join(";",list.ToArray());
            }
        }

        ///<summary>
        /// 欄位單位
        ///</summary>
        public string unit
        {
            // Finds the Unit column the same way as the indexer, so it follows the enum's order
            // rather than a fixed slot.
            get { return m_Fields[Array.IndexOf(Enum.GetValues(typeof(DescriptionColumnIndex)), DescriptionColumnIndex.Unit)]; }
            set { m_Fields[Array.IndexOf(Enum.GetValues(typeof(DescriptionColumnIndex)), DescriptionColumnIndex.Unit)] = value; }
        }
    }

    ///<summary>
    /// 欄位目錄集合
    ///</summary>
    public class FieldDirectoryCollection : ListTemp<FieldDirectory>
    {
        ///<summary>
        /// 添加欄位目錄項目
        ///</summary>
        ///<param name="fd">欄位目錄項目</param>
        public override void Add(FieldDirectory fd)
        {
            // Names are compared without regard to case, so "Close" and "close" conflict, and the
            // second one makes this throw InvalidDataException.
            if (this.FindByELName(fd.elname) != null) throw new InvalidDataException(string.Format("欄位目錄已經存在相同名稱的項目 {0}", fd.elname));
            base.Add(fd);
        }

        ///<summary>
        /// 通過欄位代號查找欄位目錄項目
        ///</summary>
        ///<param name="sELName">欄位代號</param>
        ///<return>找到項目則返回該項目，否則返回null</return>
        public FieldDirectory FindByELName(string sELName)
        {
            return this.FirstOrDefault(fd => fd.elname.Equals(sELName, StringComparison.OrdinalIgnoreCase));
        }

		/// <summary>
		/// 构造函数
		/// </summary>
		public FieldDirectoryCollection() { }
	}
}
