// Stand-in for the Android phone and its user: starts the app on the Forms platform stand-in, shows the current screen
// as text and takes the user's input, each input run on the UI thread until the app is idle.
using System.Globalization;
using System.Reflection;
using System.Text;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using ActionSheetArguments = Xamarin.Forms.Internals.ActionSheetArguments;
using AlertArguments = Xamarin.Forms.Internals.AlertArguments;
using PromptArguments = Xamarin.Forms.Internals.PromptArguments;
using ZXing.Net.Mobile.Forms;

namespace Host;

public sealed class PhoneException(string message) : Exception(message);

public sealed class Phone
{
    static Phone current;
    static readonly TimeSpan Patience = TimeSpan.FromSeconds(30);
    static readonly object ear = new(); // MessagingCenter holds its subscribers weakly: this one must live
    readonly UiThread ui = new();
    readonly List<object> dialogs = new(); // Alert/ActionSheet/PromptArguments; the last is on top
    List<Page> shown = new();

    public Application App { get; private set; }
    public List<string> Alerts { get; } = new();
    public List<Uri> Opened => Launcher.Opened;
    public List<string> Toasts => UserDialogs.Toasts;
    public bool Online
    {
        get => Connectivity.NetworkAccess == NetworkAccess.Internet;
        set => Connectivity.NetworkAccess = value ? NetworkAccess.Internet : NetworkAccess.None;
    }

    public static Phone Start()
    {
        if (current == null)
        {
            Device.PlatformServices = new Platform();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<Xamarin.Forms.Internals.ISystemResourcesProvider, SystemResources>();
            MessagingCenter.Subscribe<Page, AlertArguments>(ear, Page.AlertSignalName, (_, a) => current.Show(a));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(ear, Page.ActionSheetSignalName, (_, a) => current.Show(a));
            MessagingCenter.Subscribe<Page, PromptArguments>(ear, Page.PromptSignalName, (_, a) => current.Show(a));
        }
        else current.Run(() => { while (PopupNavigation.Instance.PopupStack.Count > 0) PopupNavigation.Instance.PopAsync(); }, pump: false);
        Preferences.Clear();
        Launcher.Opened.Clear();
        FilePicker.Next = null;
        Connectivity.NetworkAccess = NetworkAccess.Internet;
        UserDialogs.Toasts.Clear();
        UserDialogs.Busy = null;
        var phone = current = new Phone();
        Platform.Ui = phone.ui;
        phone.Run(() => { phone.App = new ralvoria.App(); phone.App.SendStart(); });
        return phone;
    }

    // ---- what is on the screen

    /// <summary>The current screen: the top popup, else the current page (modal, navigation stack, tab).</summary>
    public Page Page => PopupNavigation.Instance.PopupStack.LastOrDefault() ?? Chain().Last();

    /// <summary>The pending dialog (the one on top), or null.</summary>
    public string Dialog => dialogs.Count == 0 ? null : dialogs[^1] switch
    {
        AlertArguments a => $"alert {a.Title}: {a.Message} {Buttons(a.Accept, a.Cancel)}",
        ActionSheetArguments s => $"sheet {s.Title}: {Buttons(s.Buttons.Prepend(s.Destruction).Append(s.Cancel).ToArray())}",
        PromptArguments p => $"prompt {p.Title}: {p.Message} \"{p.Placeholder}\" {Buttons(p.Accept, p.Cancel)}",
        _ => null,
    };

    public string Screen()
    {
        var page = Page;
        var sb = new StringBuilder();
        var title = page is PopupPage ? page.Title : Chain().FirstOrDefault(p => p is not NavigationPage)?.Title;
        sb.AppendLine($"== {title} [{page.GetType().Name}] ==");
        foreach (var t in Bars().OfType<TabbedPage>())
            sb.AppendLine("tabs: " + string.Join(" | ", t.Children.Select(c => c == t.CurrentPage ? $"[{c.Title}]" : c.Title)));
        var tools = Bars().SelectMany(p => p.ToolbarItems).ToList();
        if (tools.Count > 0) sb.AppendLine("toolbar: " + Buttons(tools.Select(Caption).ToArray()));
        Write(sb, page is ContentPage c ? c.Content : page, "");
        if (UserDialogs.Busy != null) sb.AppendLine($"(loading: {UserDialogs.Busy})");
        if (Dialog != null) sb.AppendLine("--- " + Dialog);
        return sb.ToString();
    }

    void Write(StringBuilder sb, Element e, string indent)
    {
        if (e == null || e is VisualElement { IsVisible: false }) return;
        var line = Describe(e);
        if (line != null) sb.Append(indent).AppendLine(line);
        if (e is not ListView list) { foreach (var child in e.LogicalChildren) Write(sb, child, indent); return; }
        Write(sb, list.HeaderElement, indent + "  ");
        var rows = Rows(list);
        if (rows.Count == 0) sb.Append(indent).AppendLine("  (no rows)");
        for (var i = 0; i < rows.Count; i++) sb.Append(indent).AppendLine($"  {i}: {RowText(rows[i])}");
        Write(sb, list.FooterElement, indent + "  ");
    }

