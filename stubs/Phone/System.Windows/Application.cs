// Stand-in for the phone SDK's System.Windows.Application and Deployment: the running app, its resources and XAML loading.
using System;
using System.IO;
using System.Reflection;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        static Application current;
        ResourceDictionary resources = new ResourceDictionary();
        UIElement rootVisual;
        readonly System.Collections.ArrayList lifetimeObjects = new System.Collections.ArrayList();

        public Application()
        {
            current = this;
        }

        public static Application Current
        {
            get { return current; }
        }

        public ResourceDictionary Resources
        {
            get { return resources; }
            set { resources = value; }
        }

        public UIElement RootVisual
        {
            get { return rootVisual; }
            set { rootVisual = value; }
        }

        public System.Collections.IList ApplicationLifetimeObjects
        {
            get { return lifetimeObjects; }
        }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            PhoneStub.XamlLoader.LoadComponent(component, resourceLocator);
        }

        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            Stream stream = PhoneStub.XamlLoader.OpenResource(uriResource);
            return stream == null ? null : new StreamResourceInfo(stream, null);
        }

        /// <summary>Gives an exception escaping the UI thread to UnhandledException; true if a handler marked it handled.</summary>
        internal static bool RaiseUnhandled(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            if (current == null || current.UnhandledException == null)
            {
                return false;
            }
            ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs(e, false);
            current.UnhandledException(current, args);
            return args.Handled;
        }
    }

    public class Deployment : DependencyObject
    {
        static readonly Deployment current = new Deployment();

        public static Deployment Current
        {
            get { return current; }
        }
    }
}
