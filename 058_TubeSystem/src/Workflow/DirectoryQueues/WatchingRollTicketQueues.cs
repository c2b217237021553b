/*
 * Keeps one observable, sorted collection of roll tickets per directory of ".item" files, and
 * moves tickets between directories by writing the file to the target and deleting it from the
 * source. A file-system watcher reports created, changed, deleted and renamed files, and
 * OnDirectoryChanged turns these into file reads or entry removals. Events that overlap another
 * event, arrive before the directory is ready, or fail are parked, and a one-second timer replays
 * them one per tick. Every collection access goes through Invoke on the dispatcher captured when
 * the queue is built, so that thread must keep its dispatcher running for these calls to return.
 * WatchingRollTicketQueues groups several queues and changes a roll's state by finding the queue
 * that holds it and calling Move, guarded by an exclusive registration on the roll.
 */
using AuxiliaryFunctions;
using AuxiliaryFunctions.IO;
using JalbeNix.Serialization.Xml;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Threading;
using TubeContracts.QLink;
using TubeSystem.Objects.Orders;
using TubeStorage.Persistence;

namespace TubeSystem.Workflow.DirectoryQueues
{
  /// <summary>
  /// Collection mirroring one directory: it is not ready until the background task has created the
  /// directory, and its replay timer runs only while EventsEnabled is true.
  /// </summary>
  public class WatchingDirectoryQueue : ObservableCollection<IRollTicket>, INamedCollection
  {

    // watches on the .item extension files
    private volatile bool isReady;
    private IFileSystemWatcher directoryQueueWatcher;
    private readonly string _directoryPath;
    private const string WatchOnQueueExtension = "*.item";
    /// <summary>
    /// Shared by every queue; it decides the insertion position in AddSorted.
    /// </summary>
    private static DirectoryItemComparer comparer = new DirectoryItemComparer();

    public RollState LinkedState { get; }
    public string Name { get; private set; }
    public bool IsReady
    {
      // Existence is checked on every read, so removing the directory makes the queue not ready
      // even though the flag stays set.
      get { return ( isReady && Directory.Exists( _directoryPath ) ); }
      private set { isReady = value; }
    }

    public string Folder { get { return _directoryPath; } }

    public WatchingDirectoryQueue( string path, bool includeSubDirectories, string name ) : this( path, includeSubDirectories, false ) { Name = name; }

    /// <summary>
    /// Only this constructor sets LinkedState, and it also uses that state's text as the queue
    /// name.
    /// </summary>
    public WatchingDirectoryQueue( string root, string queuePath, RollState linkedState, bool cleanUp = false ) : this( Path.Combine( root, queuePath ), false, cleanUp ) { LinkedState = linkedState; Name = LinkedState.ToString(); }

    /// <summary>
    /// Starting each event with an empty handler lets it be raised without a null check.
    /// </summary>
    public event Action<Int32, Int32> FileWatcherChanged = ( a, d ) => { };
    public event Action<bool> StateChangedEvent = ( a ) => { };

    private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
    private ConcurrentQueue<FileSystemEventArgs> lockedFiles = new ConcurrentQueue<FileSystemEventArgs>();
    private System.Timers.Timer m_timer = new System.Timers.Timer();
    private readonly TimeSpan TIMER_INTERVAL = new TimeSpan( 0, 0, 1 );
    /// <summary>
    /// Captured on the constructing thread; the collection is read and changed only inside Invoke
    /// on this dispatcher.
    /// </summary>
    private Dispatcher m_dispatcher = Dispatcher.CurrentDispatcher;

