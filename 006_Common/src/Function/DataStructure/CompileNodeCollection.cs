using System;
using System.Linq;

namespace BrideVo.Common
{
	//动态引擎调用信息节点集
	public class CompileNodeCollection :
		 ListTemp<CompileNode>
	{
		public override CompileNode Find(Predicate<CompileNode> predicate)
		{
			var node = base.Find(predicate);
			if (node == null)
			{
				//如果搜索不到，则尝试查找深层节点
				foreach (var item in this)
				{
					node = item.Childs.Find(predicate);
					if (node != null) break;
				}
			}
			return node;
		}
		public override void Add(CompileNode item)
		{
			if (this.Any(o => o.Equals(item))) return;
			base.Add(item);
		}
		public int DeepCount
		{
			get
			{
				var count = base.Count;
				foreach (var item in this)
					count += item.Childs.DeepCount;
				return count;
			}
		}
	}
}
