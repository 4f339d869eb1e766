// Stand-in for the phone's application host (System.Windows.Application, Deployment and its
// Dispatcher): one UI thread that runs what is dispatched to it in order, the current application,
// and the app package's files (001_ECalendar/src is the package root, copied to the output folder).
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
    }

    public class Application
    {
        static readonly Application current = new Application();

        public static Application Current
        {
            get { return current; }
        }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        internal void RaiseUnhandledException()
        {
            EventHandler<ApplicationUnhandledExceptionEventArgs> handler = UnhandledException;
            if (handler != null) handler(this, new ApplicationUnhandledExceptionEventArgs());
        }

        /// <summary>A file of the app package by its relative path, or null when the package has none.</summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string path = Path.Combine(AppContext.BaseDirectory, uriResource.OriginalString.TrimStart('/'));
            return File.Exists(path) ? new StreamResourceInfo(File.OpenRead(path)) : null;
        }
    }

    public sealed class Deployment
    {
        static readonly Deployment current = new Deployment();
        readonly Dispatcher dispatcher = new Dispatcher();

        public static Deployment Current
        {
            get { return current; }
        }

        public Dispatcher Dispatcher
        {
            get { return dispatcher; }
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; private set; }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;

        internal Dispatcher()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public void BeginInvoke(Action a)
        {
            queue.Add(a);
        }

        void Run()
        {
            foreach (Action a in queue.GetConsumingEnumerable())
            {
                try
                {
                    a();
                }
                catch (Exception ex)
                {
                    Application.Current.RaiseUnhandledException();
                    Console.Error.WriteLine(ex);
                }
            }
        }
    }
}