    private WatchingDirectoryQueue( string directoryPath, bool includesubDirectories = false, bool cleanUp = false )
    {
      _directoryPath = directoryPath;

      // Retries every second until the directory exists; until then IsReady is false and watcher
      // events are parked in lockedFiles.
      Task.Run( () => { CreateDirectory( cleanUp ); } ); // This can take an unknow amount of time if directory is locked.

      directoryQueueWatcher = new FileSystemWatcherItems( _directoryPath, WatchOnQueueExtension, includesubDirectories );
      directoryQueueWatcher.Deleted += OnDirectoryChanged;
      directoryQueueWatcher.Created += OnDirectoryChanged;
      directoryQueueWatcher.Changed += OnDirectoryChanged;
      directoryQueueWatcher.Renamed += OnDirectoryChanged;
      directoryQueueWatcher.StateChanged += OnStateChanged;

      // The timer is not started here; setting EventsEnabled to true starts it.
      m_timer.Interval = TIMER_INTERVAL.TotalMilliseconds;
      m_timer.Elapsed += OnTimer;
    }

    public IEnumerable<string> GetOrders()
    {
      // The set removes duplicates, so three rolls from two orders yield two order IDs.
      HashSet<String> result = new HashSet<string>();
      m_dispatcher.Invoke( ( ) =>
                           {
                             foreach ( var roll in this )
                               result.Add( roll.OrderID );
                           } );

      return result;
    }

    public IEnumerable<IRollTicket> GetRolls()
    {
      return GetRolls( x => true );
    }

    public IEnumerable<IRollTicket> GetOrderRolls( String orderID)
    {
      return GetRolls(x => (orderID == x.OrderID));
    }
    
    public IEnumerable<IRollTicket> GetRolls( Func<IRollTicket, bool> selector )
    {
      List<IRollTicket> result = new List<IRollTicket>();
      // The list is filled on the dispatcher thread and then returned, so the caller can enumerate
      // it while the collection keeps changing; the selector also runs on the dispatcher thread.
      m_dispatcher.Invoke( ( ) =>
                           {
                             foreach ( var roll in this )
                               if ( selector( roll ) )
                                 result.Add( roll );
                           } );

      return result;
    }

    private bool m_Accessible = false;
    public bool Accessible
    {
      get { return m_Accessible; }
      set
      {
        if ( m_Accessible != value )
        {
          m_Accessible = value;
          OnPropertyChanged( new PropertyChangedEventArgs( nameof( Accessible ) ) );
        }
      }
    }

    /// <summary>
    /// The indexer first tries unique IDs and then RollIDs, both ignoring case.
    /// </summary>
    public bool Contains( IRollTicket roll ) { return ( this[roll.RollUniqueID] != null ); }

    public bool EventsEnabled
    {
      get { return directoryQueueWatcher.EnableRaisingEvents; }
      set 
      { 
        // Watcher and timer are switched together, so parked events stay queued while events are
        // disabled.
        directoryQueueWatcher.EnableRaisingEvents = value;
        if ( value ) m_timer.Start();
        else m_timer.Stop();
      }
    }

    public bool ForceUpdate() { return directoryQueueWatcher.ForceUpdate(); }

    protected virtual void OnStateChanged( Boolean isAccessible )
    {
      Accessible = isAccessible;
      IsReady = isAccessible;
      // Listeners of StateChangedEvent are called on the dispatcher thread.
      m_dispatcher.Invoke( ( ) => { StateChangedEvent( isAccessible ); } );
    }

    private void CreateDirectory( bool cleanUp )
    {
      // Only the first failure logs a warning; later retries stay silent. An IOException retries
      // after one second indefinitely, while any other exception ends the task.
      bool first = false;
      while ( true )
      {
        try
        {
          Directory.CreateDirectory( _directoryPath );
          // Renaming old files happens before IsReady is set, so it finishes before any watcher
          // event is processed.
          if ( cleanUp )
            CleanUp();

          IsReady = true;
          log.Info( "Successfully setup directory '{0}'.", _directoryPath );
          break;
        }
        catch ( IOException ioe )
        {
          if ( !first )
          {
            log.Warn( ioe, "Creating the directory '{0}' failed.", _directoryPath );
            first = true;
          }

          Thread.Sleep( 1000 );
          continue;
        }
      }
    }

