// Stand-in for the phone itself: starts the replacement server in this process, points the
// app's web traffic at it, starts the app as the phone does (App, Launching, the start or launch
// URI), and plays the person's part: taps, typing, keys, Back, answers to message boxes, time,
// network, toasts. ScreenText() is what the screen shows, as text. Used by Program.cs and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Primitives;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Notification;
using Microsoft.Phone.Shell;
using PhoneStub;
using ContextMenu = Microsoft.Phone.Controls.ContextMenu;
using MenuItem = Microsoft.Phone.Controls.MenuItem;

namespace PhoneHost
{
    public class Phone : IDisposable
    {
        public const string StartPage = "/Views/MainPage.xaml";
        static readonly List<Popup> openPopups = new List<Popup>();
        static ContextMenu openMenu;
        static bool watching;
        static readonly FieldInfo tapField = typeof(UIElement).GetField("Tap", BindingFlags.Instance | BindingFlags.NonPublic);
        bool ownsServer;
        int printed;

        /// <summary>Real-time cap for each wait until idle.</summary>
        public TimeSpan Cap = TimeSpan.FromSeconds(5);
        public VideoServer.Server Server { get; private set; }
        /// <summary>Exceptions that escaped the app's work (after Application.UnhandledException), oldest first.</summary>
        public readonly List<Exception> Errors = new List<Exception>();
        /// <summary>Everything the shell showed since the start (message boxes, toasts, launchers, tiles, hub items).</summary>
        public readonly List<string> Shown = new List<string>();
        /// <summary>False if the last wait ran out of time with work still in flight.</summary>
        public bool Idle { get; private set; }

        public PhoneApplicationFrame Frame { get { return (PhoneApplicationFrame)Application.Current.RootVisual; } }
        public PhoneApplicationPage Page { get { return Frame.Content as PhoneApplicationPage; } }
        public bool IsClosed { get { return Frame.IsClosed; } }

        public static Phone Start(string launchUri = null, int port = 0)
        {
            return Start(launchUri, VideoServer.Server.Start(port), true);
        }

        /// <summary>Starts the app against a server already running (the caller keeps and stops it).</summary>
        public static Phone Start(string launchUri, VideoServer.Server server)
        {
            return Start(launchUri, server, false);
        }

        static Phone Start(string launchUri, VideoServer.Server server, bool owns)
        {
            Phone phone = new Phone { Server = server, ownsServer = owns };
            UseServer(server);
            VideoServer.Server.Refusing = !DeviceNetworkInformation.IsNetworkAvailable;
            UiThread.Attach();
            Watch();
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (string folder in new[] { "Shared/Transfers", "Shared/ShellContent", "Shared/Media" }) store.CreateDirectory(folder);
            }
            new TalmeTra.App();
            phone.Frame.Closed += delegate { PhoneApplicationService.Current.RaiseClosing(); };
            phone.Do(delegate
            {
                PhoneApplicationService.Current.RaiseLaunching();
                phone.Frame.Launch(new Uri(string.IsNullOrEmpty(launchUri) ? StartPage : launchUri, UriKind.Relative));
            });
            return phone;
        }

        /// <summary>Points this process's web traffic at the server (proxy) and trusts its certificate (the phone's trust store).</summary>
        public static void UseServer(VideoServer.Server server)
        {
            Environment.SetEnvironmentVariable("http_proxy", server.ProxyUrl);
            Environment.SetEnvironmentVariable("https_proxy", server.ProxyUrl);
            HttpClient.DefaultProxy = new WebProxy(server.ProxyUrl);
            WebRequest.DefaultWebProxy = new WebProxy(server.ProxyUrl);
            string trusted = VideoServer.Server.Certificate.GetCertHashString();
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                errors == SslPolicyErrors.None || (certificate != null && certificate.GetCertHashString() == trusted);
        }

