using System;
using System.Collections.Generic;
using System.Linq;

namespace BrideVo.Common.FieldType
{
    ///<summary>
    /// 欄位類型擴展類（用於轉為欄位類型函式）
    ///</summary>
    public static class FieldTypeExtension
    {
        ///<summary>
        /// 比較欄位類型
        ///</summary>
        ///<param name="ft">當前欄位類型</param>
        ///<param name="types">與當前欄位類型比較的欄位類型集合（只需要當前欄位類型等於其中一種）</param>
        ///<return>如果欄位類型集合中存在當前欄位類型則返回true，反之則返回false</return>
        public static bool Is(this FieldType ft, params FieldType[] types)
        {
            // With no types given this returns false, since Any over an empty array is false.
            return types.Any(t => t.Equals(ft));
        }
    }

    ///<summary>
    /// 欄位類型集合
    ///</summary>
    public class FieldTypeCollection : ListTemp<FieldType>
    {
        /// <summary>
        /// 構造函數
        /// </summary>
        public FieldTypeCollection()
        {

        }

        ///<summary>
        /// 構造函數
        ///</summary>
        ///<param name="collection">欄位類型集合</param>
        public FieldTypeCollection(IEnumerable<FieldType> collection) : base(collection)
        {

        }
    }

    ///<summary>
    /// 欄位歸類
    ///</summary>
    public class FieldCategory
    {
        ///<summary>
        /// 歸類代號
        ///</summary>
        public int Id { get; set; }

        ///<summary>
        /// 歸類名稱
        ///</summary>
        public string Name { get; set; }

		/// <summary>
		/// 构造函数
		/// </summary>
		public FieldCategory() { }
    }

    ///<summary>
    /// 欄位歸類集合
    ///</summary>
    public class FieldCategoryCollection : ListTemp<FieldCategory>
    {
        /// <summary>
        /// 構造函數
        /// </summary>
        public FieldCategoryCollection()
        {
            // Splitting an empty string yields one empty segment, so every new collection starts
            // with a blank category holding Id 0.
            AddField("");
        }

        ///<summary>
        /// 通過代號查找欄位歸類
        ///</summary>
        ///<param name="nId">歸類代號</param>
        ///<return>如果找到則返回欄位歸類，反之則返回null</return>
        public override FieldCategory this[int nId]
        {
            // This looks up by Id, not by list position: this[0] is the category whose Id is 0. It
            // returns null when no category matches.
            get { return this.FirstOrDefault(field => field.Id == nId); }
        }

        ///<summary>
        /// 通過名稱查找欄位歸類
        ///</summary>
        ///<param name="sName">歸類名稱</param>
        ///<return>如果找到則返回欄位歸類，反之則返回null</return>
        public FieldCategory this[string sName]
        {
            // The match is ordinal and case-sensitive, so "a" and "A" are different categories.
            get { return this.FirstOrDefault(field => field.Name.Equals(sName, StringComparison.Ordinal)); }
        }

        ///<summary>
        /// 檢查代號對應的欄位歸類是否存在
        ///</summary>
        ///<param name="nId">歸類代號</param>
        ///<return>如果存在則返回true，反之則返回false</return>
        public bool Contains(int nId)
        {
            return this[nId] != null;
        }

        ///<summary>
        /// 檢查名稱對應的欄位歸類是否存在
        ///</summary>
        ///<param name="sName">歸類名稱</param>
        ///<return>如果存在則返回true，反之則返回false</return>
        public bool Contains(string sName)
        {
            return this[sName] != null;
        }

        ///<summary>
        /// 添加欄位
        ///</summary>
        ///<param name="sName">欄位名稱</param>
        public void AddField(string sName)
        {
            // Names are separated by ';'. For example, AddField("A;B;A") on a new collection gives
            // A Id 1 and B Id 2, and skips the second A.
            foreach (string s in sName.Split(';'))
            {
                // A segment whose name already exists is skipped, so "A;;B" adds nothing for the
                // empty middle segment.
                if (this.Contains(s)) continue;
                // Ids grow only when a category is added and are never reused.
                var fc = new FieldCategory {Id = m_nNextId++, Name = s};
                this.Add(fc);
            }
        }

        /// <summary>
        /// 下一个ID
        /// </summary>
        protected int m_nNextId;
    }
}