    private void CleanUp()
    {
      if ( !Directory.Exists( _directoryPath ) )
        return;

      // Every file is renamed to ".error", whatever its extension; on a clash a counter is
      // appended, e.g. with "a.error" and "a.error_1" present, "a.item" becomes "a.error_2".
      foreach ( var file in Directory.EnumerateFiles( _directoryPath ) )
      {
        try
        {
          FileInfo fi = new FileInfo( file );
          var fileName = Path.GetFileNameWithoutExtension( file );
          var errorName = Path.Combine( _directoryPath, fileName + ".error" );

          string newName = errorName;
          int i = 1;
          while ( File.Exists( newName ) )
          {
            newName = String.Format( "{0}_{1}", errorName, i++ );
          }
          fi.MoveTo( newName );
        }
        catch ( Exception e )
        {
          // A failure is logged for that file only, and the loop moves on to the next file.
          log.Error( e, "Error cleaning up files from directory {0}", file );
        }
      }
    }

    private int m_OnDirectoryChangedBusy = 0;
    private void OnDirectoryChanged( Object sender, FileSystemEventArgs e )
    {
      // Sets the busy flag and returns its previous value; if another call is already handling an
      // event, this event is parked instead of being handled at the same time.
      Boolean oldRunning = ( 1 == Interlocked.Exchange( ref m_OnDirectoryChangedBusy, 1 ) ); // won't be 0 after this call

      try
      {
        if ( oldRunning || !this.IsReady )
        {
          lockedFiles.Enqueue( e ); // since roll will never be added to SORTED/CALIBRATED
          return;
        }

        try
        {
          switch ( e.ChangeType )
          {
            case WatcherChangeTypes.Deleted:
            DeleteItemByFileName( e.Name );
            break;
            case WatcherChangeTypes.Created:
            AddItem( e );
            break;
            case WatcherChangeTypes.Changed:
            // A changed file is removed and read again, so its entry reflects the new content and
            // is placed in sorted order again.
            DeleteItemByFileName( e.Name );
            AddItem( e );
            break;
            case WatcherChangeTypes.Renamed:
            {
              // Renamed to another ".item" name, the existing entry keeps its object and takes the
              // new name; renamed to another extension, e.g. "a.item" to "a.error", the entry
              // named "a" is removed.
              RenamedEventArgs renamedEvent = e as RenamedEventArgs;
              if ( Path.GetExtension( renamedEvent.Name ).Equals( ".item" ) )
              {
                IRollTicket roll = GetItemByFileName( renamedEvent.OldFullPath );
                if ( roll != null )
                  roll.FileNameWithoutExt = Path.GetFileNameWithoutExtension( renamedEvent.Name );
              }
              else
                DeleteItemByFileName( renamedEvent.Name );
            }
            break;
            case WatcherChangeTypes.Created | WatcherChangeTypes.Deleted:
            break;
          }
        }
        catch ( Exception err )
        {
          // The event is parked for the timer, and FileWatcherChanged is not raised for it.
          log.Warn(err, "Error processing file change of {0}, will retry later.", e.Name);
          lockedFiles.Enqueue(e);
          return; // to avoid triggering on an inconsequential event
        }

        try
        {
          // Listeners receive this queue's hash code and its new item count.
          m_dispatcher.Invoke(() => { FileWatcherChanged(this.GetHashCode(), this.Count); });
        }
        catch ( Exception err )
        {
          log.Warn(err, "Error notifying FileWatcherChanged on {0}", e.Name);
        }
      }
      finally
      {
        // Only the call that set the flag clears it, so a parked overlapping call cannot release
        // the flag while the first call is still running.
        if ( !oldRunning )
          m_OnDirectoryChangedBusy = 0;
      }
    }

