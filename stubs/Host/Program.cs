// Stand-in for the phone's user at the console: starts the app on the phone stand-in, prints each screen and reads
// one command a line from stdin (see "help"), until "quit" or the end of input.
using System.Globalization;
using System.Text.RegularExpressions;
using Host;

const string help = """
    commands (a "quoted text" is one argument; the last argument takes the rest of the line):
      type <entry> <text>         entry/editor by x:Name or placeholder
      enter <entry>               press the keyboard's action key (search bar: search)
      pick <picker> <item>        picker by x:Name or title
      date <name> <yyyy-MM-dd>    time <name> <HH:mm>
      tap <text>                  button, tappable label/image (text, x:Name, image file), toolbar item, tab
      row <n> | row <list> <n> | row <text>    tap a list row (index, or text it shows)
      refresh [list]              pull a list down to refresh
      check <name> on|off         check box / switch
      back                        hardware back button
      answer [choice]             answer the open dialog: button text or prompt text; no choice = cancel
      file <path>                 the next file pick returns this file
      scan <text>                 the scanner reads this QR code
      open <Page> [args...]       open ralvoria.Views.<Page> with constructor arguments
      offline | online | screen | help | quit
    """;

var phone = Phone.Start();
Console.WriteLine(phone.Screen());
for (string line; (line = Console.ReadLine()) != null;)
{
    var a = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToList();
    if (a.Count == 0) continue;
    string Rest(int from) => a.Count > from ? string.Join(" ", a.Skip(from)) : null;
    Console.WriteLine("> " + line);
    int toasts = phone.Toasts.Count, opened = phone.Opened.Count;
    try
    {
        switch (a[0].ToLowerInvariant())
        {
            case "type": phone.Type(a[1], Rest(2) ?? ""); break;
            case "enter": phone.Enter(Rest(1)); break;
            case "pick": phone.Pick(a[1], Rest(2)); break;
            case "date": phone.PickDate(a[1], DateTime.ParseExact(a[2], "yyyy-MM-dd", CultureInfo.InvariantCulture)); break;
            case "time": phone.PickTime(a[1], TimeSpan.ParseExact(a[2], "hh\\:mm", CultureInfo.InvariantCulture)); break;
            case "tap": phone.Tap(Rest(1)); break;
            case "row" when a.Count == 2 && int.TryParse(a[1], out var n): phone.TapRow(null, n); break;
            case "row" when a.Count == 3 && int.TryParse(a[2], out var n): phone.TapRow(a[1], n); break;
            case "row": phone.TapRow(Rest(1)); break;
            case "refresh": phone.Refresh(Rest(1)); break;
            case "check": phone.Check(string.Join(" ", a.Skip(1).SkipLast(1)), a[^1] == "on"); break;
            case "back": phone.Back(); break;
            case "answer": phone.Answer(Rest(1)); break;
            case "file": phone.ChooseFile(Rest(1)); break;
            case "scan": phone.Scan(Rest(1)); break;
            case "open": phone.Open(a[1], a.Skip(2).ToArray()); break;
            case "offline": phone.Online = false; break;
            case "online": phone.Online = true; break;
            case "screen": break;
            case "quit": return;
            default: Console.WriteLine(help); continue;
        }
    }
    catch (Exception e) when (e is PhoneException) { Console.WriteLine("! " + e.Message); continue; }
    catch (Exception e) { Console.WriteLine("! " + e); }
    foreach (var toast in phone.Toasts.Skip(toasts)) Console.WriteLine($"(toast: {toast})");
    foreach (var uri in phone.Opened.Skip(opened)) Console.WriteLine($"(opened: {uri})");
    Console.WriteLine(phone.Screen());
}
