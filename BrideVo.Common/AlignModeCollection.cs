/*
 * Stores alignment conditions as string key/value pairs, where adding an existing key replaces its
 * value instead of throwing.
 */
namespace BrideVo.Common
{
	//元素对齐条件集
	public class AlignModeCollection :
		 DictionaryTemp<string, string>
	{
		public override void Add(string key, string value)
		{
			if (m_container.ContainsKey(key))
				m_container[key] = value;
			else
				m_container.Add(key, value);
		}
	}
}
