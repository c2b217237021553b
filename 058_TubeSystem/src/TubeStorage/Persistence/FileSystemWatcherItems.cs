/*
 * Tracks the files of one folder that match a filter, keyed by path and last-write time. It merges
 * live FileSystemWatcher events with a full scan every second that compares the folder against the
 * stored map and raises Created, Changed or Deleted for the differences. The watcher events, the
 * timer and EnableRaisingEvents share the map, the watcher and the accessibility flag, all guarded
 * by m_lock. Events are always raised after the lock is released. ForceUpdate runs CheckState
 * first, so every scan also creates or drops the watcher as the folder appears or disappears.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TubeStorage.Persistence
{
    /// <summary>
    /// Thin wrapper over <see cref="FileSystemWatcher"/> that keeps the list of files already
    /// reported, so existing files are reported once when the folder becomes accessible or
    /// events are enabled, and that recreates the watcher when the folder comes and goes.
    /// </summary>
    public class FileSystemWatcherItems : IFileSystemWatcher
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private readonly string m_filter;
        private readonly bool m_includeSubdirectories;
        private readonly object m_lock = new object();
        /// <summary>
        /// Maps full path to last-write time in UTC. Keys are case-insensitive, so paths that
        /// differ only in case count as one file.
        /// </summary>
        private readonly Dictionary<string, DateTime> m_items = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// System.Timers.Timer raises Elapsed on thread-pool threads, so ticks can run at the same
        /// time as watcher events; this is why the shared state is locked.
        /// </summary>
        private readonly System.Timers.Timer m_stateTimer = new System.Timers.Timer(1000);
        private FileSystemWatcher m_watcher;
        /// <summary>
        /// This is the requested state, kept even while no watcher exists; CheckState copies it
        /// onto each new watcher.
        /// </summary>
        private bool m_enableRaisingEvents;
        /// <summary>
        /// Holds the last accessibility that was reported, so StateChanged fires only on a
        /// transition.
        /// </summary>
        private bool m_accessible;

        /// <summary>
        /// Every event starts with an empty handler, so raising it needs no null check.
        /// </summary>
        public event FileSystemEventHandler Created = (s, e) => { };
        public event FileSystemEventHandler Changed = (s, e) => { };
        public event FileSystemEventHandler Deleted = (s, e) => { };
        public event RenamedEventHandler Renamed = (s, e) => { };
        public event Action<bool> StateChanged = (a) => { };

        public string Path { get; }

        public FileSystemWatcherItems(string path, string filter, bool includeSubdirectories)
        {
            Path = path;
            m_filter = filter;
            m_includeSubdirectories = includeSubdirectories;
            // The folder is compared every second as well, so a change the watcher missed (lost
            // events, network folders) is still reported.
            m_stateTimer.Elapsed += (s, e) => { if (m_enableRaisingEvents) ForceUpdate(); else CheckState(); };
            m_stateTimer.Start();
        }

        public bool EnableRaisingEvents
        {
            get { return m_enableRaisingEvents; }
            set
            {
                // Changing the flag and the watcher's setting together under the lock keeps
                // CheckState from creating a watcher with a stale value.
                lock (m_lock)
                {
                    m_enableRaisingEvents = value;
                    if (m_watcher != null)
                        m_watcher.EnableRaisingEvents = value;
                }
                // Enabling reports every file not yet in the map as Created. Disabling keeps the
                // map, so a later enable reports only what differs.
                if (value)
                    ForceUpdate();
            }
        }

        public bool ForceUpdate()
        {
            // Returns false when the folder is missing or no watcher could be created.
            if (!CheckState())
                return false;

            try
            {
                var events = new List<FileSystemEventArgs>();
                lock (m_lock)
                {
                    var found = Directory.EnumerateFiles(Path, m_filter, m_includeSubdirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                                         .ToDictionary(f => f, File.GetLastWriteTimeUtc, StringComparer.OrdinalIgnoreCase);
                    // ToList takes a copy of the keys first, because removing from m_items while
                    // enumerating its keys would throw.
                    foreach (var gone in m_items.Keys.Where(f => !found.ContainsKey(f)).ToList())
                    {
                        m_items.Remove(gone);
                        events.Add(CreateArgs(WatcherChangeTypes.Deleted, gone));
                    }
                    // Example: the map holds {a: t1} and the folder has {a: t2, b: t3}; this
                    // raises Changed for a and Created for b, and the map becomes {a: t2, b: t3}.
                    foreach (var item in found)
                    {
                        if (!m_items.TryGetValue(item.Key, out DateTime known))
                            events.Add(CreateArgs(WatcherChangeTypes.Created, item.Key));
                        else if (known != item.Value)
                            events.Add(CreateArgs(WatcherChangeTypes.Changed, item.Key));
                        m_items[item.Key] = item.Value;
                    }
                }
                // Handlers run without the lock held, so they do not block the timer or the
                // watcher threads.
                foreach (var e in events)
                    Raise(e);
                return true;
            }
            catch (Exception e)
            {
                // The map keeps its previous contents, so the next successful scan reports
                // whatever changed in between.
                log.Warn(e, "Could not read the folder '{0}'.", Path);
                return false;
            }
        }

        /// <summary>
        /// Creates the watcher when the folder exists and drops it when the folder is gone;
        /// returns whether the folder is accessible.
        /// </summary>
        private bool CheckState()
        {
            bool accessible = Directory.Exists(Path);
            bool changed;
            lock (m_lock)
            {
                if (accessible && m_watcher == null)
                {
                    try
                    {
                        // Creating the watcher throws if the folder disappeared after the Exists
                        // check; the catch below covers that case.
                        m_watcher = new FileSystemWatcher(Path, m_filter) { IncludeSubdirectories = m_includeSubdirectories };
                        m_watcher.Created += OnWatcherEvent;
                        m_watcher.Changed += OnWatcherEvent;
                        m_watcher.Deleted += OnWatcherEvent;
                        m_watcher.Renamed += OnWatcherEvent;
                        m_watcher.Error += OnWatcherError;
                        m_watcher.EnableRaisingEvents = m_enableRaisingEvents;
                    }
                    catch (Exception e)
                    {
                        log.Warn(e, "Could not watch the folder '{0}'.", Path);
                        // The watcher is reported as inaccessible, so the next timer tick tries
                        // again.
                        DropWatcher();
                        accessible = false;
                    }
                }
                else if (!accessible && m_watcher != null)
                {
                    DropWatcher();
                    // Clearing the map means that when the folder returns, every file is reported
                    // as Created again; no Deleted events are raised for the cleared entries.
                    m_items.Clear();
                }
                changed = (accessible != m_accessible);
                m_accessible = accessible;
            }
            if (changed)
            {
                StateChanged(accessible);
                // The ForceUpdate call runs CheckState again, which finds no transition this time,
                // so the recursion stops after one level.
                if (accessible && m_enableRaisingEvents)
                    ForceUpdate();
            }
            return accessible;
        }

        private void DropWatcher()
        {
            // Callers hold m_lock; a repeated call does nothing.
            if (m_watcher == null)
                return;
            m_watcher.EnableRaisingEvents = false;
            m_watcher.Dispose();
            m_watcher = null;
        }

        /// <summary>
        /// Drops the watcher and marks the folder inaccessible. On the next tick, if the folder
        /// exists, CheckState builds a new watcher and sees a transition. It then raises
        /// StateChanged(true) and, if events are enabled, rescans, reporting every file as Created.
        /// </summary>
        private void OnWatcherError(object sender, ErrorEventArgs e)
        {
            log.Warn(e.GetException(), "Watching the folder '{0}' failed.", Path);
            lock (m_lock)
            {
                DropWatcher();
                m_items.Clear();
                m_accessible = false;
            }
            StateChanged(false);
        }

        private void OnWatcherEvent(object sender, FileSystemEventArgs e)
        {
            lock (m_lock)
            {
                switch (e.ChangeType)
                {
                    case WatcherChangeTypes.Deleted:
                        // A file never reported or already reported as gone is not reported again.
                        if (!m_items.Remove(e.FullPath))
                            return;
                        break;
                    case WatcherChangeTypes.Renamed:
                        // The event is raised as Renamed even when the old path was never in the
                        // map.
                        m_items.Remove(((RenamedEventArgs)e).OldFullPath);
                        // If the file is already gone, this stores MinValue, and the next scan
                        // that finds the file reports it as Changed.
                        m_items[e.FullPath] = GetLastWriteTime(e.FullPath);
                        break;
                    case WatcherChangeTypes.Created:
                        // A file already reported by ForceUpdate is not reported twice.
                        if (m_items.ContainsKey(e.FullPath))
                            return;
                        m_items[e.FullPath] = GetLastWriteTime(e.FullPath);
                        break;
                    default:
                        // Events may arrive out of order: a change of a file not reported yet
                        // reports it as new.
                        if (!m_items.ContainsKey(e.FullPath))
                            e = CreateArgs(WatcherChangeTypes.Created, e.FullPath);
                        m_items[e.FullPath] = GetLastWriteTime(e.FullPath);
                        break;
                }
            }
            // The default case may have replaced e with a Created event.
            Raise(e);
        }

        private static DateTime GetLastWriteTime(string file)
        {
            return File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue;
        }

        private static FileSystemEventArgs CreateArgs(WatcherChangeTypes type, string fullPath)
        {
            // FileSystemEventArgs joins the directory and name back into FullPath.
            return new FileSystemEventArgs(type, System.IO.Path.GetDirectoryName(fullPath), System.IO.Path.GetFileName(fullPath));
        }

        private void Raise(FileSystemEventArgs e)
        {
            switch (e.ChangeType)
            {
                case WatcherChangeTypes.Created: Created(this, e); break;
                case WatcherChangeTypes.Deleted: Deleted(this, e); break;
                // CreateArgs never builds Renamed args, so only the watcher's RenamedEventArgs
                // reach this cast.
                case WatcherChangeTypes.Renamed: Renamed(this, (RenamedEventArgs)e); break;
                default: Changed(this, e); break;
            }
        }
    }
}
