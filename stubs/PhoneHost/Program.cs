// Stand-in for the phone itself: the console through which a person or a script uses the app.
// `dotnet run --project stubs/PhoneHost [-- [--port N] [LAUNCH-URI]]`; commands on standard
// input, one a line; after each, the screen as text once the app is idle.
using System;
using System.Globalization;
using System.Text;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    static class Program
    {
        const string Help = @"commands (NAME = x:Name on the page, in a popup or in an open context menu; i = index as printed):
  tap NAME | tap NAME i [CHILD] | tap toast   tap an element, item i of a list (or its element CHILD), the last toast
  hold NAME [i]        tap and hold (opens a context menu)      menu i      click item i of the open context menu
  type NAME TEXT       type into a text or password box         enter NAME  press Enter in a box
  check NAME [i] | uncheck NAME [i]   a check box (i: an item of a multiselect list)
  select NAME i        pivot, list or selector (looping selector: i steps); a slider: drags it to i
  end NAME             scroll a list to its end (loads the next page)
  bar i | barmenu i    app-bar button i / menu item i          back        the Back key
  ok | cancel          answer the NEXT message box (boxes take their answer when shown; unanswered = OK)
  go URI               launch URI as a tile, toast or hub item would     tiles | tile i   list / open Start tiles
  toast TITLE|MESSAGE|PARAM    deliver a push toast         net wifi|cell|both|none   change the network
  wait SECONDS         let time pass (timers, playback)      screen      print the screen again
  help                 this list                             quit        close the app and exit";

        public static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            int port = 0;
            string launch = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i], CultureInfo.InvariantCulture);
                else launch = args[i];
            }
            Phone phone = Phone.Start(launch, port);
            Console.WriteLine("TalmeTra on the phone stand-in; server on " + phone.Server.ProxyUrl + "; type help for the commands");
            Console.Write(phone.ScreenText());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string rest = line.Substring(w[0].Length).Trim();
                try
                {
                    string note = Run(phone, w, rest);
                    if (note == "quit") break;
                    if (note != null) Console.WriteLine(note);
                    if (w[0] == "help" || w[0] == "tiles") continue;
                }
                catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is FormatException || e is IndexOutOfRangeException)
                {
                    Console.WriteLine("? " + e.Message);
                    continue;
                }
                Console.Write(phone.ScreenText());
                if (phone.IsClosed)
                {
                    Console.WriteLine("Back on the first page closed the app.");
                    phone.Dispose();
                    return 0;
                }
            }
            phone.Quit();
            Console.WriteLine("closed");
            phone.Dispose();
            return 0;
        }

        static int N(string[] w, int at)
        {
            if (w.Length <= at) throw new ArgumentException("'" + w[0] + "' needs more arguments; see help");
            return int.Parse(w[at], CultureInfo.InvariantCulture);
        }

        static string Name(string[] w)
        {
            if (w.Length < 2) throw new ArgumentException("'" + w[0] + "' needs a NAME; see help");
            return w[1];
        }

        static int? Index(string[] w)
        {
            return w.Length > 2 ? N(w, 2) : (int?)null;
        }

        static string Run(Phone phone, string[] w, string rest)
        {
            switch (w[0].ToLowerInvariant())
            {
                case "help": return Help;
                case "tap": phone.Tap(Name(w), Index(w), w.Length > 3 ? w[3] : null); break;
                case "hold": phone.Hold(Name(w), Index(w)); break;
                case "menu": phone.Menu(N(w, 1)); break;
                case "type": phone.Type(Name(w), rest.Substring(w[1].Length).Trim()); break;
                case "enter": phone.Enter(Name(w)); break;
                case "check": phone.Check(Name(w), true, Index(w)); break;
                case "uncheck": phone.Check(Name(w), false, Index(w)); break;
                case "select": phone.Select(Name(w), N(w, 2)); break;
                case "end": phone.End(Name(w)); break;
                case "bar": phone.Bar(N(w, 1)); break;
                case "barmenu": phone.BarMenu(N(w, 1)); break;
                case "back": phone.Back(); break;
                // Unlike a real Windows Phone message box, which waits for the user's tap, a box
                // here takes the answer set beforehand at the moment it appears. An ok or cancel
                // therefore has to come before the command that shows the box.
                case "ok":
                case "cancel":
                    bool shown = phone.Shown.Count > 0 && phone.Shown[phone.Shown.Count - 1].StartsWith("MessageBox");
                    phone.Answer(w[0] == "ok");
                    return "the NEXT message box will be answered " + (w[0] == "ok" ? "OK" : "Cancel") + (shown ? " (the box shown last took its answer when it appeared)" : "");
                case "go": phone.Go(rest); break;
                case "toast":
                    string[] t = rest.Split('|');
                    int got = phone.Toast(t[0], t.Length > 1 ? t[1] : null, t.Length > 2 ? t[2] : null);
                    return got == 0 ? "no push channel is open (push is off): the toast reaches nobody" : "toast delivered to " + got + " open channel(s)";
                case "net": phone.Net(Name(w)); break;
                case "wait": phone.Wait(double.Parse(Name(w), CultureInfo.InvariantCulture)); break;
                case "tiles":
                    StringBuilder s = new StringBuilder();
                    int i = 0;
                    foreach (ShellTile tile in Phone.Tiles())
                        s.AppendLine("  tile " + i++ + ": " + tile.NavigationUri + " \"" + tile.Data.Title + "\"" + (tile.Data.Count > 0 ? " count=" + tile.Data.Count : "") + (string.IsNullOrEmpty(tile.Data.BackContent) ? "" : " back=\"" + tile.Data.BackTitle + " " + tile.Data.BackContent + "\""));
                    return s.ToString().TrimEnd();
                case "tile":
                    string uri = Phone.Tiles()[N(w, 1)].NavigationUri.ToString();
                    phone.Go(uri == "/" ? Phone.StartPage : uri);
                    break;
                case "screen": phone.RunToIdle(); break;
                case "quit": return "quit";
                default: throw new ArgumentException("unknown command '" + w[0] + "'; type help");
            }
            return null;
        }
    }
}
