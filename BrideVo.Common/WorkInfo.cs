/*
 * Describes one compile job created by GlobalConfig, holding a unique id, a working directory and
 * reference files. Disposing it asks the owner to clear the work stage. In single work mode it
 * also releases the owner's WorkMutex, so Dispose must run on the thread holding that lock.
 */
using System;
using System.Threading;

namespace BrideVo.Common
{
	//编译工作信息
	public class WorkInfo : 
		IDisposable
	{
		private GlobalConfig m_owner;
		internal WorkInfo(GlobalConfig owner)
		{
			IsDisposed = false;

			// The "N" format gives 32 hex digits with no hyphens.
			UniformResourceIdentifier =
					Guid.NewGuid().ToString("N");
			m_owner = owner;
		}
		#region 释放函数区域
		public bool IsDisposed { get; protected set; }
		public void Dispose()
		{
			// 必须为true
			Dispose(true);
			// 通知垃圾回收机制不再调用终结器（析构器）
			GC.SuppressFinalize(this);
		}
		protected virtual void Dispose(bool disposing)
		{
			// Repeat calls return here, so WorkMutex is not released twice.
			if (IsDisposed) return;

			if (disposing)
			{
				// 清理托管资源
				m_owner.EradicateWorkStage();
				if (GlobalConfig.WorkMode == GlobalConfig.WORKMODE.Single)
				{
					Monitor.Exit(m_owner.WorkMutex);
				}
			}

			//让类型知道自己已经被释放
			IsDisposed = true;
		}
		#endregion

		#region 数据成员属性
		//参考的库文件列表
		public ReferenceFileCollection ReferenceFiles 
			=new ReferenceFileCollection();
		//作业工作时的唯一标识
		public string UniformResourceIdentifier { get; protected set; }
		//作业节点执行路径
		public string WorkingDirectory { get; set; }
		#endregion
	}
}
