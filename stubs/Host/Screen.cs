// Part of the stand-in for the phone (not a real device): reads the app's visible screen as text.
// Nothing is drawn; the host walks the page's element tree, shows what is visible in tree order,
// and realizes CollectionView rows itself from their ItemTemplate (one row per item, kept per item so
// typed text and state persist).
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;
using Microsoft.Maui.Controls.Internals;
using MapControl = Microsoft.Maui.Controls.Maps.Map;

namespace SelbeZo.Host;

/// <summary>The realized rows of one CollectionView, by item.</summary>
internal sealed class RowCache
{
    public readonly Dictionary<object, View> Rows = new(ReferenceEqualityComparer.Instance);
}

/// <summary>A visible element, where it is.</summary>
internal sealed record Hit(Element Element, bool InMenu, ItemsView? List, int Row);

internal sealed class ScreenModel
{
    public string Text = "";
    public readonly List<Hit> Hits = new();
    public readonly Dictionary<ItemsView, List<(object Item, View? Row)>> Lists = new();
    public Page? Page;
    public FlyoutPage? Flyout;
}

public sealed partial class Phone
{
    ScreenModel BuildScreen(Session s)
    {
        var model = new ScreenModel();
        var sb = new StringBuilder();
        var root = s.Window?.Page;
        if (root == null)
        {
            model.Text = "== (no page)\n";
            return model;
        }
        var flyout = root as FlyoutPage;
        var page = CurrentPage(root);
        model.Page = page;
        model.Flyout = flyout;
        sb.Append("== ").Append(page.GetType().Name);
        if (!string.IsNullOrEmpty(page.Title))
            sb.Append(" \"").Append(page.Title).Append('"');
        var nav = Navigation(root);
        if (nav != null && nav.Navigation.NavigationStack.Count > 1)
            sb.Append("  (stack: ").Append(string.Join(" > ", nav.Navigation.NavigationStack.Select(p => p.GetType().Name))).Append(')');
        if (flyout != null)
            sb.Append("  (in ").Append(flyout.GetType().Name).Append(')');
        sb.Append('\n');
        var lines = new List<string>();
        Visit(s, model, page, false, null, 0, lines, null);
        foreach (var line in lines)
            sb.Append(line).Append('\n');
        if (flyout?.Flyout != null)
        {
            sb.Append("-- menu (").Append(flyout.IsPresented ? "open" : "closed").Append(")");
            if (!string.IsNullOrEmpty(flyout.Flyout.Title))
                sb.Append(" \"").Append(flyout.Flyout.Title).Append('"');
            lines.Clear();
            Visit(s, model, flyout.Flyout, true, null, 0, lines, null);
            if (flyout.IsPresented)
            {
                sb.Append('\n');
                foreach (var line in lines)
                    sb.Append(line).Append('\n');
            }
            else
            {
                // Closed, the menu is one line (its items can still be tapped).
                sb.Append(": ").Append(string.Join(" | ", lines)).Append('\n');
            }
        }
        var alert = PendingAlert;
        if (alert != null)
            sb.Append("[alert] ").Append(alert).Append("  (answer yes / no)\n");
        model.Text = sb.ToString();
        return model;
    }

    static Page CurrentPage(Page page)
    {
        while (true)
        {
            switch (page)
            {
                case FlyoutPage fp when fp.Detail != null:
                    page = fp.Detail;
                    continue;
                case NavigationPage np when np.CurrentPage != null:
                    page = np.CurrentPage;
                    continue;
                case TabbedPage tp when tp.CurrentPage != null:
                    page = tp.CurrentPage;
                    continue;
            }
            return page;
        }
    }

    static NavigationPage? Navigation(Page page) => page switch
    {
        NavigationPage np => np,
        FlyoutPage fp when fp.Detail != null => Navigation(fp.Detail),
        _ => null,
    };

    static IEnumerable<Element> Children(Element e)
    {
        switch (e)
        {
            case ContentPage cp:
                if (cp.Content != null) yield return cp.Content;
                yield break;
            case Layout layout:
                foreach (var child in layout.Children)
                    if (child is Element ce) yield return ce;
                yield break;
            case ContentView cv:
                if (cv.Content != null) yield return cv.Content;
                yield break;
            case ScrollView sv:
                if (sv.Content != null) yield return sv.Content;
                yield break;
            case Border b:
                if (b.Content is Element be) yield return be;
                yield break;
            case ItemsView:
            case Button:
            case Label:
            case InputView:
            case Picker:
            case DatePicker:
            case TimePicker:
            case CheckBox:
            case RadioButton:
            case Image:
            case BoxView:
            case MapControl:
                yield break;
        }
        if (e is IVisualTreeElement vte)
            foreach (var child in vte.GetVisualChildren())
                if (child is Element ce && child is not Page)
                    yield return ce;
    }

