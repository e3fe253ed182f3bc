// Stand-in plumbing of the phone SDK's XAML parser: builds element trees from the app's embedded .xaml at run time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace PhoneStub
{
    /// <summary>What a piece of XAML is built against: the x:Class object (event handlers), the name scope, the resources around it.</summary>
    internal sealed class XamlContext
    {
        public object Component;
        public Dictionary<string, object> Names = new Dictionary<string, object>();
        public FrameworkElement NameRoot;
        public List<object> Outer = new List<object>();
    }

    internal static class XamlLoader
    {
        const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        const string X = "http://schemas.microsoft.com/winfx/2006/xaml";

        static readonly string[] PresentationNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Data",
            "System.Windows.Input", "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging",
            "System.Windows.Navigation"
        };

        static readonly string[] ContentFallbacks = { "Content", "Children", "Items", "Child", "Buttons", "Text" };

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        // ---------------------------------------------------------------- resources and URIs

        /// <summary>Splits "/Asm;component/path" into the assembly and the resource path; a plain "/path" is the app's.</summary>
        static Assembly Locate(Uri uri, out string path)
        {
            string s = uri.OriginalString;
            int query = s.IndexOf('?');
            if (query >= 0)
            {
                s = s.Substring(0, query);
            }
            s = s.TrimStart('/');
            int component = s.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            string name = null;
            if (component >= 0)
            {
                name = s.Substring(0, component);
                path = s.Substring(component + ";component/".Length);
            }
            else
            {
                path = s;
            }
            if (name == null)
            {
                if (Application.Current != null && Application.Current.GetType().Assembly != typeof(XamlLoader).Assembly)
                {
                    return Application.Current.GetType().Assembly;
                }
                name = "TalmeTra";
            }
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (string.Equals(a.GetName().Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return a;
                }
            }
            try
            {
                return Assembly.Load(new AssemblyName(name));
            }
            catch (Exception)
            {
                return null;
            }
        }

        static Stream Open(Assembly assembly, string path)
        {
            if (assembly == null)
            {
                return null;
            }
            Stream stream = assembly.GetManifestResourceStream(path);
            if (stream != null)
            {
                return stream;
            }
            foreach (string name in assembly.GetManifestResourceNames())
            {
                if (string.Equals(name.Replace('\\', '/'), path, StringComparison.OrdinalIgnoreCase))
                {
                    return assembly.GetManifestResourceStream(name);
                }
            }
            return null;
        }

        public static Stream OpenResource(Uri uri)
        {
            string path;
            Assembly assembly = Locate(uri, out path);
            return Open(assembly, path);
        }

        public static IDictionary<string, string> ParseQuery(Uri uri)
        {
            Dictionary<string, string> query = new Dictionary<string, string>();
            string s = uri.OriginalString;
            int start = s.IndexOf('?');
            if (start < 0)
            {
                return query;
            }
            foreach (string pair in s.Substring(start + 1).Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? "" : pair.Substring(eq + 1);
                query[Uri.UnescapeDataString(key)] = Uri.UnescapeDataString(value);
            }
            return query;
        }

        /// <summary>Makes the page at <paramref name="uri"/>: the x:Class its XAML names, or a page class named like the file.</summary>
        public static Page CreatePage(Uri uri)
        {
            string path;
            Assembly assembly = Locate(uri, out path);
            Type type = null;
            Stream stream = Open(assembly, path);
            if (stream != null)
            {
                using (stream)
                {
                    XElement root = XDocument.Load(stream).Root;
                    XAttribute cls = root.Attribute(XName.Get("Class", X));
                    if (cls != null)
                    {
                        type = assembly.GetType(cls.Value) ?? FindType(cls.Value);
                    }
                }
            }
            if (type == null)
            {
                string name = Path.GetFileNameWithoutExtension(path);
                foreach (Assembly a in new Assembly[] { assembly, typeof(XamlLoader).Assembly })
                {
                    if (a == null)
                    {
                        continue;
                    }
                    foreach (Type t in a.GetTypes())
                    {
                        if (t.Name == name && typeof(Page).IsAssignableFrom(t))
                        {
                            type = t;
                        }
                    }
                }
            }
            if (type == null)
            {
                throw new InvalidOperationException("No page at " + uri.OriginalString);
            }
            try
            {
                return (Page)Activator.CreateInstance(type);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        static Type FindType(string fullName)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType(fullName);
                if (t != null)
                {
                    return t;
                }
            }
            return null;
        }

        // ---------------------------------------------------------------- loading

        public static void LoadComponent(object component, Uri uri)
        {
            Stream stream = OpenResource(uri);
            if (stream == null)
            {
                throw new IOException("XAML resource not found: " + uri.OriginalString);
            }
            XElement root;
            using (stream)
            {
                root = XDocument.Load(stream).Root;
            }
            XamlContext ctx = new XamlContext();
            ctx.Component = component;
            ctx.NameRoot = component as FrameworkElement;
            if (ctx.NameRoot != null)
            {
                ctx.NameRoot.NameScope = ctx.Names;
            }
            Apply(component, root, ctx, new List<object>());
        }

        public static FrameworkElement BuildTemplate(FrameworkTemplate template, object dataContext, bool setContext)
        {
            XamlContext ctx = new XamlContext();
            ctx.Component = template.Context.Component;
            ctx.Outer = template.Context.Outer;
            object built = Create(template.Xaml, ctx, new List<object>(ctx.Outer));
            FrameworkElement root = built as FrameworkElement;
            if (root != null)
            {
                root.NameScope = ctx.Names;
                if (setContext)
                {
                    root.DataContext = dataContext;
                }
            }
            return root;
        }

        static Type ResolveType(XName name)
        {
            string key = name.NamespaceName + "|" + name.LocalName;
            Type type;
            lock (types)
            {
                if (types.TryGetValue(key, out type))
                {
                    return type;
                }
            }
            if (name.NamespaceName == Presentation)
            {
                // Only these namespaces of that one assembly are searched, while the platform's
                // presentation namespace also covers others, such as System.Windows.Shapes.
                foreach (string ns in PresentationNamespaces)
                {
                    type = typeof(UIElement).Assembly.GetType(ns + "." + name.LocalName);
                    if (type != null)
                    {
                        break;
                    }
                }
            }
            else if (name.NamespaceName.StartsWith("clr-namespace:"))
            {
                // The assembly part after the semicolon is dropped, and the type is looked for
                // only among assemblies already loaded; the platform's parser loads the named
                // assembly.
                string ns = name.NamespaceName.Substring("clr-namespace:".Length);
                int semi = ns.IndexOf(';');
                if (semi >= 0)
                {
                    ns = ns.Substring(0, semi);
                }
                type = FindType(ns + "." + name.LocalName);
            }
            if (type != null)
            {
                lock (types)
                {
                    types[key] = type;
                }
            }
            return type;
        }

        static Type ResolveTypeName(string qualified, XElement scope)
        {
            int colon = qualified.IndexOf(':');
            XNamespace ns = colon < 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(qualified.Substring(0, colon));
            return ns == null ? null : ResolveType(ns + qualified.Substring(colon + 1));
        }

        static bool Ignored(XNamespace ns)
        {
            // Elements and attributes from any other namespace are skipped silently, whether or
            // not mc:Ignorable lists them; the platform's parser skips only ignorable namespaces
            // and fails on the others.
            return ns != Presentation && ns != X && !ns.NamespaceName.StartsWith("clr-namespace:");
        }

        static void Warn(string message)
        {
            Console.Error.WriteLine("XAML: " + message);
        }

        /// <summary>Creates the object an element stands for (a template keeps its XAML instead of building it).</summary>
        static object Create(XElement el, XamlContext ctx, List<object> stack)
        {
            if (el.Name.Namespace == X)
            {
                return el.Value;
            }
            Type type = ResolveType(el.Name);
            if (type == null)
            {
                // An unknown element only prints a warning and is left out in this stub, where the
                // platform's parser throws a XamlParseException.
                Warn("unknown element " + el.Name);
                return null;
            }
            object obj = Activator.CreateInstance(type);
            FrameworkTemplate template = obj as FrameworkTemplate;
            if (template != null)
            {
                foreach (XElement child in el.Elements())
                {
                    if (child.Name.LocalName.IndexOf('.') < 0)
                    {
                        template.Xaml = child;
                        break;
                    }
                }
                template.Context = new XamlContext();
                template.Context.Component = ctx.Component;
                template.Context.Outer = new List<object>(stack);
                return obj;
            }
            Timeline timeline = obj as Timeline;
            if (timeline != null)
            {
                timeline.NameSource = ctx.NameRoot;
            }
            if (ctx.NameRoot == null && obj is FrameworkElement)
            {
                ctx.NameRoot = (FrameworkElement)obj;
            }
            Apply(obj, el, ctx, stack);
            return obj;
        }

        /// <summary>Applies an element's attributes, property elements and content to <paramref name="obj"/>.</summary>
        static void Apply(object obj, XElement el, XamlContext ctx, List<object> stack)
        {
            stack.Add(obj);
            try
            {
                foreach (XAttribute a in el.Attributes())
                {
                    if (a.IsNamespaceDeclaration)
                    {
                        continue;
                    }
                    if (a.Name.Namespace == X)
                    {
                        if (a.Name.LocalName == "Name")
                        {
                            Name(obj, a.Value, ctx);
                        }
                        continue;
                    }
                    // a template binding passes on the templated control's value, which the stand-in's controls keep themselves
                    if ((a.Name.Namespace != XNamespace.None && Ignored(a.Name.Namespace)) || a.Value.StartsWith("{TemplateBinding"))
                    {
                        continue;
                    }
                    // A failing attribute only prints a warning and the load goes on; the
                    // platform's parser stops with a XamlParseException for an unknown property or
                    // a bad value.
                    try
                    {
                        Attribute(obj, el, a, ctx, stack);
                    }
                    catch (Exception e)
                    {
                        Warn(el.Name.LocalName + "." + a.Name.LocalName + "=\"" + a.Value + "\": " + e.Message);
                    }
                }
                List<object> content = new List<object>();
                foreach (XNode node in el.Nodes())
                {
                    XElement child = node as XElement;
                    if (child == null)
                    {
                        XText text = node as XText;
                        if (text != null && text.Value.Trim().Length > 0)
                        {
                            content.Add(text.Value.Trim());
                        }
                        continue;
                    }
                    if (Ignored(child.Name.Namespace))
                    {
                        continue;
                    }
                    if (child.Name.LocalName.IndexOf('.') >= 0)
                    {
                        PropertyElement(obj, child, ctx, stack);
                        continue;
                    }
                    if (obj is IDictionary)
                    {
                        AddResource((IDictionary)obj, child, ctx, stack);
                        continue;
                    }
                    object value = Create(child, ctx, stack);
                    if (value != null)
                    {
                        content.Add(value);
                    }
                }
                if (content.Count > 0)
                {
                    Content(obj, content, el, ctx, stack);
                }
            }
            finally
            {
                stack.RemoveAt(stack.Count - 1);
            }
        }

        static void Name(object obj, string name, XamlContext ctx)
        {
            ctx.Names[name] = obj;
            FrameworkElement fe = obj as FrameworkElement;
            if (fe != null)
            {
                fe.Name = name;
            }
            else if (obj is DependencyObject && XamlValues.HasMember(obj, "Name") && XamlValues.MemberType(obj, "Name") == typeof(string))
            {
                try
                {
                    XamlValues.SetMember(obj, "Name", name);
                }
                catch (Exception)
                {
                }
            }
        }

        static void Attribute(object obj, XElement el, XAttribute a, XamlContext ctx, List<object> stack)
        {
            string name = a.Name.LocalName;
            int dot = name.IndexOf('.');
            if (dot >= 0)
            {
                XNamespace ns = a.Name.Namespace == XNamespace.None ? el.GetDefaultNamespace() : a.Name.Namespace;
                Type owner = ResolveType(ns + name.Substring(0, dot));
                if (owner == null)
                {
                    throw new InvalidOperationException("unknown type " + name.Substring(0, dot));
                }
                object value = Value(a.Value, ctx, stack);
                if (owner.IsInstanceOfType(obj) && XamlValues.HasMember(obj, name.Substring(dot + 1)))
                {
                    Set(obj, name.Substring(dot + 1), value, el, ctx, stack);
                }
                else
                {
                    SetAttached(owner, name.Substring(dot + 1), obj, value);
                }
                return;
            }
            if (name == "Name")
            {
                Name(obj, a.Value, ctx);
                return;
            }
            EventInfo ev = obj.GetType().GetEvent(name);
            if (ev != null)
            {
                Wire(obj, ev, a.Value, ctx);
                return;
            }
            if (!XamlValues.HasMember(obj, name))
            {
                throw new InvalidOperationException(obj.GetType().Name + " has no property or event " + name);
            }
            if (XamlValues.MemberType(obj, name) == typeof(Type))
            {
                XamlValues.SetMember(obj, name, ResolveTypeName(a.Value, el));
                return;
            }
            Set(obj, name, Value(a.Value, ctx, stack), el, ctx, stack);
        }

        static void Set(object obj, string name, object value, XElement el, XamlContext ctx, List<object> stack)
        {
            Binding binding = value as Binding;
            if (binding != null)
            {
                DependencyObject target = obj as DependencyObject;
                if (target == null)
                {
                    return;
                }
                BindingExpression.Attach(binding, target, name, Mentor(obj, stack));
                return;
            }
            XamlValues.SetMember(obj, name, value);
        }

        static FrameworkElement Mentor(object obj, List<object> stack)
        {
            if (obj is FrameworkElement)
            {
                return (FrameworkElement)obj;
            }
            for (int i = stack.Count - 1; i >= 0; i--)
            {
                if (stack[i] is FrameworkElement)
                {
                    return (FrameworkElement)stack[i];
                }
            }
            return null;
        }

        static void SetAttached(Type owner, string name, object target, object value)
        {
            for (Type t = owner; t != null; t = t.BaseType)
            {
                MethodInfo setter = t.GetMethod("Set" + name, BindingFlags.Public | BindingFlags.Static);
                if (setter != null && setter.GetParameters().Length == 2)
                {
                    setter.Invoke(null, new object[] { target, XamlValues.Convert(value, setter.GetParameters()[1].ParameterType) });
                    return;
                }
            }
            DependencyProperty dp = DependencyProperty.Find(owner, name);
            if (dp != null && target is DependencyObject)
            {
                ((DependencyObject)target).SetValue(dp, XamlValues.Convert(value, dp.PropertyType));
                return;
            }
            throw new InvalidOperationException("no attached property " + owner.Name + "." + name);
        }

        /// <summary>Hooks the event to the x:Class object's method of that name.</summary>
        static void Wire(object obj, EventInfo ev, string handler, XamlContext ctx)
        {
            if (ctx.Component == null)
            {
                throw new InvalidOperationException("no x:Class object for handler " + handler);
            }
            for (Type t = ctx.Component.GetType(); t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != handler)
                    {
                        continue;
                    }
                    Delegate d = Delegate.CreateDelegate(ev.EventHandlerType, ctx.Component, m, false);
                    if (d != null)
                    {
                        ev.AddEventHandler(obj, d);
                        return;
                    }
                }
            }
            throw new MissingMethodException(ctx.Component.GetType().Name, handler);
        }

        static void PropertyElement(object obj, XElement child, XamlContext ctx, List<object> stack)
        {
            string local = child.Name.LocalName;
            int dot = local.IndexOf('.');
            Type owner = ResolveType(child.Name.Namespace + local.Substring(0, dot));
            string name = local.Substring(dot + 1);
            if (owner == null)
            {
                Warn("unknown type in " + local);
                return;
            }
            bool own = owner.IsInstanceOfType(obj) && XamlValues.HasMember(obj, name);
            if (own && typeof(ResourceDictionary).IsAssignableFrom(XamlValues.MemberType(obj, name)))
            {
                ResourceDictionary dictionary = (ResourceDictionary)XamlValues.GetMember(obj, name);
                stack.Add(dictionary);
                try
                {
                    foreach (XElement item in child.Elements())
                    {
                        AddResource(dictionary, item, ctx, stack);
                    }
                }
                finally
                {
                    stack.RemoveAt(stack.Count - 1);
                }
                return;
            }
            List<object> values = new List<object>();
            foreach (XNode node in child.Nodes())
            {
                XElement e = node as XElement;
                if (e != null && !Ignored(e.Name.Namespace))
                {
                    object value = Create(e, ctx, stack);
                    if (value != null)
                    {
                        values.Add(value);
                    }
                }
                else if (node is XText && ((XText)node).Value.Trim().Length > 0)
                {
                    values.Add(((XText)node).Value.Trim());
                }
            }
            try
            {
                if (own)
                {
                    Fill(obj, name, values, child, ctx, stack);
                    return;
                }
                MethodInfo getter = owner.GetMethod("Get" + name, BindingFlags.Public | BindingFlags.Static);
                if (getter != null && typeof(IList).IsAssignableFrom(getter.ReturnType))
                {
                    IList list = (IList)getter.Invoke(null, new object[] { obj });
                    foreach (object value in values)
                    {
                        list.Add(value);
                    }
                    return;
                }
                if (values.Count > 0)
                {
                    SetAttached(owner, name, obj, values[0]);
                }
            }
            catch (Exception e)
            {
                Warn(local + ": " + e.Message);
            }
        }

        /// <summary>Puts values into a property: added to a collection it holds, or set when it takes one value.</summary>
        static void Fill(object obj, string name, List<object> values, XElement el, XamlContext ctx, List<object> stack)
        {
            Type type = XamlValues.MemberType(obj, name);
            IList list = XamlValues.GetMember(obj, name) as IList;
            bool replaces = values.Count == 1 && values[0] is IList && type.IsInstanceOfType(values[0]);
            if (list != null && !(list is Array) && !replaces)
            {
                foreach (object value in values)
                {
                    list.Add(value);
                }
                return;
            }
            if (values.Count > 0)
            {
                Set(obj, name, values[0], el, ctx, stack);
            }
        }

        static void Content(object obj, List<object> content, XElement el, XamlContext ctx, List<object> stack)
        {
            IList own = obj as IList;
            if (own != null)
            {
                foreach (object value in content)
                {
                    own.Add(value);
                }
                return;
            }
            string property = null;
            for (Type t = obj.GetType(); t != null && property == null; t = t.BaseType)
            {
                object[] attributes = t.GetCustomAttributes(typeof(ContentPropertyAttribute), false);
                if (attributes.Length > 0)
                {
                    property = ((ContentPropertyAttribute)attributes[0]).Name;
                }
            }
            if (property == null)
            {
                // A type without a ContentProperty attribute still takes content here through the
                // first of these members it has, where the platform's parser would reject the
                // content.
                foreach (string candidate in ContentFallbacks)
                {
                    if (XamlValues.HasMember(obj, candidate))
                    {
                        property = candidate;
                        break;
                    }
                }
            }
            if (property == null)
            {
                Warn(obj.GetType().Name + " takes no content");
                return;
            }
            try
            {
                Fill(obj, property, content, el, ctx, stack);
            }
            catch (Exception e)
            {
                Warn(obj.GetType().Name + "." + property + ": " + e.Message);
            }
        }

        static void AddResource(IDictionary dictionary, XElement el, XamlContext ctx, List<object> stack)
        {
            object value = Create(el, ctx, stack);
            if (value == null)
            {
                return;
            }
            XAttribute key = el.Attribute(XName.Get("Key", X)) ?? el.Attribute(XName.Get("Name", X));
            object k = key != null ? key.Value : null;
            if (k == null && value is Style)
            {
                k = ((Style)value).TargetType;
            }
            if (k == null && value is ResourceDictionary && dictionary is ResourceDictionary)
            {
                ((ResourceDictionary)dictionary).MergedDictionaries.Add((ResourceDictionary)value);
                return;
            }
            if (k == null)
            {
                Warn(el.Name.LocalName + " in resources without x:Key");
                return;
            }
            // A repeated key silently replaces the earlier entry in this stub; the platform's
            // parser rejects a duplicate key in one dictionary.
            dictionary[k] = value;
        }

        // ---------------------------------------------------------------- markup extensions

        static object Value(string text, XamlContext ctx, List<object> stack)
        {
            if (text.StartsWith("{}"))
            {
                return text.Substring(2);
            }
            if (!text.StartsWith("{") || !text.EndsWith("}"))
            {
                return text;
            }
            string inner = text.Substring(1, text.Length - 2).Trim();
            int space = inner.IndexOfAny(new char[] { ' ', ',' });
            string kind = space < 0 ? inner : inner.Substring(0, space);
            string rest = space < 0 ? "" : inner.Substring(space + 1).Trim();
            switch (kind)
            {
                case "StaticResource":
                    return Resource(rest, ctx, stack);
                case "Binding":
                    return ParseBinding(rest, ctx, stack);
                case "x:Null":
                    return null;
                case "TemplateBinding":
                    return null;
                default:
                    // Any other extension throws, and Apply turns that into a warning with the
                    // property left unset.
                    throw new NotSupportedException("markup extension " + kind);
            }
        }

        static Binding ParseBinding(string text, XamlContext ctx, List<object> stack)
        {
            Binding binding = new Binding();
            foreach (string part in SplitTopLevel(text))
            {
                int eq = part.IndexOf('=');
                if (eq < 0)
                {
                    binding.Path = new PropertyPath(part);
                    continue;
                }
                string key = part.Substring(0, eq).Trim();
                string value = part.Substring(eq + 1).Trim();
                // Keys not listed below, such as RelativeSource, UpdateSourceTrigger or
                // ValidatesOnExceptions, are dropped without a warning, where the platform's
                // parser applies them to the binding.
                switch (key)
                {
                    case "Path":
                        binding.Path = new PropertyPath(value);
                        break;
                    case "Mode":
                        binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), value);
                        break;
                    case "Converter":
                        binding.Converter = (IValueConverter)Value(value, ctx, stack);
                        break;
                    case "ConverterParameter":
                        binding.ConverterParameter = Value(value.Trim('\''), ctx, stack);
                        break;
                    case "ElementName":
                        binding.ElementName = value;
                        break;
                    case "Source":
                        binding.Source = Value(value, ctx, stack);
                        break;
                    case "StringFormat":
                        binding.StringFormat = value.Trim('\'');
                        break;
                    case "FallbackValue":
                        binding.FallbackValue = Value(value.Trim('\''), ctx, stack);
                        break;
                    case "TargetNullValue":
                        binding.TargetNullValue = Value(value.Trim('\''), ctx, stack);
                        break;
                }
            }
            return binding;
        }

        static List<string> SplitTopLevel(string text)
        {
            List<string> parts = new List<string>();
            int depth = 0;
            bool quoted = false;
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\'')
                {
                    quoted = !quoted;
                }
                else if (!quoted && c == '{')
                {
                    depth++;
                }
                else if (!quoted && c == '}')
                {
                    depth--;
                }
                else if (!quoted && depth == 0 && c == ',')
                {
                    parts.Add(text.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            string last = text.Substring(start).Trim();
            if (last.Length > 0)
            {
                parts.Add(last);
            }
            return parts;
        }

        /// <summary>{StaticResource key}: the elements around, the page, the application, then the phone's theme.</summary>
        static object Resource(string key, XamlContext ctx, List<object> stack)
        {
            for (int i = stack.Count - 1; i >= 0; i--)
            {
                ResourceDictionary d = stack[i] as ResourceDictionary;
                FrameworkElement fe = stack[i] as FrameworkElement;
                if (d == null && fe != null && fe.HasResources)
                {
                    d = fe.Resources;
                }
                if (d != null && d.Contains(key))
                {
                    return d[key];
                }
            }
            FrameworkElement component = ctx.Component as FrameworkElement;
            if (component != null && component.HasResources && component.Resources.Contains(key))
            {
                return component.Resources[key];
            }
            if (Application.Current != null && Application.Current.Resources.Contains(key))
            {
                return Application.Current.Resources[key];
            }
            object theme = Theme.Get(key);
            if (theme == null)
            {
                throw new KeyNotFoundException("resource " + key);
            }
            return theme;
        }
    }
}
