/*
 * Page that shows the channel list, with a new ChannelsViewModel as its data.
 */
namespace VelraVel
{
    using System.Windows.Controls;

    public partial class ChannelsPage : Page
    {
        public ChannelsPage()
        {
            InitializeComponent();
            DataContext = new ChannelsViewModel();
        }
    }
}