    string Describe(Element e) => e switch
    {
        Label l => (l.FormattedText?.ToString() ?? l.Text) is { Length: > 0 } text ? (Tappable(l) ? $"<{text}>" : text) : null,
        Button b => $"<{b.Text}>" + (b.IsEnabled ? "" : " (disabled)"),
        InputView i => $"[{Name(i)} \"{Placeholder(i)}\"] " + (i is Entry { IsPassword: true } ? new string('*', i.Text?.Length ?? 0) : i.Text),
        Picker p => $"[{Name(p)} \"{p.Title}\"] {(p.SelectedIndex >= 0 ? p.Items[p.SelectedIndex] : "")} of ({string.Join(" | ", p.Items)})",
        DatePicker d => $"[{Name(d)}] {d.Date:yyyy-MM-dd}",
        TimePicker t => $"[{Name(t)}] {t.Time:hh\\:mm}",
        CheckBox x => $"[{(x.IsChecked ? "x" : " ")}] {Name(x)}",
        Switch s => $"[{(s.IsToggled ? "x" : " ")}] {Name(s)}",
        ListView l => $"list {Name(l)}:",
        ActivityIndicator { IsRunning: true } => "(busy)",
        ZXingScannerView => "[scanner]",
        WebView w => $"[{Name(w)} web page] {(w.Source as UrlWebViewSource)?.Url}",
        View v when Tappable(v) => $"<{Name(v) ?? File(v)}>",
        _ => null,
    };

    string RowText(Cell cell)
    {
        if (cell is TextCell t) return string.Join(" | ", new[] { t.Text, t.Detail }.Where(s => !string.IsNullOrEmpty(s)));
        var sb = new StringBuilder();
        Write(sb, (cell as ViewCell)?.View, "");
        return sb.ToString().TrimEnd().Replace(Environment.NewLine, " | ");
    }

