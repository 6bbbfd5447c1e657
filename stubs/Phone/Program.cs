// The stand-in phone: hosts the app as a phone's platform project would, shows its pages as text
// on standard output and takes the user's taps as lines on standard input:
//   tap TEXT          a button, a list row that contains TEXT, a tab, or an alert's button
//   type LABEL=TEXT   the entry or editor with that label or placeholder
//   back              the phone's back button
//   quit
// Any other line only prints the page again.
// Settings come from the environment: CALRILIO_SERVER (the company server's address),
// CALRILIO_DATA (the phone's data folder) and CALRILIO_DEVICE (the device id); the device's own
// features (stubs/Essentials, stubs/Libraries) read CALRILIO_GPS, CALRILIO_DENY, CALRILIO_ASK,
// CALRILIO_NO_SMS and CALRILIO_PHOTO.
using System;
using System.IO;
using System.Linq;
using CALRILIO;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    /// <summary>
    /// An open alert or action sheet, waiting for the user's answer.
    /// </summary>
    public class Dialog
    {
        public string Title;
        public string Message;
        public string[] Buttons;
        public Action<string> Answer;
    }

    public class Program
    {
        public const string DefaultDevice = "DEV-0001";

        readonly UiThread ui;
        App app;
        Page shownPage;
        Dialog dialog;
        string printed;
        System.Threading.Timer screenTimer;

        Program(UiThread ui)
        {
            this.ui = ui;
        }

        public static void Main()
        {
            var ui = new UiThread();
            var phone = new Program(ui);
            ui.Crashed = Stop;
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Stop((Exception)e.ExceptionObject);
            ui.Invoke(phone.Start);

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                var input = line.Trim();
                ui.Invoke(() => phone.Input(input));
            }
            Environment.Exit(0);
        }

        static void Stop(Exception ex)
        {
            Screen.Print("*** The app stopped: " + ex);
            Environment.Exit(1);
        }

        /// <summary>
        /// Sets up the platform and the device services, then starts the app.
        /// </summary>
        void Start()
        {
            Init(ui);
            ui.AfterEach = Refresh;

            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
            {
                var buttons = args.Accept == null ? new[] { args.Cancel } : new[] { args.Accept, args.Cancel };
                dialog = new Dialog
                {
                    Title = args.Title,
                    Message = args.Message,
                    Buttons = buttons,
                    Answer = answer => args.SetResult(answer == args.Accept)
                };
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) =>
            {
                dialog = new Dialog
                {
                    Title = args.Title,
                    Buttons = args.Buttons.Concat(new[] { args.Destruction, args.Cancel }).Where(b => b != null).ToArray(),
                    Answer = answer => args.SetResult(answer)
                };
            });

            var server = Environment.GetEnvironmentVariable("CALRILIO_SERVER");
            if (!string.IsNullOrEmpty(server))
            {
                Constants.ServerUrl = server.TrimEnd('/');
            }

            app = new App();
            app.SendStart();
            // The screen is looked at ten times a second, for what the app changes off the UI thread.
            screenTimer = new System.Threading.Timer(_ => ui.Invoke(() => { }), null, 100, 100);
        }

        /// <summary>
        /// The platform of this phone, with its device services, for Xamarin.Forms.
        /// </summary>
        public static void Init(UiThread ui)
        {
            var data = Environment.GetEnvironmentVariable("CALRILIO_DATA");
            if (string.IsNullOrEmpty(data))
            {
                data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CALRILIO");
            }
            Device.PlatformServices = new PlatformServices(ui, data);
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            var device = Environment.GetEnvironmentVariable("CALRILIO_DEVICE");
            DependencyService.RegisterSingleton<IFileHelper>(new FileHelper(data, string.IsNullOrEmpty(device) ? DefaultDevice : device));
            DependencyService.RegisterSingleton<ITextToSpeech>(new TextToSpeech());
        }

        void Input(string line)
        {
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            bool done;
            switch (verb)
            {
                case "tap":
                    done = dialog != null ? Answer(rest) : Screen.Tap(app.MainPage, rest);
                    break;
                case "type":
                    var equals = rest.IndexOf('=');
                    done = dialog == null && equals > 0 && Screen.Type(app.MainPage, rest.Substring(0, equals), rest.Substring(equals + 1));
                    break;
                case "back":
                    if (dialog == null)
                    {
                        app.MainPage.SendBackButtonPressed();
                    }
                    done = dialog == null || Answer(dialog.Buttons.Last());
                    break;
                default:
                    done = false;
                    break;
            }
            if (!done)
            {
                Screen.Print("(nothing to " + line + ")");
            }
            printed = null;
        }

        bool Answer(string button)
        {
            var picked = dialog.Buttons.FirstOrDefault(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase));
            if (picked == null)
            {
                return false;
            }
            var answered = dialog;
            dialog = null;
            answered.Answer(picked);
            return true;
        }

        /// <summary>
        /// After each piece of UI work: the page that is now shown gets Appearing, the one it hides
        /// Disappearing; the screen is printed when it changed.
        /// </summary>
        void Refresh()
        {
            if (app?.MainPage == null)
            {
                return;
            }
            var page = Screen.Shown(app.MainPage);
            if (page != shownPage)
            {
                var hidden = shownPage;
                shownPage = page;
                for (Element e = page; e is Page p; e = e.Parent)
                {
                    p.IsPlatformEnabled = true;
                }
                hidden?.SendDisappearing();
                page.SendAppearing();
            }
            var screen = Screen.Render(app.MainPage, dialog);
            if (screen != printed)
            {
                printed = screen;
                Screen.Print(screen);
            }
        }
    }
}
