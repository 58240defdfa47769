// Part of the stand-in for the phone (not a real device): the user's commands, one a line.
//   type NAME [TEXT]        set the text of an Entry/Editor/SearchBar (no TEXT: clear it);
//                           NAME may be LIST:N:NAME for an entry in row N of a CollectionView
//   enter NAME              the keyboard's Enter/Done key in an Entry/Editor (Completed)
//   tap NAME-or-TEXT        a button (x:Name or text), else the element with that name/text and the
//                           nearest tap gesture up its parents; the page first, then the menu
//   check NAME / uncheck NAME   a CheckBox (or RadioButton, by name or text)
//   pick NAME TEXT          choose TEXT in a Picker
//   date NAME yyyy-MM-dd    set a DatePicker
//   search NAME TEXT        type TEXT in a SearchBar and press its search key
//   item LIST N [BUTTON]    tap row N (1-based) of a CollectionView, or the button / swipe item BUTTON in it
//   scroll LIST             scroll a CollectionView to its end (remaining-items threshold reached)
//   map LAT LONG            tap the map at that point
//   menu                    open or close the flyout menu
//   back                    the phone's back button
//   yes / no                answer the open two-button alert
//   wait MS                 let MS milliseconds pass
//   restart                 close the app and start it again (the phone's secure storage is kept)
//   offline / online        switch the phone's network
//   look NAME-or-TEXT       print one element's details (colours, enabled, visible) as a LOOK line
//   screen                  print the screen
using System.Globalization;
using System.Reflection;
using MapControl = Microsoft.Maui.Controls.Maps.Map;

namespace SelbeZo.Host;

public sealed partial class Phone
{
    sealed class CommandError : Exception
    {
        public CommandError(string message) : base(message) { }
    }

    /// <summary>Runs one command.</summary>
    void Execute(string line)
    {
        var (verb, rest) = Split(line);
        verb = verb.ToLowerInvariant();
        try
        {
            switch (verb)
            {
                case "screen":
                    return;
                case "wait":
                    if (!int.TryParse(rest, NumberStyles.Integer, CultureInfo.InvariantCulture, out var ms) || ms < 0)
                        throw new CommandError("wait needs milliseconds");
                    Thread.Sleep(ms);
                    return;
                case "yes":
                case "no":
                    if (!AnswerAlert(verb == "yes"))
                        throw new CommandError("no alert is open");
                    return;
                case "restart":
                    Restart();
                    return;
                case "offline":
                    PhoneEssentials.Connectivity.Online = false;
                    return;
                case "online":
                    PhoneEssentials.Connectivity.Online = true;
                    return;
            }
            var s = _session ?? throw new CommandError("the app is not running");
            s.Ui.Invoke(() => ExecuteOnUi(s, verb, rest), MaxWaitMs);
        }
        catch (CommandError e)
        {
            Print("?? " + e.Message);
        }
        catch (TimeoutException e)
        {
            Print("?? " + e.Message);
        }
    }

    static (string, string) Split(string text)
    {
        text = text.Trim();
        int i = text.IndexOf(' ');
        return i < 0 ? (text, "") : (text[..i], text[(i + 1)..].Trim());
    }

    void ExecuteOnUi(Session s, string verb, string rest)
    {
        try
        {
            Action command = verb switch
            {
                "type" => () => Type(s, rest),
                "enter" => () => Enter(s, rest),
                "tap" => () => Tap(s, rest),
                "check" => () => Check(s, rest, true),
                "uncheck" => () => Check(s, rest, false),
                "pick" => () => Pick(s, rest),
                "date" => () => Date(s, rest),
                "search" => () => Search(s, rest),
                "item" => () => Item(s, rest),
                "scroll" => () => Scroll(s, rest),
                "map" => () => TapMap(s, rest),
                "menu" => () => Menu(s),
                "back" => () => Back(s),
                "look" => () => Look(s, rest),
                _ => throw new CommandError("unknown command '" + verb + "'"),
            };
            command();
        }
        catch (CommandError e)
        {
            Print("?? " + e.Message);
        }
        catch (Exception e)
        {
            // Thrown by the app's own handler: on a device the app would crash here.
            OnUnhandled(e);
        }
    }

    // ---- finding elements ----

