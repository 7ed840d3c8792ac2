// Stand-in for the Android host: the main (UI) thread, its message queue and its SynchronizationContext.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.Host
{
	/// <summary>The main looper's thread: runs posted work in due order, tracks what is still pending.</summary>
	internal sealed class MainLoop
	{
		sealed class Item
		{
			public long Seq;
			public long Due;
			public Action Action;
			public object Owner;
			public object Key;
		}

		readonly object gate = new object();
		readonly List<Item> items = new List<Item>();
		static readonly Stopwatch clock = Stopwatch.StartNew();
		readonly Thread thread;
		readonly List<ItemContext> active = new List<ItemContext>();
		long seq;
		int running;
		long lastActivity;
		bool quit;

		/// <summary>Async-void work is pending while the app has been active within <see cref="YoungQuietMillis"/> (work younger than <see cref="OldOperationMillis"/>) or <see cref="QuietMillis"/> (older work); quieter, it is a loop waiting on a timer.</summary>
		const long OldOperationMillis = 5000;
		const long YoungQuietMillis = 2000;
		const long QuietMillis = 1000;

		public MainLoop()
		{
			thread = new Thread(Run) { Name = "main", IsBackground = true };
			thread.Start();
		}

		public bool IsCurrentThread => Thread.CurrentThread == thread;

		public long Now => clock.ElapsedMilliseconds;

		internal static long Clock => clock.ElapsedMilliseconds;

		public void Post(Action action, long delayMillis = 0, object owner = null, object key = null)
		{
			lock (gate)
			{
				items.Add(new Item { Seq = ++seq, Due = Now + Math.Max(0, delayMillis), Action = action, Owner = owner, Key = key });
				Monitor.PulseAll(gate);
			}
		}

		/// <summary>Removes queued work posted by <paramref name="owner"/> (all of it when <paramref name="key"/> is null).</summary>
		public void Remove(object owner, object key)
		{
			lock (gate)
			{
				items.RemoveAll(i => i.Owner == owner && (key == null || Equals(i.Key, key)));
				Monitor.PulseAll(gate);
			}
		}

		/// <summary>An async-void operation started by <paramref name="context"/> (the queue item that ran it).</summary>
		public void OperationStarted(ItemContext context)
		{
			lock (gate)
			{
				context.Starts.Add(Now);
				if (context.Starts.Count == 1)
					active.Add(context);
			}
		}

		public void OperationCompleted(ItemContext context)
		{
			lock (gate)
			{
				if (context.Starts.Count > 0)
					context.Starts.RemoveAt(0);
				if (context.Starts.Count == 0)
					active.Remove(context);
				lastActivity = Now;
				Monitor.PulseAll(gate);
			}
		}

		/// <summary>Outstanding async-void work, unless the app has been quiet long enough for it to be a timer loop.</summary>
		bool OperationsBusy(long now)
		{
			bool young = false, old = false;
			foreach (ItemContext c in active)
			{
				foreach (long start in c.Starts)
				{
					if (now - start < OldOperationMillis)
						young = true;
					else
						old = true;
				}
			}
			long quiet = now - Math.Max(lastActivity, HttpWatch.LastActivity);
			return (young && quiet < YoungQuietMillis) || (old && quiet < QuietMillis);
		}

		/// <summary>Runs <paramref name="func"/> on the main thread and returns its result (at once when already there).</summary>
		public T Invoke<T>(Func<T> func)
		{
			if (IsCurrentThread)
				return func();
			T result = default;
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				Post(() =>
				{
					try
					{
						result = func();
					}
					catch (Exception e)
					{
						error = e;
					}
					finally
					{
						done.Set();
					}
				});
				done.Wait();
			}
			if (error != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
			return result;
		}

		/// <summary>Waits until nothing runs or is due within the wait, no async-void work and no HTTP request is outstanding; false on timeout.</summary>
		public bool WaitIdle(TimeSpan max)
		{
			if (IsCurrentThread)
				throw new InvalidOperationException("WaitIdle cannot be called on the main thread");
			long deadline = Now + (long)max.TotalMilliseconds;
			long idleSince = -1;
			lock (gate)
			{
				while (true)
				{
					long now = Now;
					bool busy = running > 0 || HttpWatch.Pending > 0 || OperationsBusy(now);
					if (!busy)
					{
						foreach (Item item in items)
						{
							if (item.Due <= deadline)
							{
								busy = true;
								break;
							}
						}
					}
					if (busy)
						idleSince = -1;
					else if (idleSince < 0)
						idleSince = now;
					else if (now - idleSince >= 50)
						return true;
					if (now >= deadline)
						return false;
					Monitor.Wait(gate, (int)Math.Min(20, Math.Max(1, deadline - now)));
				}
			}
		}

		public void Quit()
		{
			lock (gate)
			{
				quit = true;
				items.Clear();
				Monitor.PulseAll(gate);
			}
		}

		void Run()
		{
			while (true)
			{
				Item next = null;
				lock (gate)
				{
					while (next == null)
					{
						if (quit)
							return;
						long now = Now;
						Item best = null;
						foreach (Item item in items)
						{
							if (best == null || item.Due < best.Due || (item.Due == best.Due && item.Seq < best.Seq))
								best = item;
						}
						if (best != null && best.Due <= now)
						{
							items.Remove(best);
							next = best;
							running++;
						}
						else
						{
							Monitor.Wait(gate, best == null ? 100 : (int)Math.Min(100, best.Due - now));
						}
					}
				}
				try
				{
					SynchronizationContext.SetSynchronizationContext(new ItemContext(this));
					next.Action();
				}
				catch (Exception e)
				{
					AndroidHost.ReportException(e);
				}
				finally
				{
					lock (gate)
					{
						running--;
						lastActivity = Now;
						Monitor.PulseAll(gate);
					}
				}
			}
		}
	}

	/// <summary>The main thread's SynchronizationContext, one per queue item: `await` in activity code resumes on the main thread; the async-void work each item starts is counted with its start time.</summary>
	internal sealed class ItemContext : SynchronizationContext
	{
		readonly MainLoop loop;
		internal readonly List<long> Starts = new List<long>();

		public ItemContext(MainLoop loop)
		{
			this.loop = loop;
		}

		public override void Post(SendOrPostCallback d, object state) => loop.Post(() => d(state));

		public override void Send(SendOrPostCallback d, object state) => loop.Invoke<object>(() =>
		{
			d(state);
			return null;
		});

		public override void OperationStarted() => loop.OperationStarted(this);

		public override void OperationCompleted() => loop.OperationCompleted(this);

		public override SynchronizationContext CreateCopy() => this;
	}

	/// <summary>Counts HTTP requests in flight (System.Net.Http's diagnostic events), so "idle" waits for the app's network calls.</summary>
	internal sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
	{
		static int pending;
		static long lastActivity;
		static IDisposable subscription;

		public static int Pending => Volatile.Read(ref pending);

		/// <summary>When a request last ended (on the main loop's clock).</summary>
		public static long LastActivity => Volatile.Read(ref lastActivity);

		public static void Install()
		{
			if (subscription == null)
				subscription = DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
		}

		public void OnNext(DiagnosticListener listener)
		{
			if (listener.Name == "HttpHandlerDiagnosticListener")
				listener.Subscribe(this, name => name == "System.Net.Http.Request" || name == "System.Net.Http.Response");
		}

		public void OnNext(KeyValuePair<string, object> value)
		{
			if (value.Key == "System.Net.Http.Request")
				Interlocked.Increment(ref pending);
			else if (value.Key == "System.Net.Http.Response")
			{
				Interlocked.Decrement(ref pending);
				Volatile.Write(ref lastActivity, MainLoop.Clock);
			}
		}

		public void OnCompleted()
		{
		}

		public void OnError(Exception error)
		{
		}
	}
}