        // Keeps track of the open popups and context menu, wherever they were made.
        static void Watch()
        {
            if (watching) return;
            watching = true;
            PropertyMetadata popup = Popup.IsOpenProperty.GetMetadata(typeof(Popup));
            PropertyChangedCallback before = popup.PropertyChangedCallback;
            popup.PropertyChangedCallback = (d, e) =>
            {
                lock (openPopups) { openPopups.Remove((Popup)d); if ((bool)e.NewValue) openPopups.Add((Popup)d); }
                if (before != null) before(d, e);
            };
            PropertyMetadata menu = ContextMenu.IsOpenProperty.GetMetadata(typeof(ContextMenu));
            PropertyChangedCallback menuBefore = menu.PropertyChangedCallback;
            menu.PropertyChangedCallback = (d, e) =>
            {
                if ((bool)e.NewValue) openMenu = (ContextMenu)d; else if (openMenu == d) openMenu = null;
                if (menuBefore != null) menuBefore(d, e);
            };
        }

        public void Dispose()
        {
            if (ownsServer) Server.Stop();
        }

        // ---- running the app ----

        /// <summary>Runs <paramref name="input"/> on the UI thread as queued work, then waits until the app is idle.</summary>
        public void Do(Action input)
        {
            UiThread.Post(input);
            RunToIdle();
        }

