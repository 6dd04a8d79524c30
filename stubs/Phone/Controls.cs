// Stand-in for the phone's Silverlight element tree: elements keep the state the code sets
// (visibility, sizes, alignment, children, content) and raise the events the phone raises.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace System.Windows
{
    public enum Visibility
    {
        Visible = 0,
        Collapsed = 1
    }

    public enum HorizontalAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
        Stretch = 3
    }

    public enum VerticalAlignment
    {
        Top = 0,
        Center = 1,
        Bottom = 2,
        Stretch = 3
    }

    public class DependencyObject
    {
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
        public string Name { get; set; }
    }

    /// <summary>The running app: the host gives it its screen size and root visual.</summary>
    public class Application
    {
        public static Application Current { get; internal set; }

        public SilverlightHost Host { get; } = new SilverlightHost();
        public UIElement RootVisual { get; set; }
    }

    public sealed class SilverlightHost
    {
        public System.Windows.Interop.Content Content { get; } = new System.Windows.Interop.Content();
    }
}

namespace System.Windows.Interop
{
    public sealed class Content
    {
        public double ActualWidth { get; set; }
        public double ActualHeight { get; set; }
    }
}

namespace System.Windows.Controls
{
    public class UIElementCollection : Collection<UIElement>
    {
    }

    public class Panel : FrameworkElement
    {
        public UIElementCollection Children { get; } = new UIElementCollection();
    }

    public class Grid : Panel
    {
    }

    public class Control : FrameworkElement
    {
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationFrame : System.Windows.Controls.ContentControl
    {
    }

    public class PhoneApplicationPage : System.Windows.Controls.UserControl
    {
        public event EventHandler<CancelEventArgs> BackKeyPress;

        /// <summary>The phone's back key: handlers may cancel the navigation back.</summary>
        internal bool PressBackKey()
        {
            var args = new CancelEventArgs();
            EventHandler<CancelEventArgs> handler = BackKeyPress;
            if (handler != null)
            {
                handler(this, args);
            }
            return args.Cancel;
        }
    }
}

namespace System.Windows.Ink
{
    /// <summary>Ink strokes: nothing here draws ink; the type keeps the namespace for the files that import it.</summary>
    public sealed class Stroke
    {
    }
}
