/*
 * Loads template descriptors from the system template directory on a background task into a
 * concurrent dictionary keyed by UUID. A lazily created single instance exposes them. Startup
 * clears the loaded flag and starts the load. The task reports a percentage after each file, and a
 * continuation sets IsLoaded and raises TemplateLoadCompleted when the task ended without a fault.
 * Close cancels an unfinished load and spins until IsLoaded turns true. It then empties the
 * dictionary and releases the shared TaskFileInfo cache. Templates returns a freshly sorted view
 * of whatever has been added so far.
 */
using ZennoLix.Sign.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.IO;

namespace ZennoLix.Sign.Manager
{
    /// <summary>
    /// Event data holding one Guid inside a nested struct. The constructor can assign
    /// Information.id directly because Information is a field; through a property the struct would
    /// be a copy and the assignment would not compile.
    /// </summary>
    public class UpdateThumbnailEventArgs : EventArgs
    {
        public UpdateThumbnailEventArgs.StructInformation Information;

        public UpdateThumbnailEventArgs(Guid id)
        {
            Information.id = id;
        }

        public struct StructInformation
        {
            public Guid id;
        }
    }

    public class TemplateLoadProgressUpdateEventArgs : EventArgs
    {
        public int TotalTemplateCount { get; set; }
        public int LoadedTemplateCount { get; set; }
        public TaskFileInfo LoadItem { get; set; }
        /// <summary>
        /// Formats loaded over total, e.g. LoadedTemplateCount 3 and TotalTemplateCount 10 give "3
        /// / 10".
        /// </summary>
        public string Progress { get { return LoadedTemplateCount.ToString() + " / " + TotalTemplateCount.ToString(); } }

        /// <summary>
        /// The first argument is the loaded count and the second the total, stored in that order.
        /// </summary>
        public TemplateLoadProgressUpdateEventArgs(int index, int total, TaskFileInfo item)
        {
            TotalTemplateCount = total;
            LoadedTemplateCount = index;
            LoadItem = item;
        }
    }

    public class TemplateProvider
    {
        /// <summary>
        /// One token source serves every load task of this instance, and Close is the only caller
        /// that cancels it.
        /// </summary>
        CancellationTokenSource _cancelSrc = new CancellationTokenSource();
        /// <summary>
        /// Keyed by template UUID. TryAdd keeps the first file seen for a UUID, and later files
        /// with the same UUID are dropped without error.
        /// </summary>
        ConcurrentDictionary<Guid, TaskFileInfo> _listTemplates = new ConcurrentDictionary<Guid, TaskFileInfo>();
        public delegate void TemplateLoadCompletedEventHandler(object sender, EventArgs args);
        public event TemplateLoadCompletedEventHandler TemplateLoadCompleted;
        /// <summary>
        /// Handlers receive a whole-number percentage, not a count of files.
        /// </summary>
        public delegate void TemplateLoadProgressChangeEventHandler(object sender, int progress);
        public event TemplateLoadProgressChangeEventHandler TemplateLoadProgressChanged;
        public static TemplateProvider GetInstance()
        {
            return c_Instance.Value;
        }

        /// <summary>
        /// Lazy with a factory uses its default thread-safe mode, so only one provider is built
        /// even when GetInstance is first called from several threads at once.
        /// </summary>
        private static Lazy<TemplateProvider> c_Instance = new Lazy<TemplateProvider>(() =>
        {
            return new TemplateProvider();
        });

        public bool IsLoaded { get; private set; }
        public IEnumerable<TaskFileInfo> Templates
        {
            get
            {
                // Sorting descending on a bool puts templates with IsEmptyLayout true first, then
                // sorts by Name and then ZoneCount. The query runs again on every enumeration, so
                // during a load it shows a partial list.
                return from p in _listTemplates select p.Value into x orderby x.IsEmptyLayout descending, x.Name, x.ZoneCount select x;
            }
        }
        public bool GetTemplate(Guid id, out TaskFileInfo tskInfo)
        {
            // Returns false with tskInfo set to null when no template has that id.
            return _listTemplates.TryGetValue(id, out tskInfo);
        }
        public void Startup()
        {
            // Resetting the flag is what lets _load_templates enter its loading branch. With
            // IsLoaded still true, a second Startup would only clear the list.
            IsLoaded = false;
            _load_templates();
        }
        public void Close()
        {
            if (IsLoaded == false)
            {
                // Cancellation is cooperative: the task checks the token only after each file, so
                // the wait lasts until the current file is handled and the continuation runs.
                _cancelSrc.Cancel();
                // The continuation sets IsLoaded whether or not the load task faulted.
                SpinWait.SpinUntil(() => { return IsLoaded; });
            }

            // Clearing comes after the wait so that no TryAdd from the load task lands after the
            // clear.
            if (_listTemplates.Count > 0)
                _listTemplates.Clear();

            TaskFileInfo.ReleaseCache();
        }
        /// <summary>
        /// Returns without loading, with IsLoaded set and an empty list, when the system template
        /// directory does not exist.
        /// </summary>
        private void _load_templates()
        {
            if (Directory.Exists(Settings.GetInstance().SysTemplateDir) == false)
            {
                IsLoaded = true;
                return;
            }

            // Reloading starts from an empty dictionary, so templates whose files were removed do
            // not linger.
            if (_listTemplates.Count > 0)
                _listTemplates.Clear();

            if (!IsLoaded)
            {
                // The token is passed twice: as the state object the lambda casts back, and as
                // StartNew's token, which can stop the task before it starts.
                Task t = Task.Factory.StartNew(
                    (o) =>
                    {
                        CancellationToken cancel = (CancellationToken)o;
                        DirectoryInfo dir = new DirectoryInfo(Settings.GetInstance().SysTemplateDir);
                        var files = dir.GetFiles();

                        // index counts only accepted templates, while total counts every file.
                        // With 8 valid files out of 10 the last report is 80. With no files the
                        // loop never runs, so there is no division by zero.
                        int index = 0, total = files.Count();
                        foreach (var file in files)
                        {
                            TaskFileInfo tif = TaskFileInfo.LoadSysTask(file.FullName);
                            // Files that fail to load or carry an empty UUID are skipped but still
                            // produce a progress report.
                            if (tif != null && tif.UUID != Guid.Empty)
                            {
                                _listTemplates.TryAdd(tif.UUID, tif);
                                index++;
                            }

                            // The handler is copied to a local so an unsubscribe between the null
                            // check and the call cannot leave a null delegate to invoke.
                            TemplateLoadProgressChangeEventHandler pcHandle = TemplateLoadProgressChanged;
                            if (pcHandle != null)
                            {
                                pcHandle(this, index * 100 / total);
                            }
                            
                            // The token is checked after the add and the report, so the file just
                            // read is always kept before the task stops.
                            if (cancel.IsCancellationRequested)
                                return;
                        }
                    }
                    , _cancelSrc.Token);

                // With no options, the continuation runs however the task ends, which is what lets
                // Close rely on IsLoaded turning true.
                t.ContinueWith(
                    (prevTask) =>
                    {
                        // A task cancelled after it started still ends as completed, so the
                        // completed event fires with a partial list; a faulted load raises no event.
                        IsLoaded = true;
                        if (prevTask.IsCompleted && !prevTask.IsFaulted)
                        {
                            if (TemplateLoadCompleted != null)
                                TemplateLoadCompleted(this, new EventArgs());
                        }
                    });
            }
        }
    }
}
