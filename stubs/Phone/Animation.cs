// Stand-in for Silverlight's animations (System.Windows.Media.Animation): nothing is drawn, so
// Storyboard.Begin sets each animated property of its target to the animation's To at once.
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace System.Windows
{
    public sealed class PropertyPath
    {
        public PropertyPath(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan)
        {
            TimeSpan = timeSpan;
        }

        public TimeSpan TimeSpan { get; private set; }
    }
}

namespace System.Windows.Media.Animation
{
    public abstract class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }
    }

    public sealed class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
    }

    public sealed class Storyboard : Timeline
    {
        private static readonly ConditionalWeakTable<Timeline, DependencyObject> targets = new ConditionalWeakTable<Timeline, DependencyObject>();
        private static readonly ConditionalWeakTable<Timeline, PropertyPath> properties = new ConditionalWeakTable<Timeline, PropertyPath>();

        public Collection<Timeline> Children { get; } = new Collection<Timeline>();

        public static void SetTarget(Timeline element, DependencyObject value)
        {
            targets.AddOrUpdate(element, value);
        }

        public static void SetTargetProperty(Timeline element, PropertyPath path)
        {
            properties.AddOrUpdate(element, path);
        }

        public void Begin()
        {
            foreach (Timeline child in Children)
            {
                var animation = child as DoubleAnimation;
                DependencyObject target;
                PropertyPath path;
                // From and Duration are ignored, and the path is read as one public property name
                // on the target's type, unlike Silverlight, which runs the value toward To over
                // Duration and parses property paths.
                if (animation != null && animation.To.HasValue && targets.TryGetValue(child, out target) && properties.TryGetValue(child, out path))
                {
                    target.GetType().GetProperty(path.Path).SetValue(target, animation.To.Value);
                }
            }
        }
    }
}
