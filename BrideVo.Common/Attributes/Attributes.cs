/*
 * Marker attributes for persistence, serialization and string output. All but XmlName are empty,
 * so only their presence on a member or class carries meaning. Each AttributeUsage limits where an
 * attribute may be placed: on properties and fields, on classes only, or, for XmlName, on any
 * target.
 */
using System;

namespace BrideVo.Attributes
{
    /// <summary>
    /// 指定不需要持久化的属性或字段
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class SqliteIgnoreAttribute : Attribute
    {
    }

    /// <summary>
    /// 指定对象成员大小写不敏感
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class SQLiteIgnoreCaseAttribute : Attribute
    {
    }

    /// <summary>
    /// 指定序列化该对象时可以忽略
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class XmlIgnore : Attribute
    {
    }

    /// <summary>
    /// 序列化对象为CDATA节点
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class XmlCDataNode : Attribute
    {
    }

    /// <summary>
    /// 序列化对象为PCDATA节点
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class XmlPCDataNode : Attribute
    {
    }

    /// <summary>
    /// 序列化对象忽略成员到字符串
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IgnoreToString : Attribute
    {
    }

    /// <summary>
    /// 指定对象的名称
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class XmlName : Attribute
    {
        /// <summary>
        /// Readonly, so the name given to the constructor cannot change after the attribute is
        /// built.
        /// </summary>
        public readonly string Name;

        public XmlName(string name)
        {
            this.Name = name;
        }
    }
}