        /// <summary>
        /// Runs the UI thread until nothing is queued or in flight, and the server has begun or ended no
        /// request for a short quiet spell (requests started off the UI thread, e.g. in a BackgroundWorker).
        /// </summary>
        public bool RunToIdle()
        {
            UiThread.Attach();
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            long seen = -1;
            for (int tries = 0; ; tries++)
            {
                try
                {
                    Idle = UiThread.RunUntilIdle(Cap);
                    long activity = Interlocked.Read(ref VideoServer.Server.Activity);
                    if (!Idle || (activity == seen && Volatile.Read(ref VideoServer.Server.InFlight) == 0) || watch.Elapsed > Cap)
                    {
                        break;
                    }
                    seen = activity;
                    Thread.Sleep(40);
                }
                catch (Exception e)
                {
                    Errors.Add(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
                    if (tries > 100) { Idle = false; break; }
                }
            }
            Shown.AddRange(Screen.TakeShown());
            return Idle;
        }

        /// <summary>Lets time pass on the phone's clock (timers, playback, animations), then waits until idle.</summary>
        public void Wait(double seconds)
        {
            TimeSpan end = UiThread.Now + TimeSpan.FromSeconds(seconds);
            for (int tries = 0; UiThread.Now < end && tries < 100; tries++)
            {
                try { UiThread.Pass(end - UiThread.Now, Cap); }
                catch (Exception e) { Errors.Add(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e); }
            }
            RunToIdle();
        }

        // ---- finding things ----

        /// <summary>
        /// The element named <paramref name="name"/>: on the page, in an open popup or context menu, or in a template
        /// instance; else "@k", the k-th unnamed list on the screen; else the first element shown whose text is <paramref name="name"/>.
        /// </summary>
        public FrameworkElement Find(string name)
        {
            FrameworkElement page = Page;
            FrameworkElement found = page == null ? null : page.FindName(name) as FrameworkElement;
            foreach (FrameworkElement root in Roots())
            {
                found = found ?? Search(root, name);
            }
            if (found != null) return found;
            Walk w = Draw();
            int k;
            if (name.StartsWith("@") && int.TryParse(name.Substring(1), out k)) return k >= 1 && k <= w.Lists.Count ? w.Lists[k - 1] : null;
            return w.Seen.OfType<FrameworkElement>().FirstOrDefault(e => Clip(Prop(e, "Text")) == name || Clip(Prop(e, "Content")) == name || Clip(Prop(e, "Header")) == name);
        }

        public T Find<T>(string name) where T : class
        {
            FrameworkElement e = Find(name);
            T t = e as T;
            if (t == null) throw new ArgumentException(e == null ? "no element named " + name : name + " is a " + e.GetType().Name + ", not a " + typeof(T).Name);
            return t;
        }

        IEnumerable<FrameworkElement> Roots()
        {
            List<FrameworkElement> roots = new List<FrameworkElement>();
            lock (openPopups) roots.AddRange(openPopups.Where(p => p.IsOpen));
            if (openMenu != null && openMenu.IsOpen) roots.Add(openMenu);
            if (Page != null) roots.Add(Page);
            return roots;
        }

        static FrameworkElement Search(DependencyObject root, string name)
        {
            FrameworkElement fe = root as FrameworkElement;
            if (fe != null && fe.Name == name) return fe;
            Pivot pivot = root as Pivot;   // of a pivot, only the selected item is on the screen
            DependencyObject shown = pivot == null ? null : pivot.ItemContainerGenerator.ContainerFromIndex(pivot.SelectedIndex);
            if (pivot != null) return shown == null ? null : Search(shown, name);
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                FrameworkElement found = Search(VisualTreeHelper.GetChild(root, i), name);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>The shown container of item <paramref name="index"/> of a list (for a LongListSelector: of its group view when open, else of its entries, group headers included).</summary>
        public FrameworkElement Container(string list, int index)
        {
            FrameworkElement e = Find<FrameworkElement>(list);
            ItemsControl items = ItemsOf(e);
            if (items == null) throw new ArgumentException(list + " is a " + e.GetType().Name + ", not a list");
            FrameworkElement container = items.ItemContainerGenerator.ContainerFromIndex(index) as FrameworkElement;
            if (container == null) throw new ArgumentException(list + " has no item " + index + " (" + items.Items.Count + " items)");
            return container;
        }

        static ItemsControl ItemsOf(FrameworkElement e)
        {
            if (e is UserControl) e = Descendants(e).OfType<ItemsControl>().FirstOrDefault() ?? e; // a control wrapping one list
            LongListSelector lls = e as LongListSelector;
            if (lls == null) return e as ItemsControl;
            ItemsControl groups = Children(lls).OfType<ItemsControl>().FirstOrDefault(c => c != lls.Presenter);
            return groups ?? lls.Presenter;
        }

        static List<DependencyObject> Children(DependencyObject e)
        {
            List<DependencyObject> all = new List<DependencyObject>();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(e); i++) all.Add(VisualTreeHelper.GetChild(e, i));
            return all;
        }

        static IEnumerable<UIElement> Descendants(UIElement root)
        {
            yield return root;
            foreach (UIElement child in Children(root).OfType<UIElement>())
            {
                if (child.Visibility == Visibility.Collapsed) continue;
                foreach (UIElement d in Descendants(child)) yield return d;
            }
        }

        // The element of an item that a finger on it reaches: the first one its template gives a
        // Tap handler (or a context menu, for a hold), else the template's root.
        static UIElement ItemTarget(FrameworkElement container, bool hold)
        {
            UIElement root = container is ContentControl && VisualTreeHelper.GetChildrenCount(container) > 0 ? (UIElement)VisualTreeHelper.GetChild(container, 0) : container;
            UIElement wired = Descendants(root).FirstOrDefault(e => hold ? ContextMenuService.GetContextMenu(e) != null : tapField.GetValue(e) != null);
            return wired ?? root;
        }

        UIElement Target(string name, int? index, bool hold = false)
        {
            if (index == null) return Find<UIElement>(name);
            return ItemTarget(Container(name, index.Value), hold);
        }

        static void Enabled(UIElement e, string what)
        {
            Control c = e as Control;
            // On a phone a finger on a disabled control does nothing; here the input throws
            // InvalidOperationException naming the control instead.
            if (c != null && !c.IsEnabled) throw new InvalidOperationException(what + " is disabled");
        }

        // ---- the person's inputs ----

        /// <summary>Taps an element by name, item i of a list, or the last toast shown ("toast").</summary>
        public void Tap(string name, int? index = null, string child = null)
        {
            UIElement target;
            if (index == null && name == "toast" && Find(name) == null && ToastPrompt.LastShown != null) target = ToastPrompt.LastShown;
            else if (child != null) target = Search(Container(name, index.Value), child) ?? throw new ArgumentException("item " + index + " of " + name + " has no " + child);
            else target = Target(name, index);
            Enabled(target, name);
            Do(target.RaiseTap);
        }

        public void Hold(string name, int? index = null)
        {
            UIElement target = Target(name, index, true);
            Do(target.RaiseHold);
        }

        /// <summary>Clicks item i of the open context menu.</summary>
        public void Menu(int index)
        {
            ContextMenu menu = openMenu;
            if (menu == null || !menu.IsOpen) throw new InvalidOperationException("no context menu is open");
            if (index < 0 || index >= menu.Items.Count) throw new ArgumentException("the menu has " + menu.Items.Count + " items");
            MenuItem item = menu.Items[index] as MenuItem;
            Do(item != null ? (Action)item.RaiseClick : ((UIElement)menu.ItemContainerGenerator.ContainerFromIndex(index)).RaiseTap);
        }

        /// <summary>Types into a TextBox (or PhoneTextBox) or PasswordBox, after tapping into it.</summary>
        public void Type(string name, string text)
        {
            FrameworkElement box = Find<FrameworkElement>(name);
            Enabled(box, name);
            // A phone's keyboard changes the text one character at a time, with a key event per
            // press; here GotFocus comes first, then the whole text is set in one assignment, with
            // no key events and no LostFocus afterwards.
            if (box is TextBox) Do(delegate { box.RaiseGotFocus(); ((TextBox)box).Text = text; });
            else if (box is PasswordBox) Do(delegate { box.RaiseGotFocus(); ((PasswordBox)box).Password = text; });
            else throw new ArgumentException(name + " is a " + box.GetType().Name + ", not a text box");
        }

        public void Press(string name, Key key)
        {
            UIElement e = Find<UIElement>(name);
            Do(delegate { e.RaiseKey(key); });
        }

        public void Enter(string name)
        {
            Press(name, System.Windows.Input.Key.Enter);
        }

        /// <summary>Checks a toggle; with an index, selects item i of a MultiselectList; on a MultiselectList alone, its selection mode.</summary>
        public void Check(string name, bool on, int? index = null)
        {
            FrameworkElement e = Find<FrameworkElement>(name);
            Enabled(e, name);
            // A finger would tap the item or the toggle; here IsSelected, IsChecked or
            // IsSelectionEnabled is assigned directly and no tap is raised.
            if (index != null) { MultiselectItem item = Container(name, index.Value) as MultiselectItem ?? throw new ArgumentException(name + " is not a MultiselectList"); Do(delegate { item.IsSelected = on; }); }
            else if (e is ToggleButton) Do(delegate { ((ToggleButton)e).IsChecked = on; });
            else if (e is MultiselectList) Do(delegate { ((MultiselectList)e).IsSelectionEnabled = on; });
            else throw new ArgumentException(name + " is a " + e.GetType().Name + ", not a check box");
        }

        /// <summary>Selects index i of a pivot, list or selector (a LoopingSelector moves i steps, negative = back); drags a slider to i.</summary>
        public void Select(string name, int index)
        {
            FrameworkElement e = Find<FrameworkElement>(name);
            Enabled(e, name);
            if (e is Pivot) Do(delegate { ((Pivot)e).SelectedIndex = index; });
            else if (e is Selector) Do(delegate { ((Selector)e).SelectedIndex = index; });
            else if (e is Slider) { Do(delegate { e.RaiseMouse(true); }); Do(delegate { ((Slider)e).Value = index; }); Do(delegate { e.RaiseMouse(false); }); }   // a drag: press, move, let go
            else if (e is MultiselectList) Check(name, true, index);
            else if (e is LongListSelector) { FrameworkElement c = Container(name, index); Do(delegate { if (c.DataContext is IEnumerable && !(c.DataContext is string)) ((LongListSelector)e).OpenGroupView(); else ((LongListSelector)e).SelectedItem = c.DataContext; }); }   // selecting a group header opens the group view
            else if (e is LoopingSelector)
            {
                ILoopingSelectorDataSource source = ((LoopingSelector)e).DataSource;
                Do(delegate
                {
                    object item = source.SelectedItem;
                    for (int i = 0; i < Math.Abs(index); i++) item = (index > 0 ? source.GetNext(item) : source.GetPrevious(item)) ?? item;
                    source.SelectedItem = item;
                });
            }
            else throw new ArgumentException(name + " is a " + e.GetType().Name + ", not a selector");
        }

        /// <summary>Scrolls a list (or scroll viewer) to its end and pulls past it.</summary>
        public void End(string name)
        {
            FrameworkElement e = Find<FrameworkElement>(name);
            if (e is LongListSelector) e = ((LongListSelector)e).Presenter;
            if (e is UserControl) e = ItemsOf(e) ?? e;
            if (e is ItemsControl) Do(((ItemsControl)e).RaiseScrolledToEnd);
            else if (e is ScrollViewer) Do(((ScrollViewer)e).RaiseScrolledToEnd);
            else throw new ArgumentException(name + " is a " + e.GetType().Name + ", not a list");
        }

        IApplicationBarMenuItem BarItem(IList list, int index, string what)
        {
            IApplicationBar bar = Page == null ? null : Page.ApplicationBar;
            if (bar == null || !bar.IsVisible) throw new InvalidOperationException("the page shows no application bar");
            if (index < 0 || index >= list.Count) throw new ArgumentException("the bar has " + list.Count + " " + what);
            return (IApplicationBarMenuItem)list[index];
        }

        public void Bar(int index)
        {
            IApplicationBarMenuItem item = BarItem(Page == null || Page.ApplicationBar == null ? new object[0] : Page.ApplicationBar.Buttons, index, "buttons");
            // On a phone a tap on a disabled bar button is ignored; here it throws.
            if (!item.IsEnabled) throw new InvalidOperationException("bar button " + index + " is disabled");
            Do(item.PerformClick);
        }

        public void BarMenu(int index)
        {
            IApplicationBarMenuItem item = BarItem(Page == null || Page.ApplicationBar == null ? new object[0] : Page.ApplicationBar.MenuItems, index, "menu items");
            if (!item.IsEnabled || !Page.ApplicationBar.IsMenuEnabled) throw new InvalidOperationException("bar menu item " + index + " is disabled");
            Do(item.PerformClick);
        }

        /// <summary>The hardware Back key; on the first page it closes the app (IsClosed).</summary>
        public void Back()
        {
            Do(Frame.PressBack);
        }

        /// <summary>The answer to the NEXT message box (OK/first button or Cancel/second); boxes take it when they are shown.</summary>
        public void Answer(bool ok)
        {
            // On a phone the person answers a box once it is on screen; here answers wait in a
            // queue ahead of time, and each box takes the oldest when it is shown.
            lock (Screen.Answers) Screen.Answers.Enqueue(ok);
        }

        /// <summary>Opens a URI as a launch from a tile, toast or hub item.</summary>
        public void Go(string uri)
        {
            Do(delegate { Frame.Launch(new Uri(uri, UriKind.Relative)); });
        }

        /// <summary>Delivers a push toast; returns how many open channels got it.</summary>
        public int Toast(string title, string message, string param)
        {
            int channels = 0;
            Do(delegate { channels = HttpNotificationChannel.DeliverToast(title, message, param); });
            return channels;
        }

        /// <summary>"wifi", "cell", "both" or "none".</summary>
        public void Net(string kind)
        {
            bool wifi = kind == "wifi" || kind == "both", cell = kind == "cell" || kind == "both";
            if (!wifi && !cell && kind != "none") throw new ArgumentException("net wifi|cell|both|none");
            VideoServer.Server.Refusing = !wifi && !cell;
            Do(delegate { DeviceNetworkInformation.SetNetwork(wifi, cell); });
        }

        public static List<ShellTile> Tiles()
        {
            return ShellTile.ActiveTiles.ToList();
        }

        public void Quit()
        {
            if (!IsClosed) Do(PhoneApplicationService.Current.RaiseClosing);
        }

        // ---- the screen as text ----

        // What the page, its popups and the open context menu show: the text, the elements drawn, the unnamed lists (@1, @2, ...).
        sealed class Walk
        {
            public StringBuilder S = new StringBuilder();
            public readonly HashSet<Popup> Drawn = new HashSet<Popup>();
            public readonly List<FrameworkElement> Lists = new List<FrameworkElement>();
            public readonly List<UIElement> Seen = new List<UIElement>();
        }

        Walk Draw()
        {
            Walk w = new Walk();
            PhoneApplicationPage page = Page;
            if (page == null) return w;
            Render(page.Content, 0, w);
            List<Popup> popups;
            lock (openPopups) popups = openPopups.Where(p => p.IsOpen && !w.Drawn.Contains(p)).ToList();
            foreach (Popup p in popups) Render(p, 0, w);
            ContextMenu menu = openMenu;
            if (menu != null && menu.IsOpen)
            {
                w.S.AppendLine("-- context menu (menu i) --");
                for (int i = 0; i < menu.Items.Count; i++)
                {
                    w.Seen.Add(menu.Items[i] as UIElement);
                    w.S.AppendLine("  [" + i + "] " + Clip(Convert.ToString((menu.Items[i] as HeaderedItemsControl)?.Header ?? menu.Items[i], CultureInfo.InvariantCulture)) + ((menu.Items[i] as Control)?.IsEnabled == false ? " (disabled)" : ""));
                }
            }
            return w;
        }

        /// <summary>The screen as text: page, element tree, popups, context menu, app bar, what the shell showed since the last call, errors.</summary>
        public string ScreenText()
        {
            StringBuilder s = new StringBuilder();
            PhoneApplicationPage page = Page;
            if (IsClosed) s.AppendLine("== the app has closed ==");
            else if (page == null) s.AppendLine("== (no page) ==");
            else
            {
                s.AppendLine("== " + page.GetType().Name + " (" + Frame.CurrentSource + ")" + (page.Title != null ? " \"" + Clip(page.Title) + "\"" : "") + " ==");
                s.Append(Draw().S);
                IApplicationBar bar = page.ApplicationBar;
                if (bar != null && bar.IsVisible && bar.Buttons.Count + bar.MenuItems.Count > 0)
                {
                    s.AppendLine("-- app bar --");
                    if (bar.Buttons.Count > 0) s.AppendLine("  " + string.Join("  ", bar.Buttons.Cast<IApplicationBarMenuItem>().Select((b, i) => "bar " + i + " \"" + b.Text + "\"" + (b.IsEnabled ? "" : " (disabled)"))));
                    if (bar.MenuItems.Count > 0) s.AppendLine("  " + string.Join("  ", bar.MenuItems.Cast<IApplicationBarMenuItem>().Select((b, i) => "barmenu " + i + " \"" + b.Text + "\"" + (b.IsEnabled && bar.IsMenuEnabled ? "" : " (disabled)"))));
                }
            }
            Shown.AddRange(Screen.TakeShown());
            if (printed < Shown.Count)
            {
                s.AppendLine("-- shown --");
                foreach (string item in Shown.Skip(printed)) s.AppendLine("  " + Clip(item, 300));
                printed = Shown.Count;
            }
            foreach (Exception e in Errors) s.AppendLine("! unhandled " + e.GetType().Name + ": " + e.Message + At(e));
            Errors.Clear();
            if (!Idle) s.AppendLine("(still busy: " + UiThread.OperationsInFlight + " operation(s) in flight)");
            return s.ToString();
        }

        static string At(Exception e)
        {
            string frame = (e.StackTrace ?? "").Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Contains("TalmeTra."));
            return frame == null ? "" : " (" + frame + ")";
        }