    static bool IsShown(Element e) => e is not VisualElement ve || ve.IsVisible;

    void Visit(Session s, ScreenModel model, Element e, bool inMenu, ItemsView? list, int row, List<string> lines, List<string>? rowParts)
    {
        // Only IsVisible decides here, and a hidden element hides its whole subtree because its
        // children are never visited. An element with Opacity 0 or no size still counts as shown,
        // though on a device it draws nothing.
        if (!IsShown(e))
            return;
        model.Hits.Add(new Hit(e, inMenu, list, row));
        if (e is ItemsView iv)
        {
            VisitList(s, model, iv, inMenu, lines, rowParts);
            return;
        }
        var text = Describe(e);
        if (text != null)
        {
            if (rowParts != null)
                rowParts.Add(text);
            else
                lines.Add(text);
        }
        if (rowParts == null && HorizontalGroups(e) is { } groups)
        {
            // Side by side: one line, when each element in it makes at most one line.
            foreach (var group in groups)
            {
                var perChild = new List<List<string>>();
                foreach (var child in group)
                {
                    var childLines = new List<string>();
                    Visit(s, model, child, inMenu, list, row, childLines, null);
                    perChild.Add(childLines);
                }
                if (perChild.All(c => c.Count <= 1))
                {
                    var parts = perChild.Where(c => c.Count == 1).Select(c => c[0]).ToList();
                    if (parts.Count > 0)
                        lines.Add(string.Join(" | ", parts));
                }
                else
                    foreach (var c in perChild)
                        lines.AddRange(c);
            }
            return;
        }
        foreach (var child in ShownChildren(e))
            Visit(s, model, child, inMenu, list, row, lines, rowParts);
        if (e is SwipeView swipe && rowParts != null)
        {
            var items = SwipeItemsOf(swipe).Select(i => i.Text).Where(t => !string.IsNullOrEmpty(t)).ToList();
            if (items.Count > 0)
                rowParts.Add("{swipe: " + string.Join(", ", items) + "}");
        }
    }

    /// <summary>
    /// The visible children, less those covered by a later sibling: in a Grid, an opaque panel that
    /// fills the same cell hides what is under it (SaleBill's panels are shown that way).
    /// </summary>
    static List<Element> ShownChildren(Element e)
    {
        var children = Children(e).Where(IsShown).ToList();
        if (e is not Grid || children.Count < 2)
            return children;
        var shown = new List<Element>();
        for (int i = 0; i < children.Count; i++)
        {
            bool covered = false;
            for (int j = i + 1; j < children.Count && !covered; j++)
                covered = SameCell(children[i], children[j]) && CoversCell(children[j]);
            if (!covered)
                shown.Add(children[i]);
        }
        return shown;
    }

    static bool SameCell(Element a, Element b) =>
        Grid.GetRow(a) == Grid.GetRow(b) && Grid.GetColumn(a) == Grid.GetColumn(b)
        && Grid.GetRowSpan(a) == Grid.GetRowSpan(b) && Grid.GetColumnSpan(a) == Grid.GetColumnSpan(b);

    static bool CoversCell(Element e)
    {
        if (e is not View v || v is Label or Button or InputView or Image or BoxView)
            return false;
        if (v.HeightRequest >= 0 || v.WidthRequest >= 0)
            return false;
        if (v.HorizontalOptions.Alignment != LayoutAlignment.Fill || v.VerticalOptions.Alignment != LayoutAlignment.Fill)
            return false;
        if (v.BackgroundColor is { } c)
            return c.Alpha >= 1;
        return v.Background is SolidColorBrush { Color: { } bc } && bc.Alpha >= 1;
    }