    static string Buttons(params string[] texts) => string.Join(" ", texts.Where(t => !string.IsNullOrEmpty(t)).Select(t => $"<{t}>"));
    static string Name(Element e) => e.StyleId;
    static string Placeholder(InputView i) => i switch { Entry e => e.Placeholder, Editor e => e.Placeholder, SearchBar s => s.Placeholder, _ => null };
    static string File(View v) => File((v as Image)?.Source);
    static string File(ImageSource i) => (i as FileImageSource)?.File;
    // A toolbar item's text, else its icon's name; "(blank)" for an item with neither.
    static string Caption(ToolbarItem i) => new[] { i.Text, Name(i), Path.GetFileNameWithoutExtension(File(i.IconImageSource)) }.FirstOrDefault(s => !string.IsNullOrEmpty(s)) ?? "(blank)";
    static bool Tappable(View v) => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
    static bool Same(string a, string b) => a != null && string.Equals(a.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
    static List<Cell> Rows(ListView l) { var items = ((ITemplatedItemsView<Cell>)l).TemplatedItems; return Enumerable.Range(0, items.Count).Select(i => items[i]).ToList(); }

    // The visible elements of the current screen (list rows excluded).
    IEnumerable<Element> Views() => Views(Page);
    static IEnumerable<Element> Views(Element e) => e is VisualElement { IsVisible: false } ? [] :
        (e is ListView l ? [l.HeaderElement, l.FooterElement] : e.LogicalChildren.ToArray()).Where(c => c != null).SelectMany(Views).Prepend(e);

    T Find<T>(string what, Func<T, string> key = null) where T : Element
    {
        var hits = Views().OfType<T>().Where(e => Same(what, Name(e)) || key != null && Same(what, key(e))).ToList();
        return hits.Count == 1 ? hits[0] : throw Fail($"{(hits.Count == 0 ? "No" : "More than one")} {typeof(T).Name} '{what}' on the screen.");
    }

    PhoneException Fail(string why) => new($"{why}\n{Screen()}");

    // ---- the user's input

    public void Type(string entry, string text)
    {
        var input = Find<InputView>(entry, Placeholder);
        if (input.IsReadOnly || !input.IsEnabled) throw Fail($"'{entry}' is read-only.");
        Input(() => input.Text = text);
    }

    /// <summary>Presses the keyboard's action key in an entry (Completed) or search bar (SearchButtonPressed).</summary>
    public void Enter(string entry)
    {
        var input = Find<InputView>(entry, Placeholder);
        Input(input switch
        {
            SearchBar s => s.OnSearchButtonPressed,
            Entry e => e.SendCompleted,
            _ => throw Fail($"'{entry}' has no action key."),
        });
    }

    public void Pick(string picker, string item)
    {
        var p = Find<Picker>(picker, x => x.Title);
        var index = p.Items.ToList().FindIndex(i => Same(item, i));
        if (index < 0) throw Fail($"'{item}' is not an item of picker '{picker}'.");
        Input(() => p.SelectedIndex = index);
    }

    public void PickDate(string name, DateTime date) { var d = Find<DatePicker>(name); Input(() => d.Date = date.Date); }
    public void PickTime(string name, TimeSpan time) { var t = Find<TimePicker>(name); Input(() => t.Time = time); }

    public void Check(string name, bool value)
    {
        var v = Find<View>(name);
        Input(v switch
        {
            CheckBox c => () => c.IsChecked = value,
            Switch s => () => s.IsToggled = value,
            _ => throw Fail($"'{name}' is not a check box."),
        });
    }

    /// <summary>Taps a button, a view with a tap gesture, a toolbar item or a tab.</summary>
    public void Tap(string text)
    {
        var targets = new List<(string[] keys, Action tap)>();
        foreach (var v in Views().OfType<View>())
        {
            if (v is Button b) targets.Add(([b.Text, Name(b)], b.SendClicked));
            foreach (var g in v.GestureRecognizers.OfType<TapGestureRecognizer>())
                targets.Add(([(v as Label)?.Text, Name(v), Name(g), File(v), Path.GetFileNameWithoutExtension(File(v) ?? "")], () => g.SendTapped(v)));
        }
        foreach (var i in Bars().SelectMany(p => p.ToolbarItems))
            targets.Add(([Caption(i), Name(i), File(i.IconImageSource)], ((IMenuItemController)i).Activate));
        foreach (var t in Bars().OfType<TabbedPage>())
            foreach (var c in t.Children) targets.Add(([c.Title], () => t.CurrentPage = c));
        var hits = targets.Where(x => x.keys.Any(k => Same(text, k))).ToList();
        if (hits.Count != 1) throw Fail($"{(hits.Count == 0 ? "Nothing" : "More than one thing")} to tap called '{text}'.");
        Input(hits[0].tap);
    }

    /// <summary>Taps row <paramref name="index"/> of list <paramref name="list"/> (null: the only list on the screen).</summary>
    public void TapRow(string list, int index)
    {
        var l = list == null ? OnlyList(_ => true) : Find<ListView>(list);
        if (index < 0 || index >= Rows(l).Count) throw Fail($"List '{Name(l)}' has no row {index}.");
        TapCell(l, index);
    }

    /// <summary>Taps the list row whose text is (else contains) <paramref name="rowText"/>.</summary>
    public void TapRow(string rowText)
    {
        var rows = Views().OfType<ListView>().SelectMany(l => Rows(l).Select((c, i) => (l, i, text: RowText(c)))).ToList();
        var hits = rows.Where(r => Same(rowText, r.text)).ToList();
        if (hits.Count == 0) hits = rows.Where(r => r.text.Contains(rowText, StringComparison.OrdinalIgnoreCase)).ToList();
        if (hits.Count != 1) throw Fail($"{(hits.Count == 0 ? "No" : "More than one")} row '{rowText}' on the screen.");
        TapCell(hits[0].l, hits[0].i);
    }

    void TapCell(ListView l, int index) { var cell = Rows(l)[index]; Input(() => l.NotifyRowTapped(index, cell)); }

    /// <summary>Pulls list <paramref name="list"/> (null: the only pull-to-refresh list) down to refresh it.</summary>
    public void Refresh(string list = null)
    {
        var l = list == null ? OnlyList(x => x.IsPullToRefreshEnabled) : Find<ListView>(list);
        Input(l.SendRefreshing);
    }

    ListView OnlyList(Func<ListView, bool> which)
    {
        var lists = Views().OfType<ListView>().Where(which).ToList();
        return lists.Count == 1 ? lists[0] : throw Fail($"{lists.Count} lists on the screen; name one.");
    }

    /// <summary>The hardware back button: closes the dialog, else the top popup, else the page handles it (pops).</summary>
    public void Back()
    {
        if (dialogs.Count > 0) { Answer(null); return; }
        Run(() =>
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0) PopupNavigation.Instance.PopAsync();
            else (App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage).SendBackButtonPressed();
        });
    }

    /// <summary>Answers the pending dialog: an alert's or action sheet's button text, a prompt's typed text; null cancels.</summary>
    public void Answer(string choice)
    {
        var d = dialogs.LastOrDefault() ?? throw Fail("No dialog is open.");
        Action answer = d switch
        {
            AlertArguments a when choice == null || Same(choice, a.Cancel) => () => a.SetResult(false),
            AlertArguments a when Same(choice, a.Accept) => () => a.SetResult(true),
            ActionSheetArguments s when choice == null => () => s.SetResult(null),
            ActionSheetArguments s when s.Buttons.Append(s.Destruction).Append(s.Cancel).FirstOrDefault(b => Same(choice, b)) is string b => () => s.SetResult(b),
            PromptArguments p => () => p.SetResult(choice),
            _ => throw Fail($"'{choice}' is not a choice of the dialog."),
        };
        dialogs.Remove(d);
        Run(answer);
    }

    /// <summary>The next file picker pick returns this file.</summary>
    public void ChooseFile(string path) => FilePicker.Next = new FileResult(Path.GetFullPath(path));

    /// <summary>The camera of the scanner view on the screen reads this QR code.</summary>
    public void Scan(string text)
    {
        var scanner = Views().OfType<ZXingScannerView>().FirstOrDefault() ?? throw Fail("No scanner on the screen.");
        Input(() => scanner.RaiseScanResult(new ZXing.Result(text, null, null, ZXing.BarcodeFormat.QR_CODE)));
    }

    /// <summary>Opens page ralvoria.Views.&lt;pageName&gt; (or ralvoria.&lt;pageName&gt;) with these constructor arguments.</summary>
    public void Open(string pageName, params string[] args)
    {
        var asm = typeof(ralvoria.App).Assembly;
        var type = asm.GetType("ralvoria.Views." + pageName) ?? asm.GetType("ralvoria." + pageName) ?? throw new PhoneException($"No page {pageName}.");
        var ctor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == args.Length)
            ?? throw new PhoneException($"{pageName} has no constructor with {args.Length} arguments.");
        var values = ctor.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
        Input(() =>
        {
            var page = (Page)ctor.Invoke(values);
            if (page is PopupPage popup) PopupNavigation.Instance.PushAsync(popup);
            else Chain().Last().Navigation.PushAsync(page);
        });
    }

    // ---- the UI thread

    void Show(object dialog)
    {
        dialogs.Add(dialog);
        if (dialog is AlertArguments a) Alerts.Add($"{a.Title}: {a.Message}");
    }

    void Input(Action input)
    {
        if (dialogs.Count > 0) throw Fail("A dialog is open; answer it first.");
        Run(input);
    }

    // Runs the input on the UI thread, then runs what it posts until the app is idle: nothing queued and no async void
    // handler running, except those waiting for the user to answer an open dialog.
    void Run(Action input, bool pump = true)
    {
        var caller = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(ui);
        try
        {
            if (!pump) { input(); return; }
            ui.Post(_ => input(), null);
            var deadline = DateTime.UtcNow + Patience;
            while (true)
            {
                Settle();
                if (ui.Empty && ui.Running <= dialogs.Count(Awaited)) return;
                var left = deadline - DateTime.UtcNow;
                if (!ui.RunOne(left > TimeSpan.Zero ? left : TimeSpan.Zero))
                    throw Fail($"The app is still busy after {Patience.TotalSeconds} s.");
            }
        }
        finally { SynchronizationContext.SetSynchronizationContext(caller); }
    }

    static readonly FieldInfo continuation = typeof(Task).GetField("m_continuationObject", BindingFlags.NonPublic | BindingFlags.Instance);

    static bool Awaited(object dialog)
    {
        var task = dialog switch { AlertArguments a => a.Result.Task, ActionSheetArguments s => s.Result.Task, PromptArguments p => (Task)p.Result.Task, _ => null };
        return continuation.GetValue(task) != null;
    }

    // What Forms' platform does after each piece of work: pages get a platform (so their alerts are sent), and pages
    // that came on or left the screen get Appearing/Disappearing (popups get theirs from the popup stack).
    void Settle()
    {
        if (App?.MainPage == null) return;
        var roots = App.MainPage.Navigation.ModalStack.Prepend(App.MainPage).Concat(PopupNavigation.Instance.PopupStack);
        foreach (var p in roots.SelectMany(Pages)) p.IsPlatformEnabled = true;
        var now = Chain();
        foreach (var p in shown.Except(now).Reverse()) p.SendDisappearing();
        foreach (var p in now.Except(shown)) p.SendAppearing();
        shown = now;
    }

    // The pages whose toolbar items are shown: a popup has none of the pages' under it.
    IEnumerable<Page> Bars() => Page is PopupPage p ? [p] : Chain();

    static IEnumerable<Page> Pages(Page p) => p.LogicalChildren.OfType<Page>().SelectMany(Pages).Prepend(p);

    // The pages on the screen under any popup, outermost first: the top modal page or the main page, then each
    // container's current page.
    List<Page> Chain()
    {
        var list = new List<Page>();
        for (var p = App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage; p != null; p = (p as IPageContainer<Page>)?.CurrentPage)
            list.Add(p);
        return list;
    }
}
