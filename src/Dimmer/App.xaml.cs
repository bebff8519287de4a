/*
 * Starts the app as a single instance and, before the main window exists, lays a click-through
 * overlay over each connected screen. A named mutex decides whether this process is the first, and
 * a second copy shows a message and shuts down. For every screen it shows a borderless,
 * transparent, top-most window that covers the screen bounds and holds a large white TextBlock. It
 * then adds layered and transparent flags to that window's extended style so mouse input passes
 * through. MainWindow is constructed only after all overlays exist. The static message strings are
 * reused by the settings and JSON code in their error dialogs.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using Forms = System.Windows.Forms;

namespace Dimmer
{
    public partial class App : Application
    {
        /// <summary>
        /// Holds the single-instance mutex for the life of the App object; initialOwned is true, so
        /// the first process owns it from creation.
        /// </summary>
        Mutex myMutex;
        public static string DefaultMsgTitle = "Dimmer";
        /// <summary>
        /// Appended to error dialogs in JsonExtensions and JsonSettings, after a short location
        /// code such as "JS(L)".
        /// </summary>
        public static string DevMsgLine = "\n\nPlease email the debug log (\"d\" tab) to the developer. Thanks.";
        public static string DebugLogSep = "========================\n\n";
        public static string DateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
        /// <summary>
        /// Index passed to GetWindowLong and SetWindowLong to read or write the extended window
        /// style.
        /// </summary>
        public const int GWL_EXSTYLE = (-20);
        public const int WS_EX_LAYERED = 0x00080000;
        public const int WS_EX_TRANSPARENT = 0x00000020;
        public const int WS_EX_TOPMOST = 0x00000008;
        public const int WS_EX_COMPOSITED = 0x02000000; // >= Windows XP


        [DllImport("user32.dll")]
        public static extern uint GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();

        [DllImport("kernel32.dll")]
        public static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);



        private void OnStartup(object sender, StartupEventArgs e)
        {
            var isOnlyInstance = false;
            // createdNew comes back false when a mutex named "Dimmer" already exists in another
            // process, and that is the only test for a second instance.
            myMutex = new Mutex(true, "Dimmer", out isOnlyInstance);
            if (isOnlyInstance == false)
            {
                MessageBox.Show("Another instance of Dimmer is already running!", "Dimmer");
                Current.Shutdown();
            }
            else
            {
                try
                {
                    // create non-dimmable windows - n screens
                    int idx = 0;
                    foreach (Forms.Screen screen in Forms.Screen.AllScreens)
                    {
                        // Incremented before use, so names and titles are 1-based: the first
                        // screen gets wndDimmer1 and "#1", the same numbering as the Ids
                        // SaveDefault writes.
                        idx++;
                        Window window = new Window
                        {
                            Name = "wndDimmer" + idx,

                            Title = $"#{idx}",
                            Left = screen.Bounds.Left,
                            Top = screen.Bounds.Top,
                            Width = screen.Bounds.Width,
                            Height = screen.Bounds.Height,
                            ShowInTaskbar = false,
                            Topmost = true,
                            WindowStyle = WindowStyle.None,
                            ResizeMode = ResizeMode.NoResize,
                            AllowsTransparency = true,
                            Background = Brushes.Transparent
                        };
                        TextBlock txb = new TextBlock
                        {
                            Name = "txbId" + idx,

                            Margin = new Thickness(35, 30, 0, 0),
                            LineHeight = 128,
                            LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
                            Width = 80,
                            Height = 120,
                            HorizontalAlignment = HorizontalAlignment.Left,
                            VerticalAlignment = VerticalAlignment.Top,
                            FontSize = 128,
                            FontWeight = FontWeights.Bold,
                            Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255))
                        };
                        window.Content = txb;
                        // Shown before the interop calls because the native handle read through
                        // WindowInteropHelper exists only once the window has been shown.
                        window.Show();

                        // https://stackoverflow.com/questions/1289262/wpf-placing-window-at-the-bottom-result-in-slight-offset
                        WindowInteropHelper helper = new WindowInteropHelper(window);
                        helper.Owner = GetDesktopWindow();

                        IntPtr wHandle = helper.Handle;
                        // Reads the current extended style and ORs in WS_EX_LAYERED and
                        // WS_EX_TRANSPARENT, keeping the existing bits; with both flags set, the
                        // overlay skips hit-testing and clicks reach the windows beneath.
                        SetWindowLong(wHandle, GWL_EXSTYLE, (IntPtr)(GetWindowLong(wHandle, GWL_EXSTYLE) | WS_EX_LAYERED | WS_EX_TRANSPARENT));
                    }

                    // create dimmable windows - n screens
                    new MainWindow();
                }
                catch (Exception ex)
                {
                    // Any failure while building the overlays or MainWindow lands here; the dialog
                    // carries the AP(OS) code, and this handler does not shut the process down.
                    MessageBox.Show("AP(OS)\n\n" + ex.Message + "\n\nPlease email this error and the debug log (\"d\" tab) to the developer. Thanks.", "Dimmer");
                }
            }
        }
    }
}
