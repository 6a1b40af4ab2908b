/*
 * Page for support messages; its constructor only loads the XAML.
 */
namespace VelraVel
{
    using System.Windows.Controls;

    public partial class MessagesPage : Page
    {
        public MessagesPage()
        {
            InitializeComponent();
        }
    }
}
