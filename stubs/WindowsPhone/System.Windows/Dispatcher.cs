/*
 * Stand-in for the phone's UI thread (System.Windows.Deployment and System.Windows.Threading):
 * one background thread that runs queued delegates in order. CheckAccess is true on that thread
 * only, and DispatcherTimer ticks on it.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows
{
    public class Deployment
    {
        private static readonly Deployment current = new Deployment();

        private Deployment()
        {
            Dispatcher = new Threading.Dispatcher();
        }

        public static Deployment Current
        {
            get { return current; }
        }

        public Threading.Dispatcher Dispatcher { get; private set; }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;

        internal Dispatcher()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == thread;
        }

        /// <summary>
        /// Both BeginInvoke overloads return nothing in this stub, whereas Silverlight's
        /// Dispatcher.BeginInvoke returns a DispatcherOperation.
        /// </summary>
        public void BeginInvoke(Action action)
        {
            queue.Add(action);
        }

        public void BeginInvoke(Delegate method, params object[] args)
        {
            queue.Add(() => method.DynamicInvoke(args));
        }

        private void Run()
        {
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // The phone would raise Application.UnhandledException; here it is reported and
                    // the thread goes on with the next delegate.
                    Console.Error.WriteLine("Unhandled exception on the UI thread: " + e);
                }
            }
        }
    }

    public class DispatcherTimer
    {
        private Timer timer;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            Timer started = null;
            started = new Timer(state => Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                EventHandler tick = Tick;
                if (timer == started && tick != null)
                {
                    tick(this, EventArgs.Empty);
                }
            }), null, Interval, Interval);
            timer = started;
        }

        public void Stop()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }
    }
}
