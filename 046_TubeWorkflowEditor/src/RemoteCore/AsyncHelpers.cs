using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace RemoteCore.WCF.ClientServer
{
	/// <summary>
	/// Runs an async method to its end on the calling thread: its continuations are queued to a
	/// private synchronization context that the caller pumps until the task is done, so code after
	/// an await runs on the same (UI) thread and an exception is rethrown to the caller.
	/// </summary>
	public static class AsyncHelpers
	{
		public static void RunSync(Func<Task> task)
		{
			var oldContext = SynchronizationContext.Current;
			var context = new ExclusiveSynchronizationContext();
			SynchronizationContext.SetSynchronizationContext(context);
			try
			{
				context.Post(async _ =>
				{
					try
					{
						await task();
					}
					catch (Exception e)
					{
						context.InnerException = e;
					}
					finally
					{
						context.EndMessageLoop();
					}
				}, null);
				context.BeginMessageLoop();
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(oldContext);
			}
		}

		private class ExclusiveSynchronizationContext : SynchronizationContext
		{
			private readonly BlockingCollection<Tuple<SendOrPostCallback, object>> m_Items = new BlockingCollection<Tuple<SendOrPostCallback, object>>();

			public Exception InnerException { get; set; }

			public override void Send(SendOrPostCallback d, object state)
			{
				throw new NotSupportedException("Cannot send to the same thread");
			}

			public override void Post(SendOrPostCallback d, object state)
			{
				m_Items.Add(Tuple.Create(d, state));
			}

			public void EndMessageLoop()
			{
				m_Items.CompleteAdding();
			}

			public void BeginMessageLoop()
			{
				foreach (var item in m_Items.GetConsumingEnumerable())
				{
					item.Item1(item.Item2);
				}
				if (InnerException != null)
				{
					throw new AggregateException("AsyncHelpers.RunSync method threw an exception.", InnerException);
				}
			}

			public override SynchronizationContext CreateCopy()
			{
				return this;
			}
		}
	}
}