    /// <summary>The children of a layout that places them side by side, in groups of one line.</summary>
    static List<List<Element>>? HorizontalGroups(Element e)
    {
        switch (e)
        {
            case Grid grid when grid.ColumnDefinitions.Count >= 2:
                return ShownChildren(grid)
                    .Select((c, i) => (c, i))
                    .GroupBy(x => Grid.GetRow((BindableObject)x.c))
                    .OrderBy(g => g.Key)
                    .Select(g => g.OrderBy(x => Grid.GetColumn((BindableObject)x.c)).ThenBy(x => x.i).Select(x => x.c).ToList())
                    .ToList();
            case HorizontalStackLayout hs:
                return new() { hs.Children.OfType<Element>().ToList() };
            case StackLayout { Orientation: StackOrientation.Horizontal } sl:
                return new() { sl.Children.OfType<Element>().ToList() };
        }
        return null;
    }

    void VisitList(Session s, ScreenModel model, ItemsView iv, bool inMenu, List<string> lines, List<string>? outerRow)
    {
        var rows = Realize(s, iv);
        model.Lists[iv] = rows;
        var name = NameOf(iv) ?? iv.GetType().Name;
        if (outerRow != null)
        {
            outerRow.Add("{" + name + ": " + rows.Count + " items}");
            return;
        }
        lines.Add(rows.Count == 0 ? name + ": (empty)" : name + ": " + rows.Count + (rows.Count == 1 ? " item" : " items"));
        if (rows.Count == 0 && iv.EmptyView is string empty)
            lines.Add("  " + empty);
        for (int i = 0; i < rows.Count; i++)
        {
            var parts = new List<string>();
            if (rows[i].Row is { } view)
                Visit(s, model, view, inMenu, iv, i + 1, lines, parts);
            else
                parts.Add(rows[i].Item?.ToString() ?? "");
            var selected = iv is SelectableItemsView sel && (ReferenceEquals(sel.SelectedItem, rows[i].Item) || (sel.SelectedItems?.Contains(rows[i].Item) ?? false));
            lines.Add("  " + (i + 1) + "." + (selected ? "*" : "") + " " + string.Join(" | ", parts));
        }
    }

    /// <summary>Builds (or reuses) the row of each item of the list, in the list's order.</summary>
    static List<(object Item, View? Row)> Realize(Session s, ItemsView iv)
    {
        var cache = s.Rows.GetValue(iv, _ => new RowCache());
        var result = new List<(object, View?)>();
        var seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
        if (iv.ItemsSource is IEnumerable source)
        {
            // Every non-null item in ItemsSource gets a row at once, in source order, and keeps
            // that row for as long as the item stays in the source. A real CollectionView creates
            // rows only for what is on screen and recycles them, so here items that are scrolled
            // off are listed as well, and typed text stays with its item instead of moving to
            // another item's recycled row.
            foreach (var item in source.Cast<object>().ToList())
            {
                if (item == null)
                    continue;
                seen.Add(item);
                if (!cache.Rows.TryGetValue(item, out var view))
                {
                    view = CreateRow(iv, item);
                    if (view != null)
                        cache.Rows[item] = view;
                }
                result.Add((item, view));
            }
        }
        foreach (var gone in cache.Rows.Keys.Where(k => !seen.Contains(k)).ToList())
        {
            var view = cache.Rows[gone];
            cache.Rows.Remove(gone);
            iv.RemoveLogicalChild(view);
        }
        return result;
    }

    static View? CreateRow(ItemsView iv, object item)
    {
        var template = iv.ItemTemplate;
        if (template is DataTemplateSelector selector)
            template = selector.SelectTemplate(item, iv);
        if (template == null)
            return null;
        View? view;
        try
        {
            var content = template.CreateContent();
            view = content as View ?? (content as ViewCell)?.View;
            if (view == null)
                return null;
            view.BindingContext = item;
            iv.AddLogicalChild(view); // parent: bindings to an ancestor CollectionView resolve
        }
        catch (Exception e)
        {
            // When the template throws, this host shows a one-line Label with the error in place
            // of the row, and the list goes on, rather than letting the exception escape from the
            // screen reading.
            return new Label { Text = "(row template failed: " + e.GetType().Name + ": " + e.Message + ")" };
        }
        return view;
    }

    internal static IEnumerable<SwipeItem> SwipeItemsOf(SwipeView swipe)
    {
        foreach (var items in new[] { swipe.LeftItems, swipe.RightItems, swipe.TopItems, swipe.BottomItems })
            if (items != null)
                foreach (var item in items.OfType<SwipeItem>())
                    if (item.IsVisible)
                        yield return item;
    }

