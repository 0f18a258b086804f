using System.ComponentModel;
using System.Windows;

namespace QuaroZo;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // Closing the window only hides it to the tray; Exit in the tray menu sets IsExiting
        // before it closes the window, so that close goes through and the program ends.
        if (!App.IsExiting)
        {
            e.Cancel = true;
            App.HideCurrentWindowToTray();
        }

        base.OnClosing(e);
    }
}
