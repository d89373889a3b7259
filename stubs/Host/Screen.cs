// The phone's stand-in: reads the screen (`show`) and does what a finger would (type, tap, pick, toggle, back).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Host
{
    public sealed partial class Phone
    {
        /// <summary>One thing on the screen: an element, a list row (Index >= 0), or an element inside a row (Row set).</summary>
        sealed class Item
        {
            public string Name, Kind, Text;
            public object El;
            public int Index = -1;
            public Item Row;
            public object Data;            // a row's item
            public bool Listed = true;     // printed by show
        }

        /// <summary>The page on top and the pages it sits in (outermost first), and the drawer page if any.</summary>
        (Page Page, List<Page> Chain, FlyoutPage Drawer) Top()
        {
            var chain = new List<Page>();
            FlyoutPage drawer = null;
            var modals = App.NavigationProxy.ModalStack;
            Page p = PopupNavigation.Instance.PopupStack.LastOrDefault()
                     ?? (modals.Count > 0 ? modals[modals.Count - 1] : App.MainPage);
            while (p != null)
            {
                chain.Add(p);
                if (p is NavigationPage n) p = n.CurrentPage;
                else if (p is FlyoutPage f) { drawer = f; p = f.Detail; }
                else if (p is IPageContainer<Page> c) p = c.CurrentPage;
                else break;
            }
            return (chain.Last(), chain, drawer);
        }

        List<Item> Scan(out List<string> head)
        {
            var items = new List<Item>();
            head = new List<string>();
            if (App?.MainPage == null) { head.Add("PAGE (none)"); return items; }
            var (page, chain, drawer) = Top();
            head.Add($"PAGE {page.GetType().Name} \"{page.Title}\"");
            var names = Names(page);
            foreach (var tabs in chain.OfType<TabbedPage>())
                for (int i = 0; i < tabs.Children.Count; i++)
                    head.Add($"TAB #{i}: {tabs.Children[i].Title}");
            foreach (var t in chain.SelectMany(c => c.ToolbarItems))
                items.Add(new Item { Kind = "ToolbarItem", Name = NullIfEmpty(t.StyleId) ?? names.GetValueOrDefault(t), Text = t.Text, El = t });
            Walk(page, items, names, null);
            if (drawer?.Flyout != null && !(page is PopupPage))
            {
                items.Add(new Item { Kind = "DRAWER" });
                Walk(drawer.Flyout, items, Names(drawer.Flyout), null);
            }
            // Unnamed inputs are called Kind#n (the n-th of that kind on the screen, from 1).
            foreach (var g in items.Where(i => i.Row == null && i.Index < 0 && IsInput(i.Kind)).GroupBy(i => i.Kind))
            {
                int n = 0;
                foreach (var i in g) { n++; i.Name ??= $"{i.Kind}#{n}"; }
            }
            int lists = 0;
            foreach (var row in items.Where(i => i.Index == 0 && i.Name == null && i.Row == null)) row.Name = ++lists == 1 ? "list" : "list" + lists;
            foreach (var row in items.Where(i => i.Index > 0 && i.Row == null)) row.Name = items.First(r => r.Index == 0 && r.El == row.El).Name;
            return items;
        }

        static bool IsInput(string kind) => kind is "Entry" or "Editor" or "SearchBar" or "Picker" or "Switch" or "CheckBox" or "DatePicker" or "TimePicker";

        static string NullIfEmpty(string s) => string.IsNullOrEmpty(s) ? null : s;

        /// <summary>x:Name of elements: their StyleId (XAML sets it to the x:Name), else the field of the page or view that holds them.</summary>
        static Dictionary<object, string> Names(Element root)
        {
            var names = new Dictionary<object, string>();
            foreach (var owner in new[] { root }.Concat(root.Descendants()))
                for (var t = owner.GetType(); t != null && t.Assembly != typeof(Element).Assembly; t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(owner) is Element e && !names.ContainsKey(e) && !f.Name.Contains('<')) names[e] = f.Name;
            return names;
        }

        void Walk(Element el, List<Item> items, Dictionary<object, string> names, Item row)
        {
            // Only IsVisible hides an element here; elements covered by others or scrolled out of
            // view are still listed and can still be tapped.
            if (el is VisualElement ve && !ve.IsVisible) return;
            string name = NullIfEmpty(el.StyleId) ?? (names.TryGetValue(el, out var n) ? n : null);
            void Add(string kind, string text, bool listed = true) =>
                items.Add(new Item { Name = name, Kind = kind, Text = text ?? "", El = el, Row = row, Listed = listed && row == null && (name != null || !string.IsNullOrEmpty(text) || IsInput(kind)) });
            string Input(string text, string placeholder) => !string.IsNullOrEmpty(text) ? text : string.IsNullOrEmpty(placeholder) ? "" : $"({placeholder})";
            switch (el)
            {
                case ListView lv:
                    var cells = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
                    if (lv.HeaderElement != null) Walk(lv.HeaderElement, items, names, row);
                    for (int i = 0; i < cells.Count; i++) AddRow(lv, i, cells[i].BindingContext, cells[i], items, name);
                    if (lv.FooterElement != null) Walk(lv.FooterElement, items, names, row);
                    return;
                case ItemsView iv:
                    int k = 0;
                    // Every item in ItemsSource becomes a row, including items a phone would only
                    // show after scrolling.
                    foreach (var data in iv.ItemsSource ?? new object[0])
                    {
                        var template = iv.ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(data, iv) : iv.ItemTemplate;
                        // Each row view is built fresh from the template and bound to its item, so
                        // it is not the view the platform renders on screen.
                        var view = template?.CreateContent() as View ?? new Label { Text = data?.ToString() };
                        view.BindingContext = data;
                        view.Parent = iv;
                        AddRow(iv, k++, data, view, items, name);
                    }
                    return;
                case Layout<View> bl when BindableLayout.GetItemsSource(bl) != null:
                    for (int i = 0; i < bl.Children.Count; i++) AddRow(bl, i, bl.Children[i].BindingContext, bl.Children[i], items, name);
                    return;
                case Label l: Add("Label", l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(x => x.Text)) : l.Text); break;
                case Entry e: Add("Entry", Input(e.Text, e.Placeholder)); break;
                case Editor e: Add("Editor", Input(e.Text, e.Placeholder)); break;
                case SearchBar e: Add("SearchBar", Input(e.Text, e.Placeholder)); break;
                case Button b: Add("Button", b.Text); break;
                case ImageButton b: Add("ImageButton", Source(b.Source)); break;
                case Image i: Add("Image", Source(i.Source), name != null || Tapper(i) != null); break;
                case Picker p: Add("Picker", $"{string.Join("|", p.Items)} selected: {(p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "-")}"); break;
                case Switch s: Add("Switch", s.IsToggled ? "on" : "off"); break;
                case CheckBox c: Add("CheckBox", c.IsChecked ? "on" : "off"); break;
                case DatePicker d: Add("DatePicker", d.Date.ToString("yyyy-MM-dd")); break;
                case TimePicker t: Add("TimePicker", t.Time.ToString(@"hh\:mm")); break;
            }
            foreach (var child in el.LogicalChildren.ToList()) Walk(child, items, names, row);
        }

        void AddRow(Element list, int index, object data, object cell, List<Item> items, string name)
        {
            var row = new Item { Name = name, Kind = "row", El = list, Index = index, Data = data };
            items.Add(row);
            var inner = new List<Item>();
            string text;
            switch (cell)
            {
                case TextCell t: text = string.IsNullOrEmpty(t.Detail) ? t.Text : t.Text + " | " + t.Detail; break;
                case SwitchCell s: text = $"{s.Text} | {(s.On ? "on" : "off")}"; break;
                case EntryCell e: text = $"{e.Label} | {e.Text}"; break;
                default:
                    var view = cell is ViewCell vc ? vc.View : cell as View;
                    if (view != null) Walk(view, inner, Names(view), row);
                    text = string.Join(" | ", inner.Where(i => (i.Kind == "Label" || i.Kind == "Image") && i.Text.Length > 0).Select(i => i.Text));
                    break;
            }
            row.Text = text ?? "";
            items.AddRange(inner);
        }

        static string Source(ImageSource s) => s switch
        {
            FileImageSource f => Path.GetFileName(f.File),
            UriImageSource u => u.Uri?.ToString(),
            null => "",
            _ => s.GetType().Name,
        };

        void Show()
        {
            var items = Scan(out var head);
            head.ForEach(Say);
            foreach (var i in items.Where(i => i.Listed))
                Say(i.Kind == "DRAWER" ? "DRAWER"
                    : i.Index >= 0 ? $"[{i.Name}] #{i.Index}: {i.Text}"
                    : i.Name != null ? $"[{i.Name}] {i.Kind}: {i.Text}" : $"{i.Kind}: {i.Text}");
        }

        /// <summary>Finds by name first, then by exact text, then by text ignoring case; "name#i" looks in list row i, where name may also be the kind of an unnamed element (Picker#0).</summary>
        Item Find(List<Item> items, string key, Func<Item, bool> fits, int row = -1)
        {
            var all = items.Where(i => i.Kind != "DRAWER" && (row < 0 || i.Row?.Index == row || i.Index == row) && fits(i)).ToList();
            var found = all.FirstOrDefault(i => i.Name == key && i.Row == null)
                   ?? all.FirstOrDefault(i => i.Name == key)
                   ?? all.FirstOrDefault(i => i.Text == key)
                   ?? all.FirstOrDefault(i => i.El is Label l && l.FormattedText?.Spans.Any(s => s.Text == key) == true)
                   ?? all.FirstOrDefault(i => string.Equals(i.Text, key, StringComparison.OrdinalIgnoreCase))
                   ?? (row >= 0 ? all.FirstOrDefault(i => i.Row != null && i.Kind == key) : null);
            var m = System.Text.RegularExpressions.Regex.Match(key, @"^(.+)#(\d+)$");
            return found ?? (m.Success && row < 0 ? Find(items, m.Groups[1].Value, fits, int.Parse(m.Groups[2].Value)) : null);
        }

        static TapGestureRecognizer Tapper(View v) => v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();

        /// <summary>Does one command on the UI thread; returns how long to let the app run before settling.</summary>
        TimeSpan Do(string command)
        {
            var parts = command.Split(' ', 2);
            string verb = parts[0].ToLowerInvariant(), rest = parts.Length > 1 ? parts[1].Trim() : "";
            string[] args = rest.Split(' ', 2);
            if (App?.MainPage == null && verb is "show" or "type" or "tap" or "pick" or "toggle" or "back" or "scan")
            {
                Say("ERROR the app is not running");
                return TimeSpan.Zero;
            }
            switch (verb)
            {
                case "": return TimeSpan.Zero;
                case "show": Show(); break;
                case "type": TypeText(args[0], args.Length > 1 ? args[1] : ""); break;
                case "tap": Tap(rest); break;
                case "pick": Pick(args[0], args.Length > 1 ? args[1].Trim() : ""); break;
                case "toggle": Toggle(rest); break;
                case "back": Back(); break;
                case "answer": AnswerDialog(rest); break;
                case "offline":
                    if (rest == "on" || rest == "off") StandIns.Phone.IsConnected = rest == "off";
                    else Say("ERROR offline on|off");
                    break;
                case "photo" when rest.Length > 0 && File.Exists(rest) && Top().Page is RenneRio.Views.Diary.CustomCameraPage camera: Shoot(camera, rest); break;
                case "photo":
                    if (rest.Length > 0 && !File.Exists(rest)) Say($"ERROR no file {rest}");
                    else StandIns.Phone.NextPhoto = rest.Length == 0 ? null : Path.GetFullPath(rest);
                    break;
                case "scan":
                    var scanner = Top().Chain.OfType<ZXing.Net.Mobile.Forms.ZXingScannerPage>().LastOrDefault();
                    if (scanner == null) Say("ERROR no scanner is open");
                    else scanner.Scan(rest);
                    break;
                case "sleep":
                    if (int.TryParse(rest, out int ms) && ms >= 0) return TimeSpan.FromMilliseconds(ms);
                    Say("ERROR sleep MS");
                    break;
                case "quit": HasQuit = true; break;
                default: Say($"ERROR unknown command {verb}: show, type, tap, pick, toggle, back, answer, offline, photo, scan, sleep, quit"); break;
            }
            return TimeSpan.Zero;
        }

        void TypeText(string name, string text)
        {
            var item = Find(Scan(out _), name, i => i.El is InputView);
            if (item == null) { Say($"ERROR no entry {name}"); return; }
            var input = (InputView)item.El;
            if (!input.IsEnabled || input.IsReadOnly) { Say($"ERROR {name} is read-only"); return; }
            // Unlike a real keyboard, the whole text is set in one step, so TextChanged fires once
            // and not once per key, and Completed is never raised.
            input.Text = text;
        }

        void Tap(string target)
        {
            int row = -1;
            var m = System.Text.RegularExpressions.Regex.Match(target, @"^(.*\S)\s+#(\d+)$");
            if (m.Success) { target = m.Groups[1].Value; row = int.Parse(m.Groups[2].Value); }
            var item = Find(Scan(out _), target, i => !(i.El is InputView) || i.Index >= 0, row);
            // A finger on an entry focuses it (its Focused event runs).
            if (item == null && Find(Scan(out _), target, i => i.El is InputView, row)?.El is InputView input)
            {
                ((IElementController)input).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                ((IElementController)input).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                return;
            }
            if (item == null) { Say($"ERROR nothing to tap: {target}"); return; }
            if (item.Index >= 0) { PickRow(item); return; }
            switch (item.El)
            {
                case VisualElement v when !v.IsEnabled: Say($"ERROR {target} is disabled"); return;
                // SendClicked raises Clicked and runs Command, but not the Pressed and Released
                // events that a real press gives.
                case Button b: b.SendClicked(); return;
                case ImageButton b: b.SendClicked(); return;
                case ToolbarItem t: ((IMenuItemController)t).Activate(); return;
            }
            if (item.El is Label label && label.FormattedText != null)
            {
                var span = label.FormattedText.Spans.FirstOrDefault(s => s.Text == target && s.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
                if (span != null) { span.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(label); return; }
            }
            for (var e = item.El as Element; e != null && !(e is Page || e is ItemsView || e is ListView || e is Cell); e = e.Parent)
                if (e is View v && Tapper(v) != null) { Tapper(v).SendTapped(v); return; }
            if (item.Row != null) { PickRow(item.Row); return; }
            Say($"ERROR {target} cannot be tapped");
        }

        void Pick(string name, string index)
        {
            if (!int.TryParse(index, out int i)) { Say("ERROR pick NAME INDEX"); return; }
            if (name == "tabs")
            {
                var tabs = Top().Chain.OfType<TabbedPage>().LastOrDefault();
                if (tabs == null || i < 0 || i >= tabs.Children.Count) Say("ERROR no such tab");
                else tabs.CurrentPage = tabs.Children[i];
                return;
            }
            var items = Scan(out _);
            var picker = Find(items, name, x => x.El is Picker && x.Index < 0);
            if (picker != null)
            {
                var p = (Picker)picker.El;
                if (i < 0 || i >= p.Items.Count) Say($"ERROR {name} has {p.Items.Count} items");
                else p.SelectedIndex = i;
                return;
            }
            var row = items.FirstOrDefault(x => x.Index == i && x.Name == name);
            if (row != null) PickRow(row);
            else Say(items.Any(x => x.Index >= 0 && x.Name == name) ? $"ERROR {name} has no item #{i}" : $"ERROR no picker or list {name}");
        }

        /// <summary>A finger on a list row: a ListView selects it and raises ItemTapped; a CollectionView selects it;
        /// a bindable layout's row is tapped.</summary>
        void PickRow(Item row)
        {
            switch (row.El)
            {
                // NotifyRowTapped selects the row and raises ItemTapped without a native cell
                // being touched.
                case ListView lv: lv.NotifyRowTapped(row.Index, null); break;
                // Only SelectedItem changes here; unlike a finger on the row, no tap gesture
                // inside the row's view runs.
                case SelectableItemsView cv when cv.SelectionMode != SelectionMode.None: cv.SelectedItem = row.Data; break;
                case Layout<View> bl:
                    var v = bl.Children[row.Index];
                    var tap = new[] { v }.Concat(v.Descendants().OfType<View>()).FirstOrDefault(x => Tapper(x) != null);
                    if (tap != null) Tapper(tap).SendTapped(tap); else Say($"ERROR row #{row.Index} cannot be tapped");
                    break;
                default: Say($"ERROR row #{row.Index} cannot be picked"); break;
            }
        }

        void Toggle(string name)
        {
            var item = Find(Scan(out _), name, i => i.El is Switch || i.El is CheckBox);
            if (item == null) Say($"ERROR no switch {name}");
            else if (item.El is Switch s) s.IsToggled = !s.IsToggled;
            else ((CheckBox)item.El).IsChecked = !((CheckBox)item.El).IsChecked;
        }

        /// <summary>The back button: a popup first, then a modal page, then the navigation stack.</summary>
        async void Back()
        {
            if (Top().Page is RenneRio.Views.Diary.CustomCameraPage camera) { camera.GoBack(); return; }
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                if (!popup.SendBackButtonPressed()) await popup.Navigation.RemovePopupPageAsync(popup);
                return;
            }
            var modals = App.NavigationProxy.ModalStack;
            if (modals.Count > 0)
            {
                if (!modals[modals.Count - 1].SendBackButtonPressed()) await App.MainPage.Navigation.PopModalAsync();
                return;
            }
            // On an Android phone an unhandled back press on the main page would leave the app;
            // here it only prints an error.
            if (App.MainPage?.SendBackButtonPressed() != true) Say("ERROR nothing to go back to");
        }
    }
}
