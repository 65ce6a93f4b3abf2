/*
 * Runs uploads of cache items through one background loop, with an async queue guarded by an
 * AsyncLock and a condition variable. Producers enqueue items, and the loop dequeues them and
 * uploads the file and then the thumbnail. Each dequeued item stays in pendingUploads until both
 * parts succeed, so later retry passes can find it. A shared sentinel item, enqueued when a
 * 90-second timeout wins over a waiting dequeue, triggers a retry pass over pendingUploads.
 * StartUploads must run first because it creates the cancellation and pause sources the loop uses.
 * Outcomes are reported through events raised on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Xamarin.Essentials;
using ValdaNex.Cache;

namespace ValdaNex
{
	/// <summary>
	/// StatusChanged is true when the attempt changed the cache item's flags or attempt counters.
	/// </summary>
	public class UploadEventArgs : EventArgs
	{
		public CloudEntry Entry { get; }

		public NewLibEntry CacheItem { get; }

		public bool StatusChanged { get; set; }

		public UploadEventArgs (CloudEntry entry, NewLibEntry cacheItem)
		{
			Entry = entry;
			CacheItem = cacheItem;
		}
	}

	[DebuggerTypeProxy(typeof(DebugView))]
	public sealed class CloudUploadQueue
	{
		/// <summary>
		/// Waiting items, including cancelled ones and the sentinel; dequeue skips both kinds
		/// without uploading them.
		/// </summary>
		private readonly Queue<CloudUploadtem> queue = new Queue<CloudUploadtem>();
		/// <summary>
		/// Items that were dequeued but have not finished both uploads; UploadFile removes an item
		/// only on success.
		/// </summary>
		private readonly List<CloudUploadtem> pendingUploads = new List<CloudUploadtem>();

		private CancellationTokenSource cancellation;
		private PauseTokenSource pause;
		private Task uploadTask;

		private readonly AsyncLock mutex;
		private readonly AsyncConditionVariable completedOrNotEmpty;
		/// <summary>
		/// Once true, enqueues are dropped and DequeueAsync returns null after the queue drains.
		/// </summary>
		private bool completed;

		private ICloud Cloud { get; }

		public event EventHandler<UploadEventArgs> UploadStarted;

		public event EventHandler<UploadEventArgs> UploadFailed;

		public event EventHandler<UploadEventArgs> UploadCompleted;

		/// <summary>
		/// Sentinel compared by reference; DequeueAsync never adds it to pendingUploads.
		/// </summary>
		private readonly CloudUploadtem retryFailedUploadItem = new CloudUploadtem(null, null);

		public CloudUploadQueue(ICloud cloud)
		{
			Cloud = cloud;
			mutex = new AsyncLock();
			completedOrNotEmpty = new AsyncConditionVariable(mutex);
		}

		private bool Empty { get { return queue.Count == 0; } }

		/// <summary>
		/// Marks the <see cref="CloudUploadQueue"/> as not accepting any new item.
		/// </summary>
		public void CompleteAdding()
		{
			using (mutex.Lock())
			{
				completed = true;
				completedOrNotEmpty.NotifyAll();
			}
		}

		/// <summary>
		/// Wakes waiters without adding anything; a waiting dequeue finds the queue still empty and
		/// waits again.
		/// </summary>
		public async Task WakeUpAsync() {                
			using (await mutex.LockAsync().ConfigureAwait(false)) {                
				completedOrNotEmpty.NotifyAll();                
			}
		}

		public Task EnqueueAsync(CloudEntry entry, NewLibEntry cacheItem)
		{
			return EnqueueAsync(new CloudUploadtem(entry, cacheItem));
		}

		private Task EnqueueRetryPendingAsync()
		{
			return EnqueueAsync(retryFailedUploadItem);
		}

		private async Task EnqueueAsync(CloudUploadtem item)
		{
			using (await mutex.LockAsync().ConfigureAwait(false))
			{
				if (completed)
				{
					return;
				}

				queue.Enqueue(item);

				completedOrNotEmpty.Notify(); // Notify next reader (if any).
			}

		}

		/// <summary>
		/// A queued item is marked cancelled rather than removed, because Queue cannot drop an item
		/// from the middle; only the first queued match is marked.
		/// </summary>
		public async Task CancelAsync(string id) {
			using (await mutex.LockAsync().ConfigureAwait(false)) {
				if (completed) {
					return;
				}

				var queued = queue.FirstOrDefault(i => i.CacheItem?.Id == id);

				if (queued != null) {
					queued.Cancel ();
				}

				pendingUploads.RemoveAll (i => i.CacheItem.Id == id);
			}
		}

		/// <summary>
		/// Returns null if the item is already queued or not pending. Otherwise it clears
		/// UploadFailed and raises both attempt counts to at least 2. The item moves to the queue
		/// only when the sentinel is not already waiting; if it is, the item stays pending for that
		/// retry pass. The entry is returned either way.
		/// </summary>
		public async Task<CloudEntry> RetryUploadAsync(string id) {
			using (await mutex.LockAsync().ConfigureAwait(false)) {
				if (completed) {
					return null;
				}

				if (queue.Any(i => i.CacheItem?.Id == id)) {
					return null;
				}

				var pending = pendingUploads.FirstOrDefault (i => i.CacheItem?.Id == id);
				if (pending != null) {
					pending.CacheItem.Flags &= ~NewLibEntry.NewLibEntryFlags.UploadFailed;

					if (pending.CacheItem.FileUploadAttemptsLeft < 2)
					{
						pending.CacheItem.FileUploadAttemptsLeft = 2;
					}

					if (pending.CacheItem.ThumbUploadAttemptsLeft < 2)
					{
						pending.CacheItem.ThumbUploadAttemptsLeft = 2;
					}

					if (!queue.Contains (retryFailedUploadItem)) {
						pendingUploads.Remove (pending);
						queue.Enqueue (pending);
						completedOrNotEmpty.Notify (); // Notify next reader (if any).
					}

					return pending.Entry;
				}

				return null;
			}
		}

		/// <summary>
		/// Returns false only when adding is completed and the queue is empty; waiting needs the
		/// token created by StartUploads.
		/// </summary>
		private async Task<bool> IsItemAvailableAsync()
		{
			using (await mutex.LockAsync().ConfigureAwait(false))
			{
				// Wait while the collection is empty and not completed.
				while (Empty && !completed)
				{
					await completedOrNotEmpty.WaitAsync(cancellation.Token).ConfigureAwait(false);
				}

				return !Empty;
			}
		}

		/// <summary>
		/// A real, uncancelled item enters pendingUploads before it is returned, so a failed upload
		/// stays retryable. A cancelled wait throws rather than returning.
		/// </summary>
		private async Task<CloudUploadtem> DequeueAsync()
		{
			using (await mutex.LockAsync().ConfigureAwait(false))
			{
				// Wait while the collection is empty and not completed.
				while (Empty && !completed)
				{
					await completedOrNotEmpty.WaitAsync(cancellation.Token).ConfigureAwait(false);
				}

				if (completed && Empty)
				{
					return null;
				}

				// Remove item from the queue.
				var item = queue.Dequeue();

				if (! item.IsCancelled && item != retryFailedUploadItem) {
					pendingUploads.Add (item);
				}

				return item;
			}
		}

		/// <summary>
		/// Works on a snapshot, because UploadFile takes the mutex to remove finished items. It
		/// uploads only items with attempts left on both counters, and waits while paused after
		/// each one. An exception ends the pass only once the token is cancelled.
		/// </summary>
		public async Task RetryFailedUploads(CancellationToken token)
		{
			ICollection<CloudUploadtem> copy;

			using (await mutex.LockAsync())
			{
				copy = pendingUploads.ToList();
			}

			foreach (CloudUploadtem item in copy) {
				if ((item.CacheItem.FileUploadAttemptsLeft > 0) && (item.CacheItem.ThumbUploadAttemptsLeft > 0))
				{
					try {
						await UploadFile (item);
						await this.pause.Token.WaitWhilePausedAsync (token);
					} catch (Exception) {
						if (token.IsCancellationRequested)
						{
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// The file goes first, then the thumbnail, and each flag is set only after its step
		/// succeeds, so a retry skips finished parts. On failure only the first unfinished step
		/// loses an attempt: a thumbnail failure after the file succeeded takes
		/// ThumbUploadAttemptsLeft from 2 to 1. The finally block raises UploadCompleted or
		/// UploadFailed depending on the Uploaded flag.
		/// </summary>
		private async Task UploadFile(CloudUploadtem item, bool simulateNetworkError = false)
		{
			var entry = item.Entry;
			var cacheItem = item.CacheItem;

			var eventArgs = new UploadEventArgs (entry, cacheItem);
			var dirty = false;

			cacheItem.Flags &= ~NewLibEntry.NewLibEntryFlags.UploadFailed;

			MainThread.BeginInvokeOnMainThread (() => {
				UploadStarted?.Invoke(this, eventArgs);
			});

			try
			{
				// Every attempt waits 15 seconds before any network call.
				await Task.Delay (15000);

				if (simulateNetworkError) {
					throw new Exception ();
				}

				if (! cacheItem.Flags.HasFlag(NewLibEntry.NewLibEntryFlags.FileUploaded)) {
					MemoryStream fileData = new MemoryStream (cacheItem.FileData);
					await Cloud.Tasks.UploadUserFileChunks (Cloud, entry, fileData, true, cancellation.Token);
					cacheItem.Flags |= NewLibEntry.NewLibEntryFlags.FileUploaded;
					dirty = true;
				}

				if (! cacheItem.Flags.HasFlag(NewLibEntry.NewLibEntryFlags.ThumbUploaded)) {
					await Cloud.Tasks.UploadUserFile(Cloud, entry, cacheItem.ThumbData, true, cancellation.Token);
					cacheItem.Flags |= NewLibEntry.NewLibEntryFlags.ThumbUploaded;
					dirty = true;
				}

				using (await mutex.LockAsync().ConfigureAwait(false))
				{
					this.pendingUploads.Remove(item);
				}
			}
			catch (Exception)
			{
				if (! cacheItem.Flags.HasFlag (NewLibEntry.NewLibEntryFlags.UploadFailed))
				{
					cacheItem.Flags |= NewLibEntry.NewLibEntryFlags.UploadFailed;

					if (!cacheItem.Flags.HasFlag (NewLibEntry.NewLibEntryFlags.FileUploaded))
					{
						cacheItem.FileUploadAttemptsLeft--;
					}
					else if (!cacheItem.Flags.HasFlag (NewLibEntry.NewLibEntryFlags.ThumbUploaded))
					{
						cacheItem.ThumbUploadAttemptsLeft--;
					}

					dirty = true;
				}
			}
			finally
			{
				eventArgs.StatusChanged = dirty;

				if (cacheItem.Flags.HasFlag (NewLibEntry.NewLibEntryFlags.Uploaded)) {
					MainThread.BeginInvokeOnMainThread (() => {
						UploadCompleted?.Invoke (this, eventArgs);
					});
				} else {
					MainThread.BeginInvokeOnMainThread (() => {
						UploadFailed?.Invoke (this, eventArgs);
					});
				}
			}
		}

		/// <summary>
		/// Runs until cancelled, and starts with a retry pass unless offline. Any exception within
		/// an iteration is swallowed so the loop keeps going.
		/// </summary>
		private async Task UploadFilesLoop()
		{
			// retries cloud uploads if it's failed before launching or when online after a timeout
			if (! Cloud.OfflineMode) await RetryFailedUploads(cancellation.Token).ConfigureAwait(false);

			var timeout = Task.Delay (90000, cancellation.Token);

			while (!cancellation.IsCancellationRequested)
			{
				var dequeueTask = DequeueAsync();

				// If the 90-second timeout wins, the sentinel is enqueued for the pending dequeue.
				// The timeout stays completed until handling the sentinel replaces it.
				if (await Task.WhenAny(dequeueTask, timeout).ConfigureAwait(false) == timeout) {
					await EnqueueRetryPendingAsync ();
				}

				try
				{
					var item = await dequeueTask;

					if (item != null && !item.IsCancelled)
					{
						// Sentinel: a retry pass, a fresh 90-second timeout, then a wait while
						// paused.
						if (item == this.retryFailedUploadItem) {
							if (! Cloud.OfflineMode) await RetryFailedUploads(cancellation.Token);
							timeout = Task.Delay (90000, cancellation.Token);
							await pause.Token.WaitWhilePausedAsync (cancellation.Token);
							continue;
						}

						await UploadFile(item);
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// The first call creates new token sources and starts the loop on the thread pool; later
		/// calls only clear the pause.
		/// </summary>
		public void StartUploads()
		{
			if (uploadTask == null)
			{
				if (cancellation != null) {
					cancellation.Dispose ();
				}
				cancellation = new CancellationTokenSource ();
				pause = new PauseTokenSource ();
				uploadTask = Task.Run (UploadFilesLoop);
			}
			else
			{
				pause.IsPaused = false;
			}
		}

		/// <summary>
		/// The loop checks the pause only after retry uploads and sentinel passes; regular dequeued
		/// uploads do not wait on it.
		/// </summary>
		public void SuspendUploads()
		{
			if (pause != null) {
				pause.IsPaused = true;
			}
		}

		/// <summary>
		/// Union compares items by reference, so an item found in both lists is included once.
		/// </summary>
		public async Task<Dictionary<string, NewLibEntry>> GetPendingUploads()
		{
			using (await mutex.LockAsync()) {
				return queue.Where (i => !i.IsCancelled && i != retryFailedUploadItem).Union (pendingUploads).ToDictionary(e => e.CacheItem.Id, e => e.CacheItem);
			}
		}

		/// <summary>
		/// The item is added to pendingUploads directly, not queued, so only a retry pass uploads
		/// it.
		/// </summary>
		public void AddPendingUpload(CloudEntry entry, NewLibEntry cacheItem)
		{
			pendingUploads.Add(new CloudUploadtem(entry, cacheItem));
		}

		#region Debugging

		/// <summary>
		/// Shows the waiting queue as an array in the debugger.
		/// </summary>
		[DebuggerNonUserCode]
		internal sealed class DebugView
		{
			private readonly CloudUploadQueue queue;

			public DebugView(CloudUploadQueue queue)
			{
				this.queue = queue;
			}

			[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
			public CloudUploadtem[] Items { get { return queue.queue.ToArray(); } }
		};

		#endregion
	}
}