    /// <summary>A visible element by x:Name, or LIST:N:NAME inside row N of a CollectionView.</summary>
    T FindNamed<T>(Session s, ScreenModel model, string name) where T : Element
    {
        var parts = name.Split(':');
        if (parts.Length == 3)
        {
            var (list, row) = FindRow(s, model, parts[0], parts[1]);
            var inRow = model.Hits.Where(h => h.List == list && h.Row == row && NameOf(h.Element) == parts[2]).Select(h => h.Element).ToList();
            return inRow.OfType<T>().FirstOrDefault()
                ?? throw new CommandError(inRow.Count > 0 ? $"'{name}' is a {inRow[0].GetType().Name}" : $"no element '{parts[2]}' in row {row} of {parts[0]}");
        }
        var hits = Ordered(model).Where(h => NameOf(h.Element) == name).Select(h => h.Element).ToList();
        if (hits.OfType<T>().FirstOrDefault() is { } found)
            return found;
        if (hits.Count > 0)
            throw new CommandError($"'{name}' is a {hits[0].GetType().Name}");
        throw NotFound(s, name);
    }

    /// <summary>Page elements first, then the menu's.</summary>
    static IEnumerable<Hit> Ordered(ScreenModel model) => model.Hits.Where(h => !h.InMenu).Concat(model.Hits.Where(h => h.InMenu));

    CommandError NotFound(Session s, string name)
    {
        // Is it there but hidden?
        if (s.Window?.Page is { } root && FindAnywhere(root, name))
            return new CommandError($"'{name}' is not visible");
        return new CommandError($"no element '{name}'");
    }

    static bool FindAnywhere(Element root, string name)
    {
        foreach (var e in AllElements(root))
            if (NameOf(e) == name || (e is Label l && LabelText(l)?.Trim() == name) || (e is Button b && b.Text == name))
                return true;
        return false;
    }

    static IEnumerable<Element> AllElements(Element root)
    {
        var stack = new Stack<Element>();
        stack.Push(root);
        while (stack.Count > 0)
        {
            var e = stack.Pop();
            yield return e;
            IEnumerable<Element> children = e switch
            {
                FlyoutPage fp => new[] { fp.Flyout, fp.Detail }.Where(p => p != null)!,
                NavigationPage np => np.CurrentPage != null ? new Element[] { np.CurrentPage } : Array.Empty<Element>(),
                _ => Children(e),
            };
            foreach (var c in children.Reverse())
                stack.Push(c);
        }
    }

    (ItemsView List, int Row) FindRow(Session s, ScreenModel model, string listName, string rowText)
    {
        var list = FindNamed<ItemsView>(s, model, listName);
        if (!int.TryParse(rowText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var row))
            throw new CommandError($"row number expected, not '{rowText}'");
        var rows = model.Lists.TryGetValue(list, out var r) ? r : new();
        if (row < 1 || row > rows.Count)
            throw new CommandError(rows.Count == 0 ? $"{listName} has no rows" : $"{listName} has rows 1 to {rows.Count}, not {row}");
        return (list, row);
    }

    static bool Enabled(Element e) => e is not VisualElement ve || ve.IsEnabled;

    static string? VisibleText(Element e) => e switch
    {
        Label l => LabelText(l)?.Trim(),
        Button b => b.Text?.Trim(),
        RadioButton rb => rb.Content?.ToString(),
        _ => null,
    };

    // ---- commands ----

    void Type(Session s, string rest)
    {
        var (name, text) = Split(rest);
        if (name.Length == 0)
            throw new CommandError("type NAME TEXT");
        var model = BuildScreen(s);
        var input = FindNamed<Element>(s, model, name);
        switch (input)
        {
            case SearchBar sb:
                CheckUsable(sb, name);
                // The whole text is assigned in one step, cut to MaxLength, so handlers see a
                // single text change rather than one per key as typing on a device gives.
                sb.Text = Limit(text, sb.MaxLength);
                return;
            case InputView iv:
                CheckUsable(iv, name);
                iv.Text = Limit(text, iv.MaxLength);
                return;
            default:
                throw new CommandError($"'{name}' is a {input.GetType().Name}, not a text field");
        }
    }

    static void CheckUsable(InputView input, string name)
    {
        if (!input.IsEnabled)
            throw new CommandError($"'{name}' is disabled");
        if (input.IsReadOnly)
            throw new CommandError($"'{name}' is read-only");
    }

