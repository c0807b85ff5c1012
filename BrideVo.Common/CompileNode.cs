/*
 * Represents one script in a compile dependency graph and lets other threads block until it
 * finishes. A worker calls OnStart, which takes the node's lock, and later calls OnDone on the
 * same thread, which sets Done, wakes all waiters and releases the lock. WaitAllParent blocks
 * until every node in Parents has reached OnDone. Equality and hashing depend only on Script.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;

namespace BrideVo.Common
{
	public class CompileNode:
		IEquatable<CompileNode>
	{
		public Script.ScriptDoc Script;
		public bool Done { get; protected set; }

		private readonly Object m_mtx = new Object();
		public CompileNode(Script.ScriptDoc script)
		{
			Done = false; Script = script;
		}
		protected void Wait()
		{
			lock(m_mtx){
				// Monitor.Wait releases the lock while blocked, and the loop rechecks Done after
				// each wakeup.
				while (!Done)
				{
					Monitor.Wait(m_mtx);
				}
			}
		}

		//等候并检查当前节点的Parent是否都已经完成
		public void WaitAllParent()
		{
			foreach(var item in Parents)
			{
				item.Wait();
			}
		}
		//进程启动处理过程
		public void OnStart()
		{
			Monitor.Enter(m_mtx);
		}
		//进程处理结束处理过程
		public void OnDone()
		{
			Done = true;
			Monitor.PulseAll(m_mtx);
			// Exit throws unless this thread took the lock in OnStart.
			Monitor.Exit(m_mtx);
		}
		//子节点集合，子节点即是此节点的引擎所调用的引擎
		public CompileNodeCollection
			Childs = new CompileNodeCollection(),
			//父节点集合，父节点即是订阅此节点的引擎
			Parents = new CompileNodeCollection();
		public bool Equals(CompileNode node)
		{
			if (node == null) return false;
			return Script.Equals(node.Script);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as CompileNode);
		}
		public override int GetHashCode()
		{
			return Script.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("{0}->{1}->{2}",
				string.Join(",", Parents.Select(x => x.Script.Name).ToArray()),
				Script.Name,
				string.Join(",", Childs.Select(x => x.Script.Name).ToArray()));
		}
	}
}