        static string Clip(object text, int max = 100)
        {
            string t = Convert.ToString(text, CultureInfo.InvariantCulture) ?? "";
            t = t.Replace("\r\n", "⏎").Replace('\n', '⏎').Replace('\r', '⏎').Trim();
            return t.Length > max ? t.Substring(0, max) + "…" : t;
        }

        static string Quote(object value)
        {
            if (value == null || value is UIElement) return null;
            if (value is string || value.GetType().IsPrimitive || value is decimal) return "\"" + Clip(value) + "\"";
            return null;
        }

        // One line for the element, or null when it shows nothing of its own.
        static string Describe(UIElement e)
        {
            List<string> parts = new List<string>();
            FrameworkElement fe = e as FrameworkElement;
            string name = fe != null && !string.IsNullOrEmpty(fe.Name) ? "#" + fe.Name : "";
            foreach (string property in new[] { "Title", "Header", "Text", "Content", "Message" })
            {
                object value = Prop(e, property);
                string q = Quote(value);
                if (q != null && (q != "\"\"" || e is TextBox)) parts.Add(property == "Text" || property == "Content" ? q : property.ToLowerInvariant() + "=" + q);
            }
            if (e is PhoneTextBox && string.IsNullOrEmpty(((PhoneTextBox)e).Text) && !string.IsNullOrEmpty(((PhoneTextBox)e).Hint)) parts.Add("hint=\"" + Clip(((PhoneTextBox)e).Hint) + "\"");
            if (e is PasswordBox) parts.Add(string.IsNullOrEmpty(((PasswordBox)e).Password) ? "\"\"" : "***");
            if (e is ToggleButton) parts.Add(((ToggleButton)e).IsChecked == true ? "[x]" : ((ToggleButton)e).IsChecked == false ? "[ ]" : "[-]");
            if (e is ListBoxItem && ((ListBoxItem)e).IsSelected || e is MultiselectItem && ((MultiselectItem)e).IsSelected) parts.Add("(selected)");
            if (e is MultiselectList && ((MultiselectList)e).IsSelectionEnabled) parts.Add("(selecting)");
            if (e is Selector && ((Selector)e).SelectedIndex >= 0) parts.Add("selected=" + ((Selector)e).SelectedIndex);
            RangeBase range = e as RangeBase;
            if (range != null) parts.Add(e is ProgressBar && ((ProgressBar)e).IsIndeterminate ? "(busy)" : "value=" + range.Value.ToString("0.##", CultureInfo.InvariantCulture) + "/" + range.Maximum.ToString("0.##", CultureInfo.InvariantCulture));
            MediaElement media = e as MediaElement;
            if (media != null) parts.Add(media.CurrentState + " " + media.Position.ToString(@"h\:mm\:ss") + " of " + (media.NaturalDuration.HasTimeSpan ? media.NaturalDuration.TimeSpan.ToString(@"h\:mm\:ss") : "?") + (media.Source != null ? " " + media.Source : "") + (media.IsMuted ? " muted" : "") + " " + media.Stretch);
            if (e is WebBrowser && ((WebBrowser)e).Source != null) parts.Add(((WebBrowser)e).Source.ToString());
            if (e is LoopingSelector && ((LoopingSelector)e).DataSource != null) parts.Add("selected=" + Quote(((LoopingSelector)e).DataSource.SelectedItem));
            if (e is Popup) parts.Add("(open)");
            if (e is Control && !((Control)e).IsEnabled) parts.Add("(disabled)");
            if ((e is Panel || e is Border) && tapField.GetValue(e) == null && ContextMenuService.GetContextMenu(e) == null) name = "";
            bool always = e is Control && !(e is ScrollViewer) && !(e is UserControl) && e.GetType() != typeof(ContentControl) || e is MediaElement || e is Popup;
            if (parts.Count == 0 && name == "" && !always) return null;
            return e.GetType().Name + name + (parts.Count > 0 ? " " + string.Join(" ", parts) : "");
        }

