// Stand-in for the phone SDK's System.Windows.Media.Animation: storyboards run straight to their end and raise Completed.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

namespace System.Windows.Media.Animation
{
    public abstract class Timeline : DependencyObject
    {
        public static readonly DependencyProperty TargetNameProperty =
            DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Timeline), new PropertyMetadata(null));
        public static readonly DependencyProperty TargetPropertyProperty =
            DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Timeline), new PropertyMetadata(null));

        /// <summary>
        /// This stub stores these timing settings but never reads them, so Begin ends every
        /// timeline at once and FillBehavior.Stop never reverts a value, whereas the SDK plays over
        /// time.
        /// </summary>
        public Duration Duration { get; set; }
        public TimeSpan? BeginTime { get; set; }
        public bool AutoReverse { get; set; }
        public RepeatBehavior RepeatBehavior { get; set; }
        public FillBehavior FillBehavior { get; set; }

        public event EventHandler Completed;

        internal DependencyObject Target;
        /// <summary>The element the timeline's XAML belongs to, for Storyboard.TargetName.</summary>
        internal FrameworkElement NameSource;

        internal void RaiseCompleted()
        {
            if (Completed != null)
            {
                Completed(this, EventArgs.Empty);
            }
        }

        /// <summary>Sets the animated property to its final value, where that is simple.</summary>
        internal virtual void Finish(DependencyObject inheritedTarget, string inheritedName, PropertyPath inheritedPath)
        {
        }

        internal DependencyObject ResolveTarget(DependencyObject inheritedTarget, string inheritedName)
        {
            if (Target != null)
            {
                return Target;
            }
            string name = (string)GetValue(TargetNameProperty) ?? inheritedName;
            if (name != null && NameSource != null)
            {
                return NameSource.FindName(name) as DependencyObject;
            }
            return inheritedTarget;
        }

        internal static void Apply(DependencyObject target, PropertyPath path, object value)
        {
            if (target == null || path == null || value == null || string.IsNullOrEmpty(path.Path))
            {
                return;
            }
            // This stub handles only one-step paths: "(UIElement.Opacity)" trims to
            // "UIElement.Opacity" and sets Opacity. A nested path such as
            // "(UIElement.RenderTransform).(CompositeTransform.TranslateX)" still holds a
            // parenthesis, finds no property and is skipped silently, unlike the SDK, which
            // animates it.
            string p = path.Path.Trim('(', ')');
            if (p.IndexOf('.') >= 0 && p.IndexOf('(') < 0)
            {
                string[] parts = p.Split('.');
                if (parts.Length == 2 && target.GetType().Name == parts[0])
                {
                    p = parts[1];
                }
                else if (parts.Length == 2 && (parts[0] == "UIElement" || parts[0] == "FrameworkElement"))
                {
                    p = parts[1];
                }
                else
                {
                    return;
                }
            }
            PropertyInfo info = target.GetType().GetProperty(p);
            if (info != null && info.CanWrite)
            {
                try
                {
                    info.SetValue(target, PhoneStub.XamlValues.Convert(value, info.PropertyType), null);
                }
                catch (Exception)
                {
                }
            }
        }
    }

    public enum FillBehavior
    {
        HoldEnd,
        Stop
    }

    public struct RepeatBehavior
    {
        public static RepeatBehavior Forever
        {
            get { return new RepeatBehavior(); }
        }
    }

    public sealed class TimelineCollection : List<Timeline>
    {
    }

    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        readonly TimelineCollection children = new TimelineCollection();

        public TimelineCollection Children
        {
            get { return children; }
        }

        public static void SetTarget(Timeline timeline, DependencyObject target)
        {
            timeline.Target = target;
        }

        public static void SetTargetName(Timeline element, string name)
        {
            element.SetValue(TargetNameProperty, name);
        }

        public static void SetTargetProperty(Timeline element, PropertyPath path)
        {
            element.SetValue(TargetPropertyProperty, path);
        }

        public static PropertyPath GetTargetProperty(Timeline element)
        {
            return (PropertyPath)element.GetValue(TargetPropertyProperty);
        }

        /// <summary>Runs to the end at once: final values are set, Completed is raised on the dispatcher.</summary>
        public void Begin()
        {
            Finish(null, null, null);
            Dispatcher.BeginInvoke(delegate
            {
                foreach (Timeline child in children)
                {
                    child.RaiseCompleted();
                }
                RaiseCompleted();
            });
        }

        /// <summary>
        /// The body is empty, so values set by Begin remain, whereas the SDK's Stop halts the
        /// storyboard and returns animated properties to their base values.
        /// </summary>
        public void Stop()
        {
        }

        public void Pause()
        {
        }

        public void Resume()
        {
        }

        internal override void Finish(DependencyObject inheritedTarget, string inheritedName, PropertyPath inheritedPath)
        {
            DependencyObject target = ResolveTarget(inheritedTarget, inheritedName);
            string name = (string)GetValue(TargetNameProperty) ?? inheritedName;
            PropertyPath path = GetTargetProperty(this) ?? inheritedPath;
            foreach (Timeline child in children)
            {
                if (child.NameSource == null)
                {
                    child.NameSource = NameSource;
                }
                child.Finish(target, name, path);
            }
        }
    }

    public sealed class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
        public double? By { get; set; }
        public IEasingFunction EasingFunction { get; set; }

        internal override void Finish(DependencyObject inheritedTarget, string inheritedName, PropertyPath inheritedPath)
        {
            // This stub applies only To, so an animation with only By or From leaves the property
            // as it was, while the SDK would end at base plus By or at the base value.
            if (To.HasValue)
            {
                Apply(ResolveTarget(inheritedTarget, inheritedName), Storyboard.GetTargetProperty(this) ?? inheritedPath, To.Value);
            }
        }
    }

    public sealed class DoubleKeyFrameCollection : List<DoubleKeyFrame>
    {
    }

    [ContentProperty("KeyFrames")]
    public sealed class DoubleAnimationUsingKeyFrames : Timeline
    {
        readonly DoubleKeyFrameCollection keyFrames = new DoubleKeyFrameCollection();

        public DoubleKeyFrameCollection KeyFrames
        {
            get { return keyFrames; }
        }

        internal override void Finish(DependencyObject inheritedTarget, string inheritedName, PropertyPath inheritedPath)
        {
            if (keyFrames.Count > 0)
            {
                Apply(ResolveTarget(inheritedTarget, inheritedName), Storyboard.GetTargetProperty(this) ?? inheritedPath, keyFrames[keyFrames.Count - 1].Value);
            }
        }
    }

    public abstract class DoubleKeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }
        public double Value { get; set; }
    }

    public class EasingDoubleKeyFrame : DoubleKeyFrame
    {
        public IEasingFunction EasingFunction { get; set; }
    }

    public sealed class LinearDoubleKeyFrame : DoubleKeyFrame
    {
    }

    public sealed class DiscreteDoubleKeyFrame : DoubleKeyFrame
    {
    }

    public sealed class ObjectKeyFrameCollection : List<ObjectKeyFrame>
    {
    }

    [ContentProperty("KeyFrames")]
    public sealed class ObjectAnimationUsingKeyFrames : Timeline
    {
        readonly ObjectKeyFrameCollection keyFrames = new ObjectKeyFrameCollection();

        public ObjectKeyFrameCollection KeyFrames
        {
            get { return keyFrames; }
        }

        internal override void Finish(DependencyObject inheritedTarget, string inheritedName, PropertyPath inheritedPath)
        {
            if (keyFrames.Count > 0)
            {
                Apply(ResolveTarget(inheritedTarget, inheritedName), Storyboard.GetTargetProperty(this) ?? inheritedPath, keyFrames[keyFrames.Count - 1].Value);
            }
        }
    }

    public abstract class ObjectKeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }
        public object Value { get; set; }
    }

    public sealed class DiscreteObjectKeyFrame : ObjectKeyFrame
    {
    }

    public struct KeyTime
    {
        public KeyTime(TimeSpan timeSpan)
            : this()
        {
            TimeSpan = timeSpan;
        }

        public TimeSpan TimeSpan { get; private set; }

        public static KeyTime FromTimeSpan(TimeSpan timeSpan)
        {
            return new KeyTime(timeSpan);
        }

        public static implicit operator KeyTime(TimeSpan timeSpan)
        {
            return new KeyTime(timeSpan);
        }
    }

    public interface IEasingFunction
    {
        double Ease(double normalizedTime);
    }

    public enum EasingMode
    {
        EaseOut,
        EaseIn,
        EaseInOut
    }

    public abstract class EasingFunctionBase : DependencyObject, IEasingFunction
    {
        public EasingMode EasingMode { get; set; }

        /// <summary>
        /// This stub returns the input unchanged whatever the subclass or EasingMode, unlike the
        /// SDK's easing functions, which bend the curve.
        /// </summary>
        public double Ease(double normalizedTime)
        {
            return normalizedTime;
        }
    }

    public class CubicEase : EasingFunctionBase
    {
    }

    public class QuadraticEase : EasingFunctionBase
    {
    }

    public class ExponentialEase : EasingFunctionBase
    {
        public double Exponent { get; set; }
    }
}
