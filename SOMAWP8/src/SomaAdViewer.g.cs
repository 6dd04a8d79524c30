// What the XAML compiler makes from SomaAdViewer.xaml, written by hand.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Phone.Controls;

namespace SOMAWP8
{
    public partial class SomaAdViewer : UserControl
    {
        internal Grid LayoutRoot;
        internal WebBrowser webBrowserAdImage;
        internal Image imageAdImage;
        internal Rectangle rectangleForGestures;
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;

            this.Loaded += UserControl_Loaded;
            this.LayoutUpdated += UserControl_LayoutUpdated;

            LayoutRoot = new Grid { Name = "LayoutRoot" };
            webBrowserAdImage = new WebBrowser { Name = "webBrowserAdImage" };
            webBrowserAdImage.LoadCompleted += webBrowserAdImage_LoadCompleted;
            imageAdImage = new Image { Name = "imageAdImage" };
            rectangleForGestures = new Rectangle { Name = "rectangleForGestures", Fill = new SolidColorBrush(Colors.Transparent) };
            rectangleForGestures.MouseLeftButtonDown += rectangle_MouseLeftButtonDown;

            LayoutRoot.Children.Add(webBrowserAdImage);
            LayoutRoot.Children.Add(imageAdImage);
            LayoutRoot.Children.Add(rectangleForGestures);
            this.Content = LayoutRoot;
        }
    }
}
