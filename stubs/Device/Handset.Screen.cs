// Stand-in for what Xamarin.Forms' Android renderers do for the app: the page lifecycle (appearing
// and disappearing as pages are shown, pushed, popped and switched), carousel scrolling, the
// screen read back as text, the user's taps, the back button and the camera.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace Stubs
{
    public static partial class Handset
    {
        static List<Page> shown = new List<Page>();
        static int refreshQueued;
        static readonly ConditionalWeakTable<object, object> hooked = new ConditionalWeakTable<object, object>();
        static readonly ConditionalWeakTable<CarouselView, Dictionary<object, View>> carouselItems =
            new ConditionalWeakTable<CarouselView, Dictionary<object, View>>();

        /// <summary>Shows an app without an activity (what LoadApplication does): makes it current, starts it, shows its MainPage.</summary>
        public static void Load(Application app) => RunOnMain(() => ShowApp(app, null));

        internal static void ShowApp(Application app, Android.App.Activity host)
        {
            formsActivity = host;
            Application.Current = app;
            Hook(app);
            Post(() => { app.SendStart(); Refresh(); });
        }

        /// <summary>The page on screen: the top modal page, else MainPage, followed down to the visible leaf.</summary>
        public static Page TopPage => OnMain(() => Chain().LastOrDefault());

        // The visible pages of the top layer, from its root down to the leaf.
        static List<Page> Chain()
        {
            var list = new List<Page>();
            var app = Application.Current;
            if (app?.MainPage == null || (formsActivity != null && !activities.Contains(formsActivity))) return list;
            var modals = app.MainPage.Navigation.ModalStack;
            for (var p = modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage; p != null; p = (p as IPageContainer<Page>)?.CurrentPage)
                list.Add(p);
            return list;
        }

        static void QueueRefresh()
        {
            if (Interlocked.Exchange(ref refreshQueued, 1) == 0) Post(Refresh);
        }

        // Pages that left the screen disappear (leaf first), pages that came on screen appear (root first).
        static void Refresh()
        {
            Volatile.Write(ref refreshQueued, 0);
            var now = Chain();
            var before = shown;
            shown = now;
            for (int i = before.Count - 1; i >= 0; i--)
                if (!now.Contains(before[i])) before[i].SendDisappearing();
            foreach (var p in now)
            {
                Hook(p);
                if (!before.Contains(p)) p.SendAppearing();
            }
            if (now.Count > 0) foreach (var c in VisibleTree(now[now.Count - 1]).OfType<CarouselView>()) Hook(c);
        }

        static void Hook(object o)
        {
            if (o == null || hooked.TryGetValue(o, out _)) return;
            hooked.Add(o, null);
            switch (o)
            {
                case Application a:
                    a.ModalPushed += (s, e) => QueueRefresh();
                    a.ModalPopped += (s, e) => QueueRefresh();
                    a.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) QueueRefresh(); };
                    break;
                case NavigationPage n:
                    n.Pushed += (s, e) => QueueRefresh();
                    n.Popped += (s, e) => QueueRefresh();
                    n.PoppedToRoot += (s, e) => QueueRefresh();
                    break;
                case TabbedPage t:
                    t.CurrentPageChanged += (s, e) => QueueRefresh();
                    break;
                case CarouselView c: // the renderer scrolls, which moves Position
                    c.ScrollToRequested += (s, e) =>
                    {
                        int i = e.Mode == ScrollToMode.Element ? Items(c.ItemsSource).IndexOf(e.Item) : e.Index;
                        if (i >= 0) c.Position = i;
                    };
                    break;
            }
        }

        static List<object> Items(IEnumerable source) => source?.Cast<object>().ToList() ?? new List<object>();

        // The view a carousel shows for the item at Position, made once per item from its template.
        static View CarouselItem(CarouselView cv)
        {
            Hook(cv);
            var items = Items(cv.ItemsSource);
            if (cv.Position < 0 || cv.Position >= items.Count) return null;
            var item = items[cv.Position];
            var template = cv.ItemTemplate is DataTemplateSelector sel ? sel.SelectTemplate(item, cv) : cv.ItemTemplate;
            if (template == null) return item as View;
            var cache = carouselItems.GetOrCreateValue(cv);
            if (!cache.TryGetValue(item, out var view))
            {
                view = template.CreateContent() as View;
                if (view == null) return null;
                view.BindingContext = item;
                view.Parent = cv;
                cache[item] = view;
            }
            return view;
        }

        static IEnumerable<Element> VisibleTree(Element e)
        {
            if (e is VisualElement v && !v.IsVisible) yield break;
            yield return e;
            var children = e is CarouselView cv ? new Element[] { CarouselItem(cv) } : ((IElementController)e).LogicalChildren.ToArray();
            foreach (var c in children.Where(c => c != null))
                foreach (var d in VisibleTree(c)) yield return d;
        }

        // One line of the screen; Parts are the texts a tap can name, each with what tapping it does.
        class Shown
        {
            public string Line;
            public List<(string Text, Action Tap)> Parts = new List<(string, Action)>();
            public Action RowTap; // rows: the row's own tap (ItemTapped)
            public Shown(string line, string text, Action tap) { Line = line; if (text != null) Parts.Add((text, tap)); }
        }

        /// <summary>
        /// The top page as text, visible elements in tree order: "label: text", "button: text",
        /// "image: file", "entry: text", "row: label | label" (list rows; grouped lists put
        /// "group: header" first), a carousel's current item, and last "tabs: A* | B" (* = current).
        /// </summary>
        public static List<string> Screen() => OnMain(() => Collect().Select(s => s.Line).ToList());

        static List<Shown> Collect()
        {
            var items = new List<Shown>();
            var chain = Chain();
            if (chain.Count == 0) return items;
            Walk(chain[chain.Count - 1], items, null);
            var tabs = chain.OfType<TabbedPage>().LastOrDefault();
            if (tabs != null)
            {
                var line = new Shown("tabs: " + string.Join(" | ", tabs.Children.Select(c => c.Title + (c == tabs.CurrentPage ? "*" : ""))), null, null);
                foreach (var child in tabs.Children) line.Parts.Add((child.Title, () => tabs.CurrentPage = child));
                items.Add(line);
            }
            return items;
        }

        static void Walk(Element e, List<Shown> items, List<(string, Action)> row)
        {
            if (e is VisualElement ve && !ve.IsVisible) return;
            switch (e)
            {
                case Label l:
                    var text = l.FormattedText != null ? l.FormattedText.ToString() : l.Text;
                    if (string.IsNullOrEmpty(text)) return;
                    if (row != null) row.Add((text, Gesture(l)));
                    else items.Add(new Shown("label: " + text, text, Gesture(l)));
                    return;
                case Button b:
                    if (row == null) items.Add(new Shown("button: " + b.Text, b.Text, b.IsEnabled ? () => ((IButtonController)b).SendClicked() : (Action)null));
                    return;
                case Image i:
                    var src = i.Source is FileImageSource f ? f.File : (i.Source as UriImageSource)?.Uri?.ToString();
                    if (src != null && row == null) items.Add(new Shown("image: " + src, src, Gesture(i)));
                    return;
                case Entry _:
                case Editor _:
                    var input = e is Entry en ? en.Text : ((Editor)e).Text;
                    if (row == null) items.Add(new Shown("entry: " + input, input, null));
                    return;
                case ListView lv:
                    if (row == null) WalkList(lv, items);
                    return;
                case CarouselView cv:
                    var view = CarouselItem(cv);
                    if (view != null) Walk(view, items, row);
                    return;
            }
            foreach (var c in ((IElementController)e).LogicalChildren.ToArray()) Walk(c, items, row);
        }

        static void WalkList(ListView lv, List<Shown> items)
        {
            if (lv.HeaderElement != null) Walk(lv.HeaderElement, items, null);
            var groups = (IReadOnlyList<Cell>)((ITemplatedItemsView<Cell>)lv).TemplatedItems;
            if (lv.IsGroupingEnabled)
            {
                for (int g = 0; g < groups.Count; g++)
                {
                    var group = ((ITemplatedItemsView<Cell>)lv).TemplatedItems.GetGroup(g);
                    items.Add(Row("group: ", group.HeaderContent, null));
                    var cells = (IReadOnlyList<Cell>)group;
                    for (int i = 0; i < cells.Count; i++)
                    {
                        int gi = g, ii = i;
                        var cell = cells[i];
                        items.Add(Row("row: ", cell, () => lv.NotifyRowTapped(gi, ii, cell)));
                    }
                }
            }
            else
            {
                for (int i = 0; i < groups.Count; i++)
                {
                    int ii = i;
                    var cell = groups[i];
                    items.Add(Row("row: ", cell, () => lv.NotifyRowTapped(ii, cell)));
                }
            }
            if (lv.FooterElement != null) Walk(lv.FooterElement, items, null);
        }

        static Shown Row(string prefix, Cell cell, Action tap)
        {
            var parts = new List<(string, Action)>();
            if (cell is ViewCell vc && vc.View != null) Walk(vc.View, null, parts);
            else if (cell is TextCell tc)
                foreach (var t in new[] { tc.Text, tc.Detail }.Where(t => !string.IsNullOrEmpty(t))) parts.Add((t, null));
            var joined = string.Join(" | ", parts.Select(p => p.Item1));
            var shown = new Shown(prefix + joined, null, null) { RowTap = tap };
            shown.Parts.AddRange(parts.Select(p => (p.Item1, p.Item2 ?? tap)));
            shown.Parts.Add((joined, tap));
            return shown;
        }

        // The nearest tap gesture on the element or an ancestor (not beyond its list row or page).
        static Action Gesture(Element e)
        {
            for (var p = e; p != null && !(p is Page) && !(p is Cell); p = p.Parent)
                if (p is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer g)
                    return () => g.SendTapped(v);
            return null;
        }

        /// <summary>
        /// Taps the first visible element whose shown text (or image source) equals text, else a list
        /// row containing it, else nothing (false). Elements that react to nothing are skipped.
        /// </summary>
        public static bool Tap(string text)
        {
            var action = OnMain(() =>
            {
                var items = Collect();
                return items.SelectMany(s => s.Parts).FirstOrDefault(p => p.Text == text && p.Tap != null).Tap
                    ?? items.FirstOrDefault(s => s.RowTap != null && s.Line.Contains(text))?.RowTap;
            });
            if (action == null) return false;
            RunOnMain(() => { try { action(); } catch (Exception e) { Crash(e); } });
            return true;
        }

        /// <summary>
        /// The Android back button: the top modal page handles it or is popped; else MainPage handles
        /// it; else the top activity finishes. False when nothing is on screen.
        /// </summary>
        public static bool Back() => OnMain(() =>
        {
            var main = Application.Current?.MainPage;
            try
            {
                if (Chain().Count > 0)
                {
                    var modals = main.Navigation.ModalStack;
                    if (modals.Count > 0)
                    {
                        if (!modals[modals.Count - 1].SendBackButtonPressed()) main.Navigation.PopModalAsync();
                        return true;
                    }
                    if (main.SendBackButtonPressed()) return true;
                }
            }
            catch (Exception e) { Crash(e); return true; }
            return FinishTop();
        });

        /// <summary>
        /// Shows the camera a QR code: the scanner view on screen that is scanning and analyzing
        /// raises OnScanResult from a worker thread (as ZXing does). False when there is none.
        /// </summary>
        public static bool Scan(string text)
        {
            var view = OnMain(() => Chain().LastOrDefault() is Page p
                ? VisibleTree(p).OfType<ZXingScannerView>().FirstOrDefault(v => v.IsScanning && v.IsAnalyzing) : null);
            if (view == null) return false;
            var result = new ZXing.Result(text, Encoding.UTF8.GetBytes(text), null, ZXing.BarcodeFormat.QR_CODE);
            Task.Run(() => { try { view.RaiseScanResult(result); } catch (Exception e) { Crash(e); } }).Wait();
            return true;
        }
    }
}