        static object Prop(object o, string name)
        {
            PropertyInfo p = o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(x => x.Name == name && x.GetIndexParameters().Length == 0);
            try { return p == null ? null : p.GetValue(o); }
            catch (Exception) { return null; }
        }

        static void Line(StringBuilder s, int depth, string text)
        {
            s.Append(' ', depth * 2).AppendLine(text);
        }

        static void Render(object o, int depth, Walk w)
        {
            UIElement e = o as UIElement;
            if (e == null || e.Visibility == Visibility.Collapsed || e is ScrollBar) return;
            if (e is Popup) { if (!((Popup)e).IsOpen) return; w.Drawn.Add((Popup)e); }
            w.Seen.Add(e);
            string line = Describe(e);
            ItemsControl items = e is LongListSelector ? ItemsOf((FrameworkElement)e) : e as ItemsControl;
            if (items != null && string.IsNullOrEmpty(((FrameworkElement)e).Name))
            {
                w.Lists.Add((FrameworkElement)e);
                line += " @" + w.Lists.Count;
            }
            if (line != null) Line(w.S, depth, line);
            int inner = line != null ? depth + 1 : depth;
            Pivot pivot = e as Pivot;
            if (pivot != null)
            {
                List<string> headers = new List<string>();
                for (int i = 0; i < pivot.Items.Count; i++)
                {
                    PivotItem item = pivot.ItemContainerGenerator.ContainerFromIndex(i) as PivotItem;
                    headers.Add("[" + i + "] " + Clip(item == null ? pivot.Items[i] : item.Header is TextBlock ? ((TextBlock)item.Header).Text : item.Header, 30) + (i == pivot.SelectedIndex ? "*" : ""));
                }
                Line(w.S, inner, "items: " + string.Join("  ", headers));
                PivotItem selected = pivot.ItemContainerGenerator.ContainerFromIndex(pivot.SelectedIndex) as PivotItem;
                if (selected != null) foreach (DependencyObject child in Children(selected)) Render(child, inner, w);
            }
            else if (items != null)
            {
                if (items.Items.Count == 0) Line(w.S, inner, "(no items)");
                StringBuilder outer = w.S;
                for (int i = 0; i < items.Items.Count; i++)
                {
                    UIElement container = items.ItemContainerGenerator.ContainerFromIndex(i) as UIElement;
                    if (container == null || container.Visibility == Visibility.Collapsed) continue;
                    w.S = new StringBuilder();
                    string own = Describe(container);
                    bool wrapper = container.GetType() == typeof(ContentControl) || container is ListBoxItem || container is MultiselectItem;
                    if (own != null && !wrapper) Render(container, 0, w);
                    else foreach (DependencyObject child in Children(container)) Render(child, 0, w);
                    if (wrapper && container is ContentControl && Quote(((ContentControl)container).Content) != null && Children(container).Count == 0) w.S.AppendLine(Quote(((ContentControl)container).Content));
                    string[] lines = w.S.ToString().TrimEnd().Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0).ToArray();
                    w.S = outer;
                    if (lines.Length == 0 && container is FrameworkElement) lines = new[] { "(" + ItemTarget((FrameworkElement)container, false).GetType().Name + ")" };
                    string mark = "[" + i + "]" + (own != null && own.Contains("(selected)") ? "*" : "");
                    if (lines.All(l => !l.TrimStart().StartsWith("[") && !l.Contains(" @")) && lines.Length <= 6) Line(w.S, inner, mark + " " + string.Join(" | ", lines.Select(l => l.Trim())));
                    else { Line(w.S, inner, mark); foreach (string l in lines) Line(w.S, inner + 1, l); }
                }
            }
            else
            {
                foreach (DependencyObject child in Children(e)) Render(child, inner, w);
            }
        }
    }
}
