// What the XAML compiler makes from AdViewer.xaml, written by hand.
using System.Windows;
using System.Windows.Controls;

namespace SOMAWP8
{
    public partial class AdViewer : UserControl
    {
        internal Grid LayoutRoot;
        internal Image imageInterstitialAdIMage;
        internal Button buttonCloseAd;
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;

            LayoutRoot = new Grid { Name = "LayoutRoot" };
            imageInterstitialAdIMage = new Image { Name = "imageInterstitialAdIMage" };
            buttonCloseAd = new Button { Name = "buttonCloseAd", Content = "X", HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };

            LayoutRoot.Children.Add(imageInterstitialAdIMage);
            LayoutRoot.Children.Add(buttonCloseAd);
            this.Content = LayoutRoot;
        }
    }
}
