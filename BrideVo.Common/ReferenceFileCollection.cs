/*
 * Keeps a list of reference file paths in which exact duplicate adds are ignored. It filters that
 * list by extension into .cpp sources, .h headers and .dll libraries.
 */
using System;
using System.Linq;

namespace BrideVo.Common
{
	//引用文件集合 不可重复添加
	public class ReferenceFileCollection :
		ListTemp<String>
	{
		public override void Add(string item)
		{
			if (this.Contains(item)) return;
			base.Add(item);
		}

		//源代码集合
		public ListTemp<String> SourceFiles
		{
			get
			{
				// Each read builds a new list from the current entries, and the suffix test
				// ignores case, so "A.CPP" is included.
				return new ListTemp<String>(
					this.Where(x =>
						x.EndsWith(
							".cpp", StringComparison.OrdinalIgnoreCase)));
			}
		}

		//头文件集合
		public ListTemp<String> HeaderFiles
		{
			get
			{
				return new ListTemp<String>(
					this.Where(x =>
						x.EndsWith(
							".h", StringComparison.OrdinalIgnoreCase)));
			}
		}

		//库文件集合
		public ListTemp<String> DllFiles
		{
			get
			{
				return new ListTemp<String>(
					this.Where(x =>
						x.EndsWith(
							".dll", StringComparison.OrdinalIgnoreCase)));
			}
		}
	}
}
