using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading.Tasks;
using UnityEngine;
using ZALRAZO.Core.Utils.IO;
using Debug = UnityEngine.Debug;
using Network = ZALRAZO.Core.Utils.Network.Network;

namespace ZALRAZO.Launcher.Download
{
    /// <summary>
    /// One queue of downloads and uninstalls, worked one at a time on the main thread: a download is fetched into the
    /// cache, then installed (a zip is extracted, an installer runs silently into the destination).
    /// </summary>
    public static class DownloadManager
    {
        /// <summary>
        /// For an uninstall job, url holds the uninstaller path and destination, progress and
        /// complete stay unset.
        /// </summary>
        private class Job
        {
            public string url, fullProductName, destination;
            public bool uninstall, canceled;
            public Network.ProgressEvent progress;
            public Action<string, bool> complete;
            public Action<string> finished;
        }

        /// <summary>
        /// An empty component, so this static class has something to run its coroutine on.
        /// </summary>
        private class Runner : MonoBehaviour { }

        private static readonly Queue<Job> _queue = new Queue<Job>();
        private static Job _current;
        private static Runner _runner;

        public static bool isProcessing { get; private set; }
        public static bool isCave { get; set; }

        public static void RegisterForDownload(string url, string fullProductName, string destinationPath = null, Network.ProgressEvent progressEvent = null, Action<string, bool> complete = null, Action<string> installCompleted = null)
        {
            Enqueue(new Job { url = url, fullProductName = fullProductName, destination = destinationPath, progress = progressEvent, complete = complete, finished = installCompleted });
        }

        public static void RegisterForUninstall(string uninstallerPath, string fullProductName, Action<string> uninstallFinished)
        {
            Enqueue(new Job { url = uninstallerPath, fullProductName = fullProductName, uninstall = true, finished = uninstallFinished });
        }

        /// <summary>
        /// Stops the running download of this product, or drops it from the queue.
        /// </summary>
        public static void CancelCurrentDownload(string fullProductName)
        {
            // Only the running job can be stopped. Its canceled flag makes the job count as failed
            // once the transfer ends, and finished is still invoked.
            if (_current != null && _current.fullProductName == fullProductName)
            {
                _current.canceled = true;
                Network.CancelAsync();
            }
            else
            {
                // A Queue has no removal, so it is rebuilt from a copy. The order of the remaining
                // jobs is kept.
                var rest = new List<Job>(_queue);
                rest.RemoveAll(j => j.fullProductName == fullProductName);
                _queue.Clear();
                rest.ForEach(_queue.Enqueue);
            }
        }

        private static void Enqueue(Job job)
        {
            _queue.Enqueue(job);
            // At most one ProcessQueue coroutine runs. The flag is set before starting it and
            // cleared only once the queue is empty.
            if (!isProcessing)
            {
                isProcessing = true;
                if (_runner == null)
                {
                    _runner = new GameObject(nameof(DownloadManager)).AddComponent<Runner>();
                }

                _runner.StartCoroutine(ProcessQueue());
            }
        }

        private static IEnumerator ProcessQueue()
        {
            while (_queue.Count > 0)
            {
                // _current is what CancelCurrentDownload checks, so it must be set before any
                // yield.
                Job job = _current = _queue.Dequeue();
                bool ok = false;
                if (job.uninstall)
                {
                    // The uninstaller runs on a worker thread and the coroutine only polls it, so
                    // the main thread keeps drawing.
                    Task uninstall = Task.Run(() => RunAndWait(job.url, "/VERYSILENT /SUPPRESSMSGBOXES"));
                    yield return new WaitUntil(() => uninstall.IsCompleted);
                }
                else
                {
                    string file = PathEx.CombineAndNormalize(LauncherStatic.cacheFolder, "Downloads", Path.GetFileName(new Uri(job.url).LocalPath));
                    float value = 0;
                    long received = 0, total = 0;
                    HttpStatusCode status = 0;
                    Task download = Network.GetFileTask(new Network.URLData(job.url), file, s => status = s, (r, v, b, t) => { value = v; received = b; total = t; });
                    while (!download.IsCompleted)
                    {
                        // Progress is reported once per frame with the last values from the
                        // transfer callback.
                        job.progress?.Invoke(job.fullProductName, value, received, total);
                        yield return null;
                    }

                    // Success needs no cancel, a 2xx status and the file on disk. A status
                    // callback that never fires leaves 0, which fails.
                    ok = !job.canceled && (int)status >= 200 && (int)status < 300 && File.Exists(file);
                    job.progress?.Invoke(job.fullProductName, ok ? 1f : value, received, total);
                    // complete fires before the install; finished fires after it.
                    job.complete?.Invoke(job.fullProductName, ok);
                    if (ok)
                    {
                        string destination = job.destination ?? InstalledFolder(job.fullProductName);
                        Task install = Task.Run(() => Install(file, destination));
                        yield return new WaitUntil(() => install.IsCompleted);
                    }
                }

                // Cleared before finished, so a cancel issued from that callback searches the
                // queue. finished runs even after a failure or cancel.
                _current = null;
                job.finished?.Invoke(job.fullProductName);
            }

            // Jobs enqueued from a finished callback are still handled by this same loop, because
            // the queue is checked again before leaving.
            isProcessing = false;
        }

        /// <summary>
        /// An update registered with no destination names its product "ZALRAZO.Unity.&lt;reference&gt;.&lt;TARGET&gt;" (the update
        /// prompt): it goes into the folder of that installed manifest, else into the unzipped cache.
        /// </summary>
        private static string InstalledFolder(string fullProductName)
        {
            // The part after the prefix is split at its last dot: reference before it, target
            // after it, parsed ignoring case. dot > 0 rules out an empty reference.
            string name = fullProductName.Substring(LauncherStatic.GetProductFullName(string.Empty).Length);
            int dot = name.LastIndexOf('.');
            var entry = dot > 0 ? LauncherStatic.GetApplicationCustomEntry(name.Substring(0, dot)) : null;
            if (entry != null && Enum.TryParse(name.Substring(dot + 1), true, out Target target) && entry.manifestFiles.TryGetValue(target, out string manifest))
            {
                return Path.GetDirectoryName(manifest);
            }

            // No matching catalogue entry, target or manifest for that target: the product goes
            // into its own folder in the unzipped cache.
            return PathEx.CombineAndNormalize(LauncherStatic.unzippedFolder, fullProductName);
        }

        private static void Install(string file, string destination)
        {
            try
            {
                // Only a .zip (extension compared ignoring case) is extracted. Any other file is
                // run as a silent installer.
                if (string.Equals(Path.GetExtension(file), ".zip", StringComparison.OrdinalIgnoreCase))
                {
                    Directory.CreateDirectory(destination);
                    // Existing files in the destination are overwritten.
                    ZipFile.ExtractToDirectory(file, destination, true);
                }
                else
                {
                    // Outside Windows the user execute bit is added so the downloaded file can be
                    // started.
                    if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(file, File.GetUnixFileMode(file) | UnixFileMode.UserExecute);
                    RunAndWait(file, $"/VERYSILENT /SUPPRESSMSGBOXES /DIR=\"{destination}\"");
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the job still reports finished.
                Debug.LogException(ex);
            }
        }

        private static void RunAndWait(string file, string arguments)
        {
            try
            {
                // Started directly without the shell. WaitForExit blocks the worker thread until
                // the program ends.
                using (Process p = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, CreateNoWindow = true }))
                {
                    p.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }
}
