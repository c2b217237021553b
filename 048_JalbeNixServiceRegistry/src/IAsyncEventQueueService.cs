namespace JalbeNix.ServiceRegistry
{
  using System;
  
  /// <summary>
  /// Queue that runs actions on a different thread.
  /// </summary>
  public interface IAsyncEventQueueService
  {
      /// <summary>
      /// Enqueue the action to be run in a different thread
      /// </summary>
      /// <param name="action">Lambda or function</param>
      bool Enqueue(Action action);

      /// <summary>
      /// Enqueue the action to be run in a different thread while waiting till the action processed
      /// </summary>
      /// <param name="action">Lambda or function</param>
      bool EnqueueWait(Action action);

      /// <summary>
      /// Stops the AsyncEventQueue processing by subscribing around existing compleated and temporary tasks.
      /// After calling Stop, new requests are rejected with no action
      /// </summary>
      bool Stop();
  }
}
