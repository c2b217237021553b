/*
 * Copies camera stripes out on a priority thread pool and turns them, in arrival order, into
 * inspection tasks and post-processing work. Add records each stripe under m_Lock in m_Stripes and
 * in a sorted list of unnotified stripes, then a pool worker stores it. Only a worker whose node
 * is first in m_Stripes passes the unnotified stripes that RemoveTruncHead returns to statistics
 * and the post-process queue, and may send a task. A dedicated background thread drains that queue
 * into PostProcess. Stripes flagged SendImmediate are stored on the caller's thread, which waits
 * for pending stripes and then flushes.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using AuxiliaryFunctions;
using NLog;
using Brilato.Core;
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;

using System.Runtime.ExceptionServices;

using LinkedList = System.Collections.Generic.LinkedList<Brilato.Core.CamLineCounters>;
using LinkedListNode = System.Collections.Generic.LinkedListNode<Brilato.Core.CamLineCounters>;
using System;

namespace TubeScan
{
   class LineCounterQueue
   {
      private static Logger log = LogManager.GetCurrentClassLogger();

      private Action<long[], IntPtr[]> StoreStripes;
      private Action<NormalInspectionTask> Send;
      private Action<CamLineCounters> PostProcess;

      private object m_Lock = new object();
      /// <summary>
      /// Stripes handed to the pool and not yet finished, in the order Add received them.
      /// </summary>
      private LinkedList m_Stripes = new LinkedList();
      private SortedLinkedList<CamLineCounters> m_UnnotifiedStripes = new SortedLinkedList<CamLineCounters>(CamLineCounters.DefaultComparer);
      /// <summary>
      /// End of the last task sent; it starts as empty counters sized for the expected cameras.
      /// </summary>
      private CamLineCounters m_LastSentLines;

      private BlockingCollection<CamLineCounters> m_PostProcessQueue = new BlockingCollection<CamLineCounters>();
      private Thread m_PostProcessQueueThread;

      private PrioThreadPool m_StripeCopyThreadPool;

      private IReferenceImageService m_ReferenceImageService = ServiceExtensions.Services[ServiceType.ReferenceImage] as IReferenceImageService;
      private IStatisticsInputService m_StatisticsService = ServiceExtensions.Services[ServiceType.Statistics] as IStatisticsInputService;

      public LineCounterQueue(
         System.Threading.ThreadPriority prio,
         int numberOfThreads,
         int numberOfStripeCamerasExpected,
         Action<long[], IntPtr[]> storeStripes,
         Action<NormalInspectionTask> send,
         Action<CamLineCounters> postProcess)
      {
         m_StripeCopyThreadPool = new PrioThreadPool(prio, "StripeCopyThreadPool", true, numberOfThreads);
         StoreStripes = storeStripes;
         Send = send;
         PostProcess = postProcess;
         m_LastSentLines = new CamLineCounters(numberOfStripeCamerasExpected);

         // The consumer thread starts at once and is a background thread, so it does not keep the
         // process alive.
         m_PostProcessQueueThread = new Thread(ProcessPostProcessQueue);
         m_PostProcessQueueThread.Name = "StripeCopyThreadPool_PostProcessQueue";
         m_PostProcessQueueThread.IsBackground = true;
         m_PostProcessQueueThread.Priority = prio;
         m_PostProcessQueueThread.Start();
      }

      public void SetPriority(ThreadPriority prio)
      {
         m_StripeCopyThreadPool.SetPriority(prio);
         m_PostProcessQueueThread.Priority = prio;
      }

      public void Add(CamLineCounters info)
      {
         if (info.SendImmediate)
         {
            // The finally block makes sure an immediate stripe is notified and flushed even if
            // storing or waiting throws.
            try
            {
               Store(info);
               WaitForStripesBeeingProcessed();
            }
            finally
            {
               m_UnnotifiedStripes.Add(info);
               QueueUnnotifiedStripes(info);
               FlushInspectionTask(info);
            }
         }
         else
         {
            LinkedListNode node;
            // Adding under the lock keeps m_Stripes in Add order; the pool call is made outside
            // the lock.
            lock (m_Lock)
            {
               node = m_Stripes.AddLast(info);
               m_UnnotifiedStripes.Add(info);
            }
            m_StripeCopyThreadPool.Run(() => Process(node));
         }
      }

      [HandleProcessCorruptedStateExceptions]
      private void Process(LinkedListNode node)
      {
         var info = node.Value;

         // The store runs outside the lock, so copies can proceed on several pool threads at once.
         Store(info);

         lock (m_Lock)
         {
            try
            {
               // A null Previous means no earlier stripe is still pending, so releasing and
               // sending in order starts here; the node is removed in every case.
               if (node.Previous == null)
               {
                  QueueUnnotifiedStripes(info);
                  SendDelayedInspectionTask(info);
               }
            }
            catch (Exception ex)
            {
               log.Warn(ex, "Error queuing stripe for post processing: {0}", info);
            }
            finally
            {
               m_Stripes.Remove(node);
            }
         }
      }

      private void Store(CamLineCounters lineInfo)
      {
         try
         {
            StoreStripes(lineInfo.GetCopyLines(), lineInfo.Counters.Select(c => c.Stripe.Data).ToArray());
         }
         catch (Exception ex)
         {
            log.Warn(ex, "Error storing camera stripe: {0}", lineInfo);
         }
         finally
         {
            // Unlocked in finally, so the stripe is released even when storing fails.
            lineInfo.Unlock("Stripe Stored");
         }
      }

      private void ProcessPostProcessQueue()
      {
         foreach (var stripe in m_PostProcessQueue.GetConsumingEnumerable())
         {
            PostProcess(stripe);
         }
      }

      private void QueueUnnotifiedStripes(CamLineCounters lineInfo)
      {
         foreach (var stripe in m_UnnotifiedStripes.RemoveTruncHead(lineInfo))
         {
            m_StatisticsService.NewStripeArrived(stripe);
            m_PostProcessQueue.Add(stripe);
         }
      }

      /// <summary>
      /// Polls every 5 ms. The queue count drops when the consumer takes an item, before
      /// PostProcess finishes with it.
      /// </summary>
      public void WaitForStripesBeeingProcessed()
      {
         for (; ; )
         {
            bool queueEmpty;
            lock (m_Lock)
            {
               queueEmpty = m_Stripes.First == null;
            }
            if (queueEmpty && m_PostProcessQueue.Count == 0)
            {
               break;
            }
            Thread.Sleep(5);
         }
      }

      private void SendDelayedInspectionTask(CamLineCounters info)
      {
         // Sends only when enough new lines have arrived. For example, with 1000 lines waiting,
         // CameraRepeatY 200 and RowsInUse 400, 1000 - 200 - 25 is 775, 775 % 400 is 375, and the
         // minimum is 25; a portion of 30 is sent. An empty reference makes the minimum 0.
         var newWebPortionToSend = (int)(info.Stop - m_LastSentLines.Stop);
         var referenceImageInfo = m_ReferenceImageService.ReferenceImageInfo;

         var linesWaitingForProcess = m_StatisticsService.LinesWaitingForBeeingProcessed - referenceImageInfo.CameraRepeatY - 25;
         var minPortionToSend = referenceImageInfo.IsEmpty ? 0 : referenceImageInfo.RowsInUse - (linesWaitingForProcess % referenceImageInfo.RowsInUse);
         if (newWebPortionToSend > minPortionToSend)
         {
            var task = CreateTask(info, true);
            Send(task);
            m_LastSentLines = info;
         }
      }

      private void FlushInspectionTask(CamLineCounters info)
      {
         // Sends any lines left since the last task, then a task carrying the whole stripe info.
         var inspectionTask = CreateTask(info, false);
         if (inspectionTask != null)
         {
            Send(inspectionTask);
         }

         var flushTask = new NormalInspectionTask { StripeInfo = info };
         Send(flushTask);

         m_LastSentLines = info;
      }

      private NormalInspectionTask CreateTask(CamLineCounters nextToSend, bool inclusive)
      {
         // Counters between the last sent stripe and nextToSend; a zero length yields no task.
         var info = new CamLineCounters(m_LastSentLines, nextToSend, inclusive);
         if (info.Length == 0)
         {
            return null;
         }

         return new NormalInspectionTask { StripeInfo = info };
      }
   }
}
