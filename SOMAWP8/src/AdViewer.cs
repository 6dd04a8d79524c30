using System.Windows.Controls;

namespace SOMAWP8
{
    /// <summary>
    /// The full-screen view of an interstitial ad: the ad image and a button that closes it.
    /// </summary>
    public partial class AdViewer : UserControl
    {
        public AdViewer()
        {
            InitializeComponent();
        }
    }
}
