/*
 * Holds compile nodes with no duplicates by Script equality. Find searches depth-first into each
 * node's Childs, and DeepCount counts every distinct node reachable through Childs.
 */
using System;
using System.Collections.Generic;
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
					// Childs.Find is this same override, so the search recurses through all
					// descendants and stops at the first match.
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
		//所有节点的数目，被多个节点订阅的节点只计一次
		public int DeepCount
		{
			get
			{
				var nodes = new HashSet<CompileNode>();
				Collect(nodes);
				return nodes.Count;
			}
		}
		private void Collect(HashSet<CompileNode> nodes)
		{
			// HashSet.Add returns false for a node already visited, so shared nodes are counted
			// once and cycles end.
			foreach (var item in this)
				if (nodes.Add(item))
					item.Childs.Collect(nodes);
		}
	}
}