    private int m_timerRunning = 0;
    /// <summary>
    /// Counts ticks that end with events still parked; on the 31st such tick each parked path is
    /// logged and the count resets.
    /// </summary>
    private int m_lockedFilesPersistCounter = 0;
    private void OnTimer(object sender, EventArgs e )
    {
      // When IsReady is false the flag is cleared again before returning early, so later ticks run.
      if ( 1 == Interlocked.Exchange( ref m_timerRunning, 1 ) ) // !=0 after this call always
        return; // previous handling still running
      if ( !IsReady ) { m_timerRunning = 0; return; }

      try
      {
        // One event per tick is replayed through the normal handler, which may park it again at
        // the back of the queue.
        if ( lockedFiles.TryDequeue( out FileSystemEventArgs args ) )
          OnDirectoryChanged( null, args );

        if ( lockedFiles.Count > 0 )
        {
          if ( ++m_lockedFilesPersistCounter > 30 ) // do a limited amount
          {
            m_lockedFilesPersistCounter = 0;
            foreach ( var arg in lockedFiles.ToArray() ) log.Info("Roll {0} seems to be persistently locked", arg.FullPath);
          }
        }
      }
      finally 
      {
        m_timerRunning = 0;
      }
    }

    private void AddItem( FileSystemEventArgs e )
    {
      // A file that no longer exists is ignored; null from ReadItemFile means its lock was not
      // obtained, so the event is retried.
      if ( File.Exists( e.FullPath ) )
      {
        RollTicket item = ReadItemFile( new FileInfo( e.FullPath ) );
        if ( item == null ) lockedFiles.Enqueue( e ); // File was locked, process after timer expires
        else AddSorted( item );
      }
    }

    /// <summary>
    /// Removes the entry from this collection first, writes the file into dest, then deletes the
    /// old file; each failure path puts the item back into this queue.
    /// </summary>
    public Boolean Move(IRollTicket item, WatchingDirectoryQueue dest) // returns false if file couldn't be moved
    {
      IRollTicket instance = null;
      m_dispatcher.Invoke(()=>
      {
        Int32 oldIdx = IndexOf(item);
        if(oldIdx>=0) 
        {
          instance = this[oldIdx];
          this.Remove(instance);
        }
      });

      if(instance == null)
        instance = item as RollTicket;

      // Get source or target file
      FileInfo oldItemFile = GetItemFile(instance);
      FileInfo newItemFile = item.GetCorrectedItemFile(dest._directoryPath);

      using ( var oldLock = new FileLock( oldItemFile ) )
      {
        using ( var newLock = new FileLock( newItemFile ) )
        {
          // Proceeds only while the old file's lock is held and either the target has the same
          // file name or its lock is held too.
          if ( oldLock.IsLocked && ( oldItemFile.Name == newItemFile.Name || newLock.IsLocked ) ) // don't care if locked if new roll !
          {
            try
            {
              // Passes true for ignoreLock while this method holds the target file's lock.
              Boolean result = dest.Enqueue( item, true ); // Write file and update

              if ( result )
              {
                // The old file is deleted only after the destination reports a successful write;
                // if the write fails, the old file stays and the item returns to this queue.
                if ( oldItemFile.Exists )
                  File.Delete( oldItemFile.FullName );
              }
              else
                AddSorted( item ); // re-add old
              return result;
            }
            catch ( Exception e )
            {
              log.Error(e, "Couldn't move ticket {0} to {1}", oldItemFile.FullName, newItemFile.FullName );
              AddSorted( item ); // re-add old
              return false;
            }
          }
        }
      }
      // Reached when the required locks were not obtained.
      AddSorted( item ); // re-add old
      return false;
    }

    public Boolean Enqueue( IRollTicket roll ) { return Enqueue( roll, false ); }
    private Boolean Enqueue( IRollTicket roll, Boolean ignoreLock )
    {
      // The roll takes the target file name and this queue's state before writing; any exception
      // is logged and reported as false.
      FileInfo file = roll.GetCorrectedItemFile(_directoryPath);
      try
      {
        roll.FileNameWithoutExt = Path.GetFileNameWithoutExtension( file.FullName );
        roll.ChangeState( LinkedState );
        return roll.WriteToDirectory(file, ignoreLock);
      }
      catch ( Exception e )
      {
        log.Error( e, "Could not enqueue roll {0} to {1}", roll, file.FullName );
        return false;
      }
    }