    static string? Describe(Element e)
    {
        switch (e)
        {
            case Label label:
                var text = LabelText(label);
                return string.IsNullOrWhiteSpace(text) ? null : OneLine(text.Trim());
            case Button button:
                return "(" + OneLine(button.Text) + (button.IsEnabled ? "" : "; disabled") + ")";
            case ImageButton ib:
                return "(" + (NameOf(ib) ?? "image button") + ")";
            case SearchBar sb:
                return "[" + FieldName(sb, sb.Placeholder) + ": " + OneLine(sb.Text) + "]";
            case Entry entry:
                return "[" + FieldName(entry, entry.Placeholder) + ": " + OneLine(entry.Text) + Flags(entry) + "]";
            case Editor editor:
                return "[" + FieldName(editor, editor.Placeholder) + ": " + OneLine(editor.Text) + Flags(editor) + "]";
            case CheckBox cb:
                return (cb.IsChecked ? "[x]" : "[ ]") + (NameOf(cb) is { } n ? " " + n : "");
            case RadioButton rb:
                return (rb.IsChecked ? "(*) " : "( ) ") + (rb.Content?.ToString() ?? NameOf(rb) ?? "");
            case Switch sw:
                return (sw.IsToggled ? "[on] " : "[off] ") + (NameOf(sw) ?? "");
            case Picker picker:
                var choices = picker.Items.Count == 0 ? "no choices" : "of " + string.Join(" | ", picker.Items);
                var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)";
                return "<" + FieldName(picker, picker.Title) + ": " + selected + "> " + choices;
            case DatePicker dp:
                return "<" + FieldName(dp, "date") + ": " + (dp.Date is DateTime d ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : "(none)") + ">";
            case TimePicker tp:
                return "<" + FieldName(tp, "time") + ": " + (tp.Time is TimeSpan t ? t.ToString(@"hh\:mm", CultureInfo.InvariantCulture) : "(none)") + ">";
            case ActivityIndicator ai:
                return ai.IsRunning ? "(busy)" : null;
            case MapControl map:
                return DescribeMap(map);
        }
        return null;
    }

    static string Flags(InputView input) =>
        (input.IsReadOnly ? " (read-only)" : "") + (input.IsEnabled ? "" : " (disabled)");

    static string FieldName(Element e, string? fallback) =>
        NameOf(e) ?? (string.IsNullOrEmpty(fallback) ? e.GetType().Name : "\"" + fallback + "\"");

    internal static string? LabelText(Label label)
    {
        if (label.FormattedText != null)
            return string.Concat(label.FormattedText.Spans.Select(sp => sp.Text));
        return label.Text;
    }

    static string DescribeMap(MapControl map)
    {
        var sb = new StringBuilder("{map");
        var name = NameOf(map);
        if (name != null)
            sb.Append(' ').Append(name);
        sb.Append(':');
        if (map.VisibleRegion != null)
            sb.Append(" centre ").Append(LatLong(map.VisibleRegion.Center.Latitude, map.VisibleRegion.Center.Longitude)).Append(';');
        var areas = map.MapElements.Count;
        if (areas > 0)
            sb.Append(' ').Append(areas).Append(areas == 1 ? " area;" : " areas;");
        if (map.Pins.Count == 0)
            sb.Append(" no pin");
        foreach (var pin in map.Pins)
            sb.Append(" pin \"").Append(pin.Label).Append("\" ").Append(pin.Location == null ? "?" : LatLong(pin.Location.Latitude, pin.Location.Longitude));
        return sb.Append('}').ToString();
    }

    static string LatLong(double lat, double lon) =>
        lat.ToString("0.####", CultureInfo.InvariantCulture) + "," + lon.ToString("0.####", CultureInfo.InvariantCulture);

    // ---- names (x:Name) ----

    static readonly FieldInfo? s_nameScopeValues = typeof(NameScope).GetField("_values", BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>The element's x:Name, from its StyleId or the name scope it was registered in.</summary>
    internal static string? NameOf(Element e)
    {
        if (!string.IsNullOrEmpty(e.StyleId))
            return e.StyleId;
        for (Element? a = e; a != null; a = a.Parent)
        {
            if (NameScope.GetNameScope(a) is NameScope scope && s_nameScopeValues?.GetValue(scope) is Dictionary<object, string> values
                && values.TryGetValue(e, out var name))
                return name;
        }
        return null;
    }
}
