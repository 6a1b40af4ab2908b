/*
 * When loaded, opens Url in the page's browser and stores HtmlAdvertId in the database as viewed.
 * Back returns to a new channels page.
 */
namespace VelraVel
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using ApiModel;

    /// <summary>
    /// Показывает html рекламу и запоминает, что она показана
    /// </summary>
    public partial class HtmlPage : Page
    {
        public string Url { get; set; }
        public int HtmlAdvertId { get; set; }

        public HtmlPage()
        {
            InitializeComponent();
        }

        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Url and HtmlAdvertId must be set before the page loads, because new Uri throws on a
            // null Url.
            _browser.Navigate(new Uri(Url));
            await (Application.Current as App).Context.Get<Database>().InsertOrReplaceAsync(new ViewedHtmlAdvert { Id = HtmlAdvertId });
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new ChannelsPage());
        }
    }
}
