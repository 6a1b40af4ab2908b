/*
 * Main window. Collapsed maps minimizing to a bool; setting it to false restores Normal state, so
 * a maximized window comes back unmaximized.
 */
namespace VelraVel
{
    using System.Windows;
    using MahApps.Metro.Controls;

    public partial class MainWindow : MetroWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Окно свёрнуто
        /// </summary>
        public bool Collapsed
        {
            get { return WindowState == WindowState.Minimized; }
            set { WindowState = value ? WindowState.Minimized : WindowState.Normal; }
        }
    }
}
