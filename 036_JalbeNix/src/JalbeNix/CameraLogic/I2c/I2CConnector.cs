/*
 * Queues outgoing bytes and writes them to an I2C writer in packets of at most MaxPackageLen. A
 * write happens as soon as the queue reaches that length, and every 100 ms from a timer thread.
 * Incoming bytes are read a whole packet at a time and handed out one per HasByte call. Every
 * queue access locks the writer's SyncObject, so caller threads, the timer callback and other
 * users of the same writer are serialized.
 */
namespace JalbeNix.CameraLogic.I2c
{
	using System;
	using System.Collections.Generic;
	using System.Threading;

	using JalbeNix.Controller.Contracts;

	public class I2CConnector : IDisposable
	{
		private readonly Timer m_Timer;

		private readonly II2CWriter m_I2C;

		private object m_Lock;

		private readonly LinkedList<byte> m_ToSend = new LinkedList<byte>();

		private readonly LinkedList<byte> m_Received = new LinkedList<byte>();

		public I2CConnector(II2CWriter i2c)
		{
			i2c.Reset();
			this.m_I2C = i2c;
			this.m_Lock = i2c.SyncObject;
			// Due time 0 and period 100 ms: OnTimer runs on a thread-pool thread right away and
			// then repeatedly until Dispose.
			this.m_Timer = new Timer(this.OnTimer, null, 0, 100);
		}

		public void Dispose()
		{
			this.m_Timer.Dispose();
		}

		public void AppendByte(byte val)
		{
			lock (this.m_Lock)
			{
				this.m_ToSend.AddLast(val);
				// AppendByte already holds the lock when it calls Flush, which locks again; C#
				// monitors are re-entrant, so this does not deadlock.
				if (this.m_ToSend.Count == this.m_I2C.MaxPackageLen)
				{
					this.Flush();
				}
			}
		}

        public bool HasByte(out byte val)
        {
            lock (m_Lock)
            {
                byte[] read;
                // A new packet is read only after every previously received byte has been handed
                // out, which keeps byte order intact.
                if (m_Received.Count == 0)
                {
                    if (m_I2C.Read(out read, m_I2C.MaxPackageLen))
                    {
                        if (read != null)
                        {
                            foreach (var v in read)
                            {
                                m_Received.AddLast(v);
                            }
                        }
                    }
                }

                if (m_Received.Count > 0)
                {
                    val = m_Received.First.Value;
                    m_Received.RemoveFirst();
                    return true;
                }
            }
            // Reached when nothing was buffered and the read returned no bytes or failed; val is
            // set to 0 as a placeholder.
            val = 0;
            return false;
        }

        private void OnTimer(object state)
		{
			this.Flush();
		}

		private void Flush()
		{
			lock (this.m_Lock)
			{
				if (this.m_ToSend.Count > 0)
				{
					// With MaxPackageLen 32 and 40 bytes queued, 32 are sent now and the other 8
					// wait for the next flush.
					var sz = Math.Min(this.m_I2C.MaxPackageLen, this.m_ToSend.Count);
					var toSend = new byte[sz];
					var node = this.m_ToSend.First;
					for (int i = 0; i < sz; ++i)
					{
						toSend[i] = node.Value;

						node = node.Next;
					}

					try
					{
						this.m_I2C.Write(toSend);
						// Bytes are removed only after Write returns. If Write throws, the
						// exception is swallowed and the same bytes stay at the front of the queue
						// for the next timer tick.
						for (int i = 0; i < sz; ++i)
						{
							this.m_ToSend.RemoveFirst();
						}
					}
					catch
					{
					}
				}
			}
		}
	}
}