    private RollTicket ReadItemFile( FileInfo file )
    {
      RollTicket item = null;
      // Returns null when the lock is not held. If deserializing fails, the file is renamed to
      // ".error" and an IOException is thrown; the handler parks the event, and its replay finds
      // no file and does nothing.
      using ( var fileLock = new FileLock( file ) )
      {
        if ( fileLock.IsLocked )
        {
          try
          {
            RollTicket result = CustomXmlDeserializer.DeserializeTypeFile<RollTicket>( file.FullName, 1, file.DirectoryName );
            result.FileNameWithoutExt = Path.GetFileNameWithoutExtension( file.Name );
            // Records which directory the ticket was read from.
            result.DeserializedFrom = file.DirectoryName; // Update which directory it was deserialized from!
            item = result;
          }
          catch ( Exception e )
          {
            File.Move( file.FullName, Path.ChangeExtension( file.FullName, ".error" ) );
            throw new IOException( "Could not deserialize item: " + file.FullName, e );
          }
        }
      }
      return item;
    }

    public IRollTicket Peek()
    {
      IRollTicket result = null;
      // Returns the first ticket in sort order without removing it, or null when the queue is
      // empty.
      m_dispatcher.Invoke(() => { if ( this.Count > 0 ) result = this[0]; });
      return result;
    }

    public IRollTicket[] GetRollTickets()
    {
      IRollTicket[] result = null;
      m_dispatcher.Invoke(( ) =>
      {
        Int32 size = this.Count;
        result = new RollTicket[size];
        for ( Int32 i = 0; i < size; i++ )
          result[i] = this[i];
      } );
      return result;
    }

    public IRollTicket this[String id]
    {
      get
      {
        IRollTicket result = null;
        m_dispatcher.Invoke( ( ) => { result = getItem( id ); } );
        return result;
      }
    }

    private FileInfo GetItemFile( IRollTicket item )
    {
      return new FileInfo( Path.Combine( _directoryPath, item.FileNameWithoutExt ) + ".item" );
    }

    private void AddSorted( IRollTicket item )
    {
      // The roll size is updated on the caller's thread, before the dispatcher call.
      item.UpdateRollSize();
      m_dispatcher.Invoke(() =>
      {
        Int32 i = 0;
        // Linear scan to the first element that does not sort before the item, so an item equal to
        // one already present goes in front of it.
        while ( i < this.Count && comparer.Compare( this[i], item ) < 0 )
          i++;

        // Tickets in Error state are never inserted, and neither are tickets in production when
        // LinkedState is None; their files stay on disk.
        if ( ( LinkedState == RollState.None && item.IsInProduction )
            || item.State == RollState.Error )
          return;

        this.Insert( i, item as RollTicket );
      });
    }

    private void DeleteItemByFileName( String fullPath )
    {
      // Receives the event's name; GetItemByFileName drops the directory and extension anyway.
      if ( fullPath == null ) return;
      m_dispatcher.Invoke(() =>
      {
        IRollTicket item = GetItemByFileName( fullPath );
        // When nothing matches, Remove receives null and changes nothing.
        Remove( item );
      });
    }

    private IRollTicket GetItemByFileName( String fullPath )
    {
      if ( fullPath == null ) return null;
      String fileName = Path.GetFileNameWithoutExtension( fullPath );

      IRollTicket result = null;
      // Invoke on the dispatcher's own thread runs the delegate at once, so nesting this inside
      // DeleteItemByFileName's Invoke does not block.
      m_dispatcher.Invoke(() =>
      {
        for ( int i = 0, j = Count ; i < j ; ++i )
        {
          // Match is exact and case-sensitive, on the name without extension.
          if ( fileName.Equals( this[i].FileNameWithoutExt ))
          {
            result = this[i];
            return;
          }
        }
      });
      return result;
    }

    private IRollTicket getItem( String itemId )
    {
      // Null or empty IDs give null; all unique IDs are checked before any RollID, so a unique-ID
      // match wins over an earlier item's matching RollID.
      if ( String.IsNullOrEmpty(itemId) ) return null;

      for ( int i = 0, j = Count ; i < j ; i++ )
      {
        if ( itemId.Equals( this[i].RollUniqueID, StringComparison.InvariantCultureIgnoreCase ) )
          return this[i];
      }

      for ( int i = 0, j = Count ; i < j ; i++ )
      {
        if ( itemId.Equals( this[i].RollID, StringComparison.InvariantCultureIgnoreCase ) )
          return this[i];
      }

      return null;
    }

