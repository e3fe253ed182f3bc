// Stand-in for the phone SDK's System.Windows.VisualStateManager: state groups kept per element, GoToState raising the group's events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace System.Windows
{
    public class VisualStateManager : DependencyObject
    {
        public static readonly DependencyProperty VisualStateGroupsProperty =
            DependencyProperty.RegisterAttached("VisualStateGroups", typeof(IList), typeof(VisualStateManager), new PropertyMetadata(null));

        public static IList GetVisualStateGroups(FrameworkElement obj)
        {
            IList groups = (IList)obj.GetValue(VisualStateGroupsProperty);
            if (groups == null)
            {
                groups = new List<VisualStateGroup>();
                obj.SetValue(VisualStateGroupsProperty, groups);
            }
            return groups;
        }

        /// <summary>
        /// useTransitions is ignored and no VisualTransition is ever run. The library looks for
        /// groups on the control's template root; this stub tries the control itself, then each
        /// logical child, and the first group that holds the name wins.
        /// </summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            foreach (FrameworkElement candidate in Candidates(control))
            {
                foreach (VisualStateGroup group in GetVisualStateGroups(candidate))
                {
                    if (group.GoTo(stateName))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        static IEnumerable<FrameworkElement> Candidates(Control control)
        {
            yield return control;
            foreach (DependencyObject child in control.LogicalChildren)
            {
                FrameworkElement fe = child as FrameworkElement;
                if (fe != null)
                {
                    yield return fe;
                }
            }
        }
    }

    [ContentProperty("States")]
    public class VisualStateGroup : DependencyObject
    {
        readonly List<VisualState> states = new List<VisualState>();
        readonly List<VisualTransition> transitions = new List<VisualTransition>();

        public VisualStateGroup()
        {
        }

        internal VisualStateGroup(string name, params string[] stateNames)
        {
            Name = name;
            foreach (string s in stateNames)
            {
                states.Add(new VisualState { Name = s });
            }
            CurrentState = states[0];
        }

        public string Name { get; set; }

        public IList States
        {
            get { return states; }
        }

        public IList Transitions
        {
            get { return transitions; }
        }

        public VisualState CurrentState { get; private set; }

        public event EventHandler<VisualStateChangedEventArgs> CurrentStateChanging;
        public event EventHandler<VisualStateChangedEventArgs> CurrentStateChanged;

        /// <summary>Goes to the state named <paramref name="stateName"/> if this group has it; runs its storyboard.</summary>
        internal bool GoTo(string stateName)
        {
            VisualState state = states.Find(delegate(VisualState s) { return s.Name == stateName; });
            if (state == null)
            {
                return false;
            }
            // Going to the state the group is already in raises both events again and restarts the
            // storyboard here, where the library returns true at once without them.
            VisualStateChangedEventArgs e = new VisualStateChangedEventArgs(CurrentState, state);
            if (CurrentStateChanging != null)
            {
                CurrentStateChanging(this, e);
            }
            CurrentState = state;
            if (state.Storyboard != null)
            {
                state.Storyboard.Begin();
            }
            if (CurrentStateChanged != null)
            {
                CurrentStateChanged(this, e);
            }
            return true;
        }
    }

    [ContentProperty("Storyboard")]
    public sealed class VisualState : DependencyObject
    {
        public string Name { get; set; }
        public Storyboard Storyboard { get; set; }
    }

    public sealed class VisualTransition : DependencyObject
    {
        public string From { get; set; }
        public string To { get; set; }
        public Duration GeneratedDuration { get; set; }
        public Storyboard Storyboard { get; set; }
    }

    public sealed class VisualStateChangedEventArgs : EventArgs
    {
        internal VisualStateChangedEventArgs(VisualState oldState, VisualState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public VisualState OldState { get; private set; }
        public VisualState NewState { get; private set; }
        public Control Control { get; internal set; }
    }
}
