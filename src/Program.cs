/*
 * Runs a time-limited WPF app. At startup it checks a per-user trial record. If the trial is still
 * open, it registers the app to launch at Windows sign-in, shows the main window with the hours
 * left, and adds a tray icon. Minimizing hides the window to the tray, and the tray menu or a
 * double-click restores it. Only the tray Exit item sets IsExiting, and once it is set, later hide
 * and restore calls do nothing.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Win32;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace QuaroZo;

public partial class App : Application
{
    private const string AppName = "MyApp Player Demo";
    private const int TrialDurationDays = 3;
    private const string StartupRegistryPath = @"Software\Microsoft\Windows\CurrentVersion\Run";

    private NotifyIcon? _trayIcon;
    private MainWindow? _mainWindow;

    internal static bool IsExiting { get; private set; }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        try
        {
            // The trial check runs before any window or tray icon exists, so a failed check ends
            // the process with only the message box shown.
            if (!TryStartTrial(out var remaining))
            {
                MessageBox.Show(
                    "This three-day MyApp Player demo has expired. All playback and app controls are locked." + "\n\n" +
                    "Please install the full version to continue.",
                    AppName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);

                Shutdown();
                return;
            }

            // Each successful start rewrites the Run value to the current executable path plus
            // --tray, so a launch at sign-in goes straight to the tray.
            EnableWindowsStartup();

            _mainWindow = new MainWindow();
            MainWindow = _mainWindow;
            CreateTrayIcon(_mainWindow);

            _mainWindow.StateChanged += MainWindow_StateChanged;
            _mainWindow.Show();
            // The hours are rounded up, so 1.2 hours left shows as 2.
            _mainWindow.Title = $"{AppName} — {Math.Ceiling(remaining.TotalHours):0} hours remaining";

            if (e.Args.Any(arg => string.Equals(arg, "--tray", StringComparison.OrdinalIgnoreCase)))
            {
                // ApplicationIdle defers the hide until pending dispatcher work, including the
                // first show, has run.
                Dispatcher.BeginInvoke(new Action(HideToTray), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                "The demo could not start." + "\n\n" + ex.Message,
                AppName,
                MessageBoxButton.OK,
                MessageBoxImage.Warning);

            Shutdown();
        }
    }

    private void EnableWindowsStartup()
    {
        var executable = Environment.ProcessPath;
        if (string.IsNullOrWhiteSpace(executable))
            return;

        using var key = Registry.CurrentUser.CreateSubKey(StartupRegistryPath);
        key.SetValue(AppName, $"\"{executable}\" --tray", RegistryValueKind.String);
    }

    private void CreateTrayIcon(MainWindow window)
    {
        var menu = new ContextMenuStrip();
        var openItem = new ToolStripMenuItem("Open MyApp Player");
        var exitItem = new ToolStripMenuItem("Exit MyApp Player");

        openItem.Click += (_, _) => RestoreFromTray();
        exitItem.Click += (_, _) => ExitApplication();

        menu.Items.Add(openItem);
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add(exitItem);

        // If extraction returns null, the generic application icon is used instead.
        var icon = Icon.ExtractAssociatedIcon(Environment.ProcessPath ?? Process.GetCurrentProcess().MainModule?.FileName ?? string.Empty);
        _trayIcon = new NotifyIcon
        {
            Icon = icon ?? SystemIcons.Application,
            Text = AppName,
            ContextMenuStrip = menu,
            Visible = true
        };

        _trayIcon.DoubleClick += (_, _) => RestoreFromTray();
    }

    private void MainWindow_StateChanged(object? sender, EventArgs e)
    {
        if (_mainWindow?.WindowState == WindowState.Minimized)
            HideToTray();
    }

    /// <summary>
    /// Gives callers without an App reference a way to hide the window; it does nothing when
    /// Current is not this App.
    /// </summary>
    internal static void HideCurrentWindowToTray()
    {
        if (Current is App app)
            app.HideToTray();
    }

    private void HideToTray()
    {
        if (_mainWindow is null || IsExiting)
            return;

        // Turning off the taskbar button along with Hide leaves the tray icon as the only way
        // back. RestoreFromTray also resets WindowState, because the window was minimized when it
        // was hidden.
        _mainWindow.ShowInTaskbar = false;
        _mainWindow.Hide();
    }

    private void RestoreFromTray()
    {
        if (_mainWindow is null || IsExiting)
            return;

        _mainWindow.Show();
        _mainWindow.ShowInTaskbar = true;
        _mainWindow.WindowState = WindowState.Normal;
        _mainWindow.Activate();
    }

    private void ExitApplication()
    {
        // Set first so that any hide or restore request raised while the window closes is ignored.
        IsExiting = true;

        if (_trayIcon is not null)
        {
            _trayIcon.Visible = false;
            _trayIcon.Dispose();
            _trayIcon = null;
        }

        _mainWindow?.Close();
        Shutdown();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // After ExitApplication the field is already null, so this only disposes on other shutdown
        // paths.
        _trayIcon?.Dispose();
        base.OnExit(e);
    }

    /// <summary>
    /// Returns false when the clock ran backwards or three days have passed since the first
    /// recorded run. For example, first run at noon on day 0 gives an expiry at noon on day 3, so a
    /// start at 18:00 on day 2 leaves 18 hours.
    /// </summary>
    private static bool TryStartTrial(out TimeSpan remaining)
    {
        var localData = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            AppName);

        var statePath = Path.Combine(localData, "trial-state.json");
        var currentUtc = DateTime.UtcNow;

        TrialState state;
        try
        {
            state = File.Exists(statePath)
                ? JsonSerializer.Deserialize<TrialState>(File.ReadAllText(statePath)) ?? new TrialState(currentUtc, currentUtc)
                : new TrialState(currentUtc, currentUtc);
        }
        catch
        {
            // A file that cannot be read or parsed starts a fresh trial from now, just like a
            // missing one.
            state = new TrialState(currentUtc, currentUtc);
        }

        // Detect a backwards system clock. The five-minute allowance covers normal DST or
        // small clock/time-zone corrections without hiding deliberate rollback attempts.
        if (currentUtc < state.LastRunUtc.AddMinutes(-5))
        {
            // For example, a last run at 10:00 and a clock showing 09:54 fails, since 09:54 is
            // before 09:55. The state file is left unchanged.
            remaining = TimeSpan.Zero;
            return false;
        }

        var expiryUtc = state.FirstRunUtc.AddDays(TrialDurationDays);
        remaining = expiryUtc - currentUtc;
        if (remaining <= TimeSpan.Zero)
            return false;

        // State is saved only on success, and the with-copy keeps FirstRunUtc, so only the first
        // start fixes the expiry time.
        Directory.CreateDirectory(localData);
        var updated = state with { LastRunUtc = currentUtc };
        File.WriteAllText(statePath, JsonSerializer.Serialize(updated));
        return true;
    }

    private sealed record TrialState(DateTime FirstRunUtc, DateTime LastRunUtc);
}