    public override string ToString()
    {
      // Returns the watched path, or an empty string if the watcher has none.
      return directoryQueueWatcher.Path ?? string.Empty;
    }
  }

  public static class WatchingDirectoryQueueExtension
  {
    /// <summary>
    /// Polls the indexer every 100 ms on a separate task; the break after i reaches 21 allows 22
    /// sleeps, about 2.2 s, before null is returned. Each poll is dispatched, so the queue's
    /// dispatcher must be running.
    /// </summary>
    public static async Task<IRollTicket> GetRollAsync( this WatchingDirectoryQueue queue, String rollID )
    {
      IRollTicket roll = null;
      Task<IRollTicket>
        t = new Task<IRollTicket>( ( ) =>
                             {
                               roll = queue[rollID];
                               for ( Int32 i = 0 ; roll == null ; i++ )
                               {
                                 Thread.Sleep( 100 );
                                 roll = queue[rollID];
                                 if ( i > 20 ) break; // 2s wait max
                               }
                               return roll;
                             } );

      t.Start();
      return await t;
    }
  }

  /// <summary>
  /// Groups queues by roll state; derived classes supply the queues and the events switch.
  /// </summary>
  public abstract class WatchingRollTicketQueues : INamedCollection
  {
    /// <summary>
    /// Key of the exclusive registration that keeps two state changes of one roll from overlapping.
    /// </summary>
    private const string QUEUE_STATECHANGE =              "QUEUE_STATECHANGE";
    private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
    public abstract WatchingDirectoryQueue[] BrowsableQueues { get; protected set; }
    public abstract Boolean EventsEnabled { get; set; }

    public String Name { get; private set; }

    public event Action<Int32, Int32> FileWatcherChanged = ( a, d ) => { };

    public WatchingRollTicketQueues( string name )
    {
      Name = name;
    }

    public Boolean ChangeRollState( WatchingDirectoryQueue target, IRollTicket roll )
    {
      WatchingDirectoryQueue source = GetContainingQueue( roll );
      RollState oldState = roll.State;

      RollUserList rus = new RollUserList(roll);
      // If another exclusive registration is active, the roll is left unmoved and false is
      // returned.
      if ( !rus.RegisterExclusive( QUEUE_STATECHANGE, 0 ) )
        return false;

      try
      {
        if ( roll == null || roll.IsEmpty || source == null || target == null )
        {
          log.Warn( "Could not change roll state from {0} to {1}", roll.State, target.LinkedState );
          return false;
        }
        // Moving to the queue that already holds the roll counts as success and touches no files.
        if ( source == target )
          return true;

        roll.CorrectDirectoryName();
        Boolean result = source.Move( roll, target );
        if ( result )
        {
          log.Info( "Changed state from {0} to {1} of roll {2}.", oldState, target.LinkedState, roll );
        }
        return result;
      }
      catch
      {
        log.Info( "Could not change state from {0} to {1} of roll {2}.", oldState, target.LinkedState, roll );
        return false;
      }
      finally { if ( !rus.Unregister(QUEUE_STATECHANGE, 3000) ) log.Warn("Could not unregister {0} for roll '{1}'.", QUEUE_STATECHANGE, roll); }
    }

    public Boolean Contains( IRollTicket roll )
    {
      return GetContainingQueue( roll ) != null;
    }

    protected void OnFileWatcherChanged(Int32 hash, Int32 count)
    {
      // Lets derived classes raise the group's FileWatcherChanged event.
      FileWatcherChanged?.Invoke(hash, count);
    }

    protected WatchingDirectoryQueue GetContainingQueue(IRollTicket roll)
    {
      foreach ( var queue in BrowsableQueues )
        if ( queue[roll.RollUniqueID] != null ) // Lookup is 'fast', dispatching...
          return queue;
      return null;
    }
  }
}
