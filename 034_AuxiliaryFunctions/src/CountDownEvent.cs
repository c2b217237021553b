/*
 * Counts down from a starting value and sets a manual-reset event when the count reaches zero, so
 * WaitOne blocks until enough Release calls have come in; a starting count of zero leaves it
 * signalled from the start.
 */
using System;
using System.Threading;

namespace AuxiliaryFunctions
{
  public class CountDownEvent
  {
    private volatile int m_Count;
    private ManualResetEvent m_Event;

    public CountDownEvent(int initialCount)
    {
      if (initialCount < 0)
      {
        throw new ArgumentException("Inital count is negative.");
      }
      m_Count = initialCount;
      m_Event = new ManualResetEvent(initialCount == 0);
    }

    public void Release()
    {
      int count;
      // Compare-and-swap loop that retries when another thread changed the count between the read
      // and the exchange; only the call that moves it from 1 to 0 sets the event.
      while (true)
      {
        count = m_Count;
        if (count == 0)
        {
          throw new InvalidOperationException("CountDown has already be released!");
        }
        int original = Interlocked.CompareExchange(ref m_Count, count - 1, count);
        if (count == original)
        {
          break;
        }
        System.Threading.Thread.Sleep(0);
      }
      if (count - 1 == 0)
      {
        m_Event.Set();
      }
    }

    public void WaitOne()
    {
      m_Event.WaitOne();
    }

  }
}
