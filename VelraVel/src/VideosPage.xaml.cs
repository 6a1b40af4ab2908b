/*
 * Code-behind of a WPF page whose constructor loads its XAML through InitializeComponent.
 */
namespace VelraVel
{
    using System.Windows.Controls;

    public partial class VideosPage : Page
    {
        public VideosPage()
        {
            InitializeComponent();
        }
    }
}
