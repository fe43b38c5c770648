/*
 * Lists the remote folder on a background loop every PollingInterval milliseconds and compares
 * each path-to-revision listing with the last acknowledged one. Changed, added and deleted paths
 * go to OnFilesUpdated. The acknowledged listing is saved to polling.json in the cache folder, so
 * a restart does not report the same files again. Start must run before any poll; Pause and Resume
 * only decide whether a due poll runs. The gate lets Poll and Reset run one at a time, so known is
 * never replaced during a comparison.
 */
using CloudProviders.Interfaces;
using MAMP.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CloudProviders
{
    /// <summary>
    /// Polls the account for files that were added, changed or deleted since the files it last
    /// acknowledged, which it keeps in the local folder's cache between runs.
    /// </summary>
    public class PollingSession
    {
        private readonly IMAMPCloudProvider provider;
        private readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);
        private CancellationTokenSource stop;
        private string remotePath;
        private string knownFile;
        /// <summary>
        /// Acknowledged files: remote path to revision.
        /// </summary>
        private Dictionary<string, string> known;

        public PollingSession(IMAMPCloudProvider provider)
        {
            this.provider = provider;
        }

        public PollingSessionStatus Status { get; private set; }

        /// <summary>
        /// Milliseconds between two polls.
        /// </summary>
        public int PollingInterval { get; set; } = 180000;

        /// <summary>
        /// Gets the changed, added and deleted remote paths. A handler that returns false has them
        /// reported again on the next poll.
        /// </summary>
        public event Func<List<string>, List<string>, List<string>, bool> OnFilesUpdated;

        public async Task Start(string localFolder, string remotePath)
        {
            // Stopping first keeps a single loop running per session.
            await Stop();
            this.remotePath = remotePath;
            knownFile = Path.Combine(localFolder, GlobalCloudConfig.CacheContainer, "polling.json");
            // With no saved file, the present listing becomes known, so files already there are
            // not reported; it is written to disk only at the first Acknowledge. remotePath must
            // be set before this List call.
            known = FileManager.FileExists(knownFile) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(FileManager.LoadTextFromFile(knownFile)) : await List();
            stop = new CancellationTokenSource();
            Status = PollingSessionStatus.Running;
            // Not awaited; Run catches its own errors.
            _ = Run(stop.Token);
        }

        public Task Stop()
        {
            if (stop != null)
            {
                // The cancel ends the loop at its next Delay.
                stop.Cancel();
            }
            Status = PollingSessionStatus.Stopped;
            return Task.CompletedTask;
        }

        public Task Pause()
        {
            // Pausing works only from Running, so a stopped session stays stopped.
            if (Status == PollingSessionStatus.Running)
            {
                Status = PollingSessionStatus.Paused;
            }
            return Task.CompletedTask;
        }

        public Task Resume()
        {
            if (Status == PollingSessionStatus.Paused)
            {
                Status = PollingSessionStatus.Running;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Acknowledges the account's present files, so that they are not reported.
        /// </summary>
        public async Task Reset()
        {
            await gate.WaitAsync();
            try
            {
                Acknowledge(await List());
            }
            finally
            {
                gate.Release();
            }
        }

        private async Task Run(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // A cancel during the wait throws OperationCanceledException, which is
                    // swallowed; the loop condition then ends the loop.
                    await Task.Delay(PollingInterval, token);
                    if (Status == PollingSessionStatus.Running)
                    {
                        await Poll();
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception exc)
                {
                    // The error is logged and polling goes on; known is unchanged, so the same
                    // differences come up next time.
                    SimpleLogger.Add2LogDirectly("Cloud polling failed: " + exc.Message);
                }
            }
        }

        private async Task Poll()
        {
            await gate.WaitAsync();
            try
            {
                Dictionary<string, string> now = await List();
                // Known {/a:1,/b:2} and now {/a:3,/c:1} give changed [/a], added [/c] and deleted
                // [/b].
                List<string> changed = now.Keys.Where(path => known.ContainsKey(path) && known[path] != now[path]).ToList();
                List<string> added = now.Keys.Where(path => !known.ContainsKey(path)).ToList();
                List<string> deleted = known.Keys.Where(path => !now.ContainsKey(path)).ToList();
                // With no handler, changes are acknowledged silently; a handler returning false
                // leaves known as it was.
                if (changed.Count + added.Count + deleted.Count > 0 && (OnFilesUpdated == null || OnFilesUpdated(changed, added, deleted)))
                {
                    Acknowledge(now);
                }
            }
            finally
            {
                gate.Release();
            }
        }

        private async Task<Dictionary<string, string>> List()
        {
            // A null remotePath lists the root, recursively; ToDictionary throws on a duplicate
            // path.
            return (await provider.ListFiles(remotePath ?? "", true)).ToDictionary(item => item.Path, item => item.Rev);
        }

        private void Acknowledge(Dictionary<string, string> files)
        {
            known = files;
            // Before Start, knownFile is null and acknowledgements stay in memory.
            if (knownFile != null)
            {
                // known is already replaced, so a failed save leaves memory and file out of step;
                // in Poll, Run logs the exception.
                FileManager.SaveTextToFileThrowException(knownFile, JsonConvert.SerializeObject(files), true);
            }
        }
    }
}