    static string Limit(string text, int maxLength) =>
        maxLength >= 0 && text.Length > maxLength ? text[..maxLength] : text;

    void Enter(Session s, string name)
    {
        var model = BuildScreen(s);
        var input = FindNamed<Element>(s, model, name);
        switch (input)
        {
            case SearchBar sb:
                sb.OnSearchButtonPressed();
                return;
            case Entry entry:
                ((IEntry)entry).Completed();
                return;
            case Editor editor:
                ((IEditor)editor).Completed();
                return;
            default:
                throw new CommandError($"'{name}' is a {input.GetType().Name}, not a text field");
        }
    }

    void Search(Session s, string rest)
    {
        var (name, text) = Split(rest);
        var model = BuildScreen(s);
        var sb = FindNamed<SearchBar>(s, model, name);
        CheckUsable(sb, name);
        sb.Text = Limit(text, sb.MaxLength);
        sb.OnSearchButtonPressed();
    }

    void Tap(Session s, string target)
    {
        if (target.Length == 0)
            throw new CommandError("tap NAME-or-TEXT");
        var model = BuildScreen(s);
        var hits = Ordered(model).ToList();
        // 1. a button, by name or text (exact, then ignoring case)
        foreach (var comparison in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
        {
            // Buttons are found by x:Name or text in the screen model, page before menu, not by
            // where a finger lands on the screen.
            var button = hits.Select(h => h.Element).FirstOrDefault(e =>
                (e is Button b && (string.Equals(NameOf(b), target, comparison) || string.Equals(b.Text?.Trim(), target, comparison)))
                || (e is ImageButton ib && string.Equals(NameOf(ib), target, comparison)));
            if (button != null)
            {
                if (!Enabled(button))
                    throw new CommandError($"'{target}' is disabled");
                if (button is Button b)
                    b.SendClicked();
                else
                    ((ImageButton)button).SendClicked();
                return;
            }
        }
        // 2. any element with that name or text: a check box / radio button, or the nearest tap
        //    gesture up its parents (the first such element that can be tapped)
        foreach (var comparison in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
        {
            var matches = hits.Where(h =>
                string.Equals(NameOf(h.Element), target, comparison) || string.Equals(VisibleText(h.Element), target, comparison)).ToList();
            if (matches.Count == 0)
                continue;
            foreach (var hit in matches)
            {
                var e = hit.Element;
                if (!Enabled(e))
                    continue;
                switch (e)
                {
                    case CheckBox cb:
                        cb.IsChecked = !cb.IsChecked;
                        return;
                    case RadioButton rb:
                        rb.IsChecked = true;
                        return;
                    case Switch sw:
                        sw.IsToggled = !sw.IsToggled;
                        return;
                    case Entry or Editor or SearchBar:
                        ((VisualElement)e).Focus();
                        return;
                }
                if (FireNearestTap(e, hit.List))
                    return;
                if (hit.List is SelectableItemsView list && list.SelectionMode != SelectionMode.None && hit.Row > 0)
                {
                    SelectRow(list, model, hit.Row);
                    return;
                }
            }
            throw new CommandError(matches.All(h => !Enabled(h.Element)) ? $"'{target}' is disabled" : $"'{target}' cannot be tapped");
        }
        throw NotFound(s, target);
    }

    static readonly MethodInfo? s_sendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

    static bool FireNearestTap(Element e, Element? stopAt)
    {
        for (Element? a = e; a != null && a != stopAt && a is not Page; a = a.Parent)
        {
            if (a is View view)
            {
                // The first tap recognizer fires whatever its NumberOfTapsRequired, so a
                // double-tap gesture fires here on a single tap command, unlike on a device.
                var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    if (!view.IsEnabled)
                        throw new CommandError("the element is disabled");
                    FireTap(tap, view);
                    return true;
                }
            }
        }
        return false;
    }

    static void FireTap(TapGestureRecognizer tap, View sender)
    {
        if (s_sendTapped == null)
            throw new CommandError("TapGestureRecognizer.SendTapped is missing in this MAUI version");
        var args = s_sendTapped.GetParameters().Length == 2 ? new object?[] { sender, null } : new object?[] { sender };
        try
        {
            s_sendTapped.Invoke(tap, args);
        }
        catch (TargetInvocationException e) when (e.InnerException != null)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
    }

    void Check(Session s, string name, bool value)
    {
        var model = BuildScreen(s);
        var hit = Ordered(model).FirstOrDefault(h => (h.Element is CheckBox or RadioButton or Switch)
            && (NameOf(h.Element) == name || string.Equals(VisibleText(h.Element), name, StringComparison.OrdinalIgnoreCase)));
        if (hit == null)
        {
            var other = Ordered(model).FirstOrDefault(h => NameOf(h.Element) == name);
            if (other != null)
                throw new CommandError($"'{name}' is a {other.Element.GetType().Name}, not a check box");
            throw NotFound(s, name);
        }
        if (!Enabled(hit.Element))
            throw new CommandError($"'{name}' is disabled");
        switch (hit.Element)
        {
            case CheckBox cb:
                cb.IsChecked = value;
                break;
            case RadioButton rb:
                if (!value)
                    throw new CommandError("a radio button is unchecked by checking another");
                rb.IsChecked = true;
                break;
            case Switch sw:
                sw.IsToggled = value;
                break;
        }
    }

    void Pick(Session s, string rest)
    {
        var (name, text) = Split(rest);
        var model = BuildScreen(s);
        var picker = FindNamed<Picker>(s, model, name);
        if (!picker.IsEnabled)
            throw new CommandError($"'{name}' is disabled");
        int index = -1;
        for (int i = 0; i < picker.Items.Count && index < 0; i++)
            if (string.Equals(picker.Items[i], text, StringComparison.Ordinal))
                index = i;
        for (int i = 0; i < picker.Items.Count && index < 0; i++)
            if (string.Equals(picker.Items[i], text, StringComparison.OrdinalIgnoreCase))
                index = i;
        if (index < 0)
            throw new CommandError($"'{name}' has no choice '{text}'" + (picker.Items.Count == 0 ? " (it has no choices)" : " (choices: " + string.Join(", ", picker.Items) + ")"));
        picker.SelectedIndex = index;
    }

    void Date(Session s, string rest)
    {
        var (name, text) = Split(rest);
        var model = BuildScreen(s);
        var dp = FindNamed<DatePicker>(s, model, name);
        if (!DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            throw new CommandError($"date yyyy-MM-dd expected, not '{text}'");
        if (!dp.IsEnabled)
            throw new CommandError($"'{name}' is disabled");
        dp.Date = date;
    }

    void Item(Session s, string rest)
    {
        var (listName, more) = Split(rest);
        var (rowText, button) = Split(more);
        var model = BuildScreen(s);
        var (list, row) = FindRow(s, model, listName, rowText);
        var rowHits = model.Hits.Where(h => h.List == list && h.Row == row).ToList();
        if (button.Length > 0)
        {
            foreach (var comparison in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
            {
                var b = rowHits.Select(h => h.Element).OfType<Button>().FirstOrDefault(x =>
                    string.Equals(x.Text?.Trim(), button, comparison) || string.Equals(NameOf(x), button, comparison));
                if (b != null)
                {
                    if (!b.IsEnabled)
                        throw new CommandError($"'{button}' is disabled");
                    b.SendClicked();
                    return;
                }
                foreach (var swipe in rowHits.Select(h => h.Element).OfType<SwipeView>())
                {
                    var si = SwipeItemsOf(swipe).FirstOrDefault(x => string.Equals(x.Text, button, comparison));
                    if (si != null)
                    {
                        ((Microsoft.Maui.ISwipeItem)si).OnInvoked();
                        return;
                    }
                }
                var labelled = rowHits.FirstOrDefault(h => string.Equals(VisibleText(h.Element), button, comparison) || string.Equals(NameOf(h.Element), button, comparison));
                if (labelled != null && FireNearestTap(labelled.Element, list))
                    return;
            }
            throw new CommandError($"row {row} of {listName} has no '{button}'");
        }
        // The row itself: its nearest tap gesture (the row's root first), else select it.
        foreach (var h in rowHits)
        {
            if (h.Element is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } tap)
            {
                if (!v.IsEnabled)
                    throw new CommandError($"row {row} of {listName} is disabled");
                FireTap(tap, v);
                return;
            }
        }
        if (list is SelectableItemsView sel && sel.SelectionMode != SelectionMode.None)
        {
            SelectRow(sel, model, row);
            return;
        }
        throw new CommandError($"row {row} of {listName} has nothing to tap");
    }

    static void SelectRow(SelectableItemsView list, ScreenModel model, int row)
    {
        var item = model.Lists[list][row - 1].Item;
        if (list.SelectionMode == SelectionMode.Multiple)
        {
            if (!list.SelectedItems.Contains(item))
                list.SelectedItems.Add(item);
        }
        else if (list.SelectionMode == SelectionMode.Single)
            list.SelectedItem = item;
        else
            throw new CommandError("the list's rows cannot be selected");
    }

    void Scroll(Session s, string name)
    {
        var model = BuildScreen(s);
        var list = FindNamed<ItemsView>(s, model, name);
        if (list.RemainingItemsThreshold < 0)
            return; // no threshold: scrolling to the end asks for nothing
        // Only RemainingItemsThresholdReached is raised: nothing scrolls and no Scrolled event
        // fires, unlike a real swipe to the list's end.
        list.SendRemainingItemsThresholdReached();
    }

    void TapMap(Session s, string rest)
    {
        var (latText, lonText) = Split(rest);
        if (!double.TryParse(latText, NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
            || !double.TryParse(lonText, NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
            throw new CommandError("map LAT LONG (e.g. map 21.1466 79.0849)");
        var model = BuildScreen(s);
        var map = Ordered(model).Select(h => h.Element).OfType<MapControl>().FirstOrDefault()
            ?? throw new CommandError("no map on the screen");
        if (!map.IsEnabled)
            throw new CommandError("the map is disabled");
        map.Clicked(new Location(lat, lon));
    }

    void Menu(Session s)
    {
        if (s.Window?.Page is not FlyoutPage fp)
            throw new CommandError("this page has no menu");
        fp.IsPresented = !fp.IsPresented;
    }

    void Back(Session s)
    {
        var root = s.Window?.Page ?? throw new CommandError("no page");
        // As on Android: an open menu drawer closes first.
        if (root is FlyoutPage { IsPresented: true } fp)
        {
            fp.IsPresented = false;
            return;
        }
        if (!root.SendBackButtonPressed())
            Print("BACK not handled by the app (the phone would leave the app)");
    }

    void Look(Session s, string target)
    {
        if (target.Length == 0)
            throw new CommandError("look NAME-or-TEXT");
        var model = BuildScreen(s);
        Element? e = null;
        foreach (var comparison in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
        {
            var parts = target.Split(':');
            if (parts.Length == 3 && comparison == StringComparison.Ordinal)
            {
                e = FindNamed<Element>(s, model, target);
                break;
            }
            e = Ordered(model).Select(h => h.Element).FirstOrDefault(x =>
                string.Equals(NameOf(x), target, comparison) || string.Equals(VisibleText(x), target, comparison));
            if (e != null)
                break;
        }
        if (e == null && s.Window?.Page is { } root)
            e = AllElements(root).FirstOrDefault(x => NameOf(x) == target || VisibleText(x) == target);
        if (e == null)
            throw new CommandError($"no element '{target}'");
        Print("LOOK " + Details(e));
    }

    static string Details(Element e)
    {
        var parts = new List<string> { (NameOf(e) ?? "-") + ":", e.GetType().Name };
        var text = e switch
        {
            Label l => LabelText(l),
            Button b => b.Text,
            InputView iv => iv.Text,
            RadioButton rb => rb.Content?.ToString(),
            _ => null,
        };
        if (text != null)
            parts.Add("\"" + OneLine(text) + "\"");
        void Colour(string key, Microsoft.Maui.Graphics.Color? c)
        {
            if (c != null)
                parts.Add(key + "=" + c.ToArgbHex(includeAlpha: c.Alpha < 1));
        }
        switch (e)
        {
            case Label l: Colour("text", l.TextColor); break;
            case Button b: Colour("text", b.TextColor); break;
            case InputView iv: Colour("text", iv.TextColor); break;
            case BoxView bv: Colour("color", bv.Color); break;
        }
        if (e is VisualElement ve)
        {
            Colour("background", ve.BackgroundColor);
            parts.Add(ve.IsEnabled ? "enabled" : "disabled");
            bool shown = true;
            for (Element? a = e; a != null; a = a.Parent)
                if (a is VisualElement v && !v.IsVisible)
                    shown = false;
            parts.Add(shown ? "visible" : "hidden");
        }
        return string.Join(" ", parts);
    }
}
