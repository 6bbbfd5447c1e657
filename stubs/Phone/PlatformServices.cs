// Part of the stand-in phone: what a platform gives Xamarin.Forms (Device.PlatformServices), for a
// phone that shows its pages as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class PlatformServices : IPlatformServices
    {
        readonly UiThread ui;
        readonly string dataFolder;
        readonly HashSet<Timer> timers = new HashSet<Timer>();

        public PlatformServices(UiThread ui, string dataFolder)
        {
            this.ui = ui;
            this.dataFolder = dataFolder;
        }

        public bool IsInvokeRequired
        {
            get { return !ui.IsCurrent; }
        }

        public OSAppTheme RequestedTheme
        {
            // Always Light, whereas a platform follows the device's light or dark setting.
            get { return OSAppTheme.Light; }
        }

        public string RuntimePlatform
        {
            // Device.RuntimePlatform always reads Android here, whereas a platform reports the
            // device it actually runs on.
            get { return Device.Android; }
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            ui.Invoke(action);
        }

        public Ticker CreateTicker()
        {
            return new StillTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Large: return 20;
                case NamedSize.Title: case NamedSize.Header: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            // Throws for every URI, whereas a Xamarin.Forms platform downloads the stream, so a
            // UriImageSource never loads here.
            throw new NotSupportedException("The phone fetches no pictures: " + uri);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new Storage(Path.Combine(dataFolder, "store"));
        }

        public void OpenUriAction(Uri uri)
        {
            Screen.Print("[opens " + uri + "]");
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => ui.Invoke(() =>
            {
                if (!callback())
                {
                    lock (timers) { timers.Remove(timer); }
                    timer.Dispose();
                }
            }), null, interval, interval);
            lock (timers) { timers.Add(timer); }
        }

        public void QuitApplication()
        {
            Environment.Exit(0);
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Always returns a zero size, whereas a platform measures the native control, so views
            // that rely on native measurement get no room in layout.
            return new SizeRequest(new Size(0, 0));
        }

        /// <summary>
        /// The app's own file store, in a folder of the phone's data folder.
        /// </summary>
        class Storage : IIsolatedStorageFile
        {
            readonly string root;

            public Storage(string root)
            {
                this.root = root;
            }

            string Full(string path)
            {
                return Path.Combine(root, path.TrimStart('/'));
            }

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path)
            {
                return Task.FromResult(Directory.Exists(Full(path)));
            }

            public Task<bool> GetFileExistsAsync(string path)
            {
                return Task.FromResult(File.Exists(Full(path)));
            }

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
            {
                return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            {
                return OpenFileAsync(path, mode, access, FileShare.Read);
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
            }
        }

        /// <summary>
        /// Animations do not run on a text screen.
        /// </summary>
        class StillTicker : Ticker
        {
            protected override void EnableTimer()
            {
            }

            protected override void DisableTimer()
            {
            }
        }
    }
}
