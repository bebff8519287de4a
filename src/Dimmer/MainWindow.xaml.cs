/*
 * Sets up one topmost, click-through dimming window per screen from settings read out of a JSON
 * file beside the executable, and builds a tab of controls for each screen. The constructor loads
 * the settings, adds entries for unknown screens, saves, and copies the options into the
 * checkboxes. After that, every control change goes through ChangeScreen, Option_Click or
 * AutoRun_Click. Each of these changes the shared appSettings, reapplies it to the windows and
 * saves it. A window-procedure hook, attached once the main window's handle exists, refuses or
 * records moves. Errors go to the debug log and a message box, tagged with a short code naming the
 * method.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using IWshRuntimeLibrary;
using Forms = System.Windows.Forms;

namespace Dimmer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Makes MonitorFromPoint return the nearest monitor instead of null when the point lies on
        /// no monitor.
        /// </summary>
        const uint MONITOR_DEFAULTTONEAREST = 2;
        const int WM_SYSCOMMAND = 0x0112;
        /// <summary>
        /// Compared only after the low four bits of wParam are masked off, since Windows uses those
        /// bits internally.
        /// </summary>
        const int SC_MOVE = 0xF010;
        /// <summary>
        /// Sent once when a move or resize loop ends, so a drag saves Position once rather than at
        /// every step.
        /// </summary>
        const int WM_EXITSIZEMOVE = 0x0232;

        /// <summary>
        /// Kept beside the executable, so all users of one install share a single settings file.
        /// </summary>
        string settingsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json");
        JavaScriptSerializer serializer = new JavaScriptSerializer();
        /// <summary>
        /// Filled in by the constructor; every handler reads and changes this one instance, and
        /// SaveSettings writes all of it.
        /// </summary>
        AppSettings appSettings;

        [DllImport("user32.dll")]
        static extern IntPtr MonitorFromPoint(System.Drawing.Point pt, uint dwFlags);

        /// <summary>
        /// Returns an HRESULT instead of throwing; CreateScreen passes it to
        /// Marshal.ThrowExceptionForHR.
        /// </summary>
        [DllImport("shcore.dll")]
        static extern int GetDpiForMonitor(IntPtr hmonitor, MonitorDpiType dpiType, out uint dpiX, out uint dpiY);

        public MainWindow()
        {
            InitializeComponent();
            // App keeps no reference, and its overlays and the dimming windows would keep the
            // process (and its mutex) alive.
            Closed += (s, e) => Application.Current.Shutdown();
            try
            {
                appSettings = serializer.Deserialize<AppSettings>(JsonSettings.Load(settingsFile));
                Log("Settings as loaded:\n" + serializer.Serialize(appSettings).PrettifyJson());
                // Changed only in memory here; the SaveSettings call after the screen loop writes
                // it.
                appSettings.LastRun = DateTime.Now.ToString();

                // dimming windows - n screens, numbered as App numbers its overlays
                int idx = 0;
                // Ids follow the order of AllScreens, so a saved entry belongs to a position in
                // that order, not to a particular monitor.
                foreach (Forms.Screen screen in Forms.Screen.AllScreens)
                {
                    idx++;
                    // If the file holds two entries with the same Id, only the first is used.
                    ScreenSettings screenSettings = appSettings.Screens.FirstOrDefault(s => s.Id == idx);
                    if (screenSettings == null)
                    {
                        screenSettings = new ScreenSettings { Id = idx };
                        appSettings.Screens.Add(screenSettings);
                    }
                    CreateScreen(idx, screen, screenSettings);
                }
                // Saves at once so that LastRun and any newly added screen entries are written.
                SaveSettings();

                chkShowIds.IsChecked = appSettings.ShowIds;
                chkMovableWindow.IsChecked = appSettings.MovableWindow;
                chkStartMinimised.IsChecked = appSettings.StartMinimised;
                chkNonDimmableWindow.IsChecked = appSettings.NonDimmableWindow;
                chkAutoRun.IsChecked = appSettings.AutoRun.On;
                chkAllUsers.IsChecked = appSettings.AutoRun.AllUsers;
                tabMain.SelectedIndex = 0;

                if (appSettings.Position != null && appSettings.Position.Left.HasValue && appSettings.Position.Top.HasValue)
                {
                    Left = appSettings.Position.Left.Value;
                    Top = appSettings.Position.Top.Value;
                }
                if (appSettings.StartMinimised)
                    WindowState = WindowState.Minimized;
                // Attached on SourceInitialized because the HWND does not exist yet while the
                // constructor runs.
                SourceInitialized += (s, e) => HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
                // Runs after the screen loop because it walks Application.Current.Windows, which
                // by now includes the dimming windows.
                ApplyOptions();
            }
            catch (Exception ex)
            {
                ShowError("MW(MW)", ex);
            }

            Show();
            App.SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
        }

        /// <summary>
        /// Dimming window and tab of screen n: bounds converted from device pixels with that
        /// monitor's own DPI, click-through as App's overlays.
        /// </summary>
        void CreateScreen(int idx, Forms.Screen screen, ScreenSettings screenSettings)
        {
            uint dpiX, dpiY;
            // The per-monitor DPI turns device pixels into WPF units: a screen 1920 px wide at 144
            // DPI becomes 1920 × 96 / 144 = 1280 units.
            Marshal.ThrowExceptionForHR(GetDpiForMonitor(MonitorFromPoint(screen.Bounds.Location, MONITOR_DEFAULTTONEAREST), MonitorDpiType.Effective, out dpiX, out dpiY));
            Log($"Screen #{idx}: {screen.Bounds}, DPI {dpiX} x {dpiY}");

            Window window = new Window
            {
                Title = $"Dimmer #{idx}",
                Left = screen.Bounds.Left * 96.0 / dpiX,
                Top = screen.Bounds.Top * 96.0 / dpiY,
                Width = screen.Bounds.Width * 96.0 / dpiX,
                Height = screen.Bounds.Height * 96.0 / dpiY,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                AllowsTransparency = true,
                SnapsToDevicePixels = screenSettings.PixelSnapping,
                UseLayoutRounding = screenSettings.LayoutRounding
            };
            // Creates the HWND without showing the window, so its extended style is set before the
            // first Show.
            IntPtr wHandle = new WindowInteropHelper(window).EnsureHandle();
            // ORs in the layered and transparent bits while keeping the existing ones, so mouse
            // input passes through to the windows beneath.
            App.SetWindowLong(wHandle, App.GWL_EXSTYLE, (IntPtr)(App.GetWindowLong(wHandle, App.GWL_EXSTYLE) | App.WS_EX_LAYERED | App.WS_EX_TRANSPARENT));
            ApplyScreen(window, screenSettings);

            CheckBox chkOn = new CheckBox { Content = "On", IsChecked = screenSettings.On, Margin = new Thickness(3) };
            Slider sldDim = new Slider { Minimum = 0, Maximum = 100, Value = screenSettings.Dim, Margin = new Thickness(3) };
            TextBox txtTint = new TextBox { Text = screenSettings.Tint, Margin = new Thickness(3) };
            // Each lambda captures this screen's own window and settings entry, so a tab changes
            // only its own screen.
            chkOn.Click += (s, e) => ChangeScreen(window, screenSettings, () => screenSettings.On = chkOn.IsChecked == true);
            // ValueChanged fires at every step of a drag, and each step saves the file.
            sldDim.ValueChanged += (s, e) => ChangeScreen(window, screenSettings, () => screenSettings.Dim = sldDim.Value);
            txtTint.TextChanged += (s, e) =>
            {
                // Only six hex digits (RRGGBB) are a tint; text on its way to one changes nothing.
                int rgb;
                // The length check rejects short text such as "FF0". With AllowHexSpecifier,
                // TryParse accepts only hex digits, so "00FF00" passes and "0x00FF" fails.
                if (txtTint.Text.Length == 6 && int.TryParse(txtTint.Text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out rgb))
                    ChangeScreen(window, screenSettings, () => screenSettings.Tint = txtTint.Text);
            };

            StackPanel panel = new StackPanel { Margin = new Thickness(5) };
            panel.Children.Add(chkOn);
            panel.Children.Add(new TextBlock { Text = "Dim", Margin = new Thickness(3) });
            panel.Children.Add(sldDim);
            panel.Children.Add(new TextBlock { Text = "Tint (RRGGBB)", Margin = new Thickness(3) });
            panel.Children.Add(txtTint);
            // Inserting at idx - 1 puts the screen tabs, in order, ahead of the tabs already in
            // the control. That is why SelectedIndex 0 in the constructor selects screen 1.
            tabMain.Items.Insert(idx - 1, new TabItem { Header = idx.ToString(), Content = panel });
        }

        void ApplyScreen(Window window, ScreenSettings screenSettings)
        {
            // Tint is stored without the '#'. A stored value that does not parse as a colour
            // throws here, and the caller's catch shows the error.
            window.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#" + screenSettings.Tint));
            // Dim runs from 0 to 100 and becomes an opacity from 0 to 1; for example, Dim 40 gives
            // 0.4.
            window.Opacity = screenSettings.Dim / 100;
            if (screenSettings.On)
                window.Show();
            else
                window.Hide();
        }

        void ChangeScreen(Window window, ScreenSettings screenSettings, Action change)
        {
            try
            {
                // The setting is changed first, so if applying it fails, the new value stays in
                // memory.
                change();
                ApplyScreen(window, screenSettings);
                SaveSettings();
            }
            catch (Exception ex)
            {
                ShowError("MW(CS)", ex);
            }
        }

        void ApplyOptions()
        {
            // Topmost places the main window in the same band as the topmost dimming windows.
            Topmost = appSettings.NonDimmableWindow;
            SnapsToDevicePixels = appSettings.PixelSnapping;
            UseLayoutRounding = appSettings.LayoutRounding;

            // App's overlays hold the empty TextBlocks txbId1..n
            foreach (Window window in Application.Current.Windows)
            {
                foreach (TextBlock txb in window.FindVisualChildren<TextBlock>().Where(t => t.Name.StartsWith("txbId")))
                {
                    // The Id is the name's suffix: "txbId2" shows "2". Turning ShowIds off blanks
                    // the text again.
                    txb.Text = appSettings.ShowIds ? txb.Name.Substring("txbId".Length) : string.Empty;
                }
            }
        }

        private void Option_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // All four boxes are read again on each click, so one handler serves every option
                // checkbox.
                appSettings.ShowIds = chkShowIds.IsChecked == true;
                appSettings.MovableWindow = chkMovableWindow.IsChecked == true;
                appSettings.StartMinimised = chkStartMinimised.IsChecked == true;
                appSettings.NonDimmableWindow = chkNonDimmableWindow.IsChecked == true;
                ApplyOptions();
                SaveSettings();
            }
            catch (Exception ex)
            {
                ShowError("MW(OC)", ex);
            }
        }

        private void AutoRun_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                appSettings.AutoRun.On = chkAutoRun.IsChecked == true;
                appSettings.AutoRun.AllUsers = chkAllUsers.IsChecked == true;
                // Saved before the Mode check, so the choice is kept even when this code manages
                // no shortcut.
                SaveSettings();
                if (appSettings.AutoRun.Mode != "StartupFolder")
                    return;

                // Dimmer.lnk stands in the chosen Startup folder while On, and in no other.
                string userLink = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "Dimmer.lnk");
                string commonLink = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup), "Dimmer.lnk");
                string link = appSettings.AutoRun.AllUsers ? commonLink : userLink;
                if (appSettings.AutoRun.On)
                {
                    // Creates the WScript.Shell object late-bound from its ProgID and casts it to
                    // the interface declaring CreateShortcut.
                    IWshShell3 shell = (IWshShell3)Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
                    IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(link);
                    shortcut.TargetPath = Forms.Application.ExecutablePath;
                    shortcut.Description = "Dimmer";
                    shortcut.Save();
                }
                // Deleting a missing file does not throw. If the process may not write to the
                // common Startup folder, the catch shows the error.
                foreach (string file in new[] { userLink, commonLink })
                {
                    // Example: with On and AllUsers set, link is commonLink, so only userLink is
                    // deleted. With On cleared, both links are deleted.
                    if (file != link || !appSettings.AutoRun.On)
                        File.Delete(file);
                }
            }
            catch (Exception ex)
            {
                ShowError("MW(AR)", ex);
            }
        }

        /// <summary>
        /// While MovableWindow is off a move is refused; while it is on, where a move ends is
        /// saved as Position.
        /// </summary>
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Marking the move command handled swallows it, so the window cannot be dragged.
            if (msg == WM_SYSCOMMAND && ((int)wParam & 0xFFF0) == SC_MOVE && !appSettings.MovableWindow)
                handled = true;
            if (msg == WM_EXITSIZEMOVE && appSettings.MovableWindow)
            {
                // Left and Top are in WPF units, the same units the constructor restores them
                // into.
                appSettings.Position = new WindowPosition { Left = Left, Top = Top };
                SaveSettings();
            }
            // The return value is ignored by WPF; only handled decides whether the message goes on
            // to the default handling.
            return IntPtr.Zero;
        }

        void SaveSettings()
        {
            try
            {
                JsonSettings.Save(settingsFile, serializer.Serialize(appSettings));
            }
            catch (Exception ex)
            {
                // Errors are shown but not rethrown, so the caller carries on after a failed save.
                ShowError("MW(SS)", ex);
            }
        }

        void Log(string text)
        {
            // Each entry is a timestamp line, then the text, then App's separator.
            txtDebugLog.AppendText(DateTime.Now.ToString(App.DateTimeFormat) + "\n" + text + "\n" + App.DebugLogSep);
        }

        void ShowError(string code, Exception ex)
        {
            Log(code + "\n\n" + ex.Message);
            // DevMsgLine is added only to the message box, not to the log.
            MessageBox.Show(code + "\n\n" + ex.Message + App.DevMsgLine, "Dimmer");
        }
    }
}
