// Stand-in for the phone's Silverlight element tree: elements keep the state the code sets
// (visibility, sizes, alignment, children, content, image source, popup state) and raise the
// events the phone raises: Loaded and then one LayoutUpdated when an element is put in a panel,
// MouseLeftButtonDown and Tap when the host taps it (PhoneHost.Tap), all on the UI thread.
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

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }

        public event System.Windows.Input.MouseButtonEventHandler MouseLeftButtonDown;
        public event EventHandler<System.Windows.Input.GestureEventArgs> Tap;

        /// <summary>A finger tap on the element: the button goes down, then the tap gesture.</summary>
        internal void RaiseTap()
        {
            System.Windows.Input.MouseButtonEventHandler down = MouseLeftButtonDown;
            if (down != null)
            {
                down(this, new System.Windows.Input.MouseButtonEventArgs());
            }
            EventHandler<System.Windows.Input.GestureEventArgs> tap = Tap;
            if (tap != null)
            {
                tap(this, new System.Windows.Input.GestureEventArgs());
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
        public string Name { get; set; }

        /// <summary>The app's resources, with the phone theme's (a dark theme) behind them.</summary>
        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public event RoutedEventHandler Loaded;
        public event EventHandler LayoutUpdated;

        internal void RaiseLoaded()
        {
            RoutedEventHandler loaded = Loaded;
            if (loaded != null)
            {
                loaded(this, new RoutedEventArgs());
            }
            EventHandler layoutUpdated = LayoutUpdated;
            if (layoutUpdated != null)
            {
                layoutUpdated(this, EventArgs.Empty);
            }
        }
    }

    public class ResourceDictionary : System.Collections.Generic.Dictionary<object, object>
    {
        private static readonly ResourceDictionary theme = new ResourceDictionary
        {
            { "PhoneBackgroundColor", System.Windows.Media.Color.FromArgb(255, 0, 0, 0) },
        };

        public new object this[object key]
        {
            get
            {
                object value;
                return TryGetValue(key, out value) || this == theme ? value : theme[key];
            }
            set
            {
                base[key] = value;
            }
        }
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
        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            var element = item as FrameworkElement;
            if (element != null)
            {
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(element.RaiseLoaded);
            }
        }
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

    public class Button : ContentControl
    {
    }

    public class Image : FrameworkElement
    {
        public System.Windows.Media.ImageSource Source { get; set; }
    }
}

namespace System.Windows.Controls.Primitives
{
    /// <summary>An open popup is shown over the page: the host reads it in PhoneHost.OpenPopups.</summary>
    public class Popup : FrameworkElement
    {
        private bool isOpen;

        public UIElement Child { get; set; }

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                isOpen = value;
                Stubs.Phone.PhoneHost.SetPopupOpen(this, value);
            }
        }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement
    {
        public System.Windows.Media.Brush Fill { get; set; }
    }
}

namespace System.Windows.Media
{
    public abstract class Brush : DependencyObject
    {
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public static class Colors
    {
        public static Color Transparent
        {
            get { return Color.FromArgb(0, 255, 255, 255); }
        }
    }
}

namespace System.Windows.Input
{
    public class MouseButtonEventArgs : RoutedEventArgs
    {
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class GestureEventArgs : RoutedEventArgs
    {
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
