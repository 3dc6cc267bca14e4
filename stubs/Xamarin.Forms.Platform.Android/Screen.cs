// Stands in for the Xamarin.Forms Android renderers: the phone's screen is text. It sends pages Appearing and
// Disappearing as they come and go, answers scroll requests and Forms' alerts, draws the visible page and what lies on
// top of it (menu, modal page, popup, dialogs) as lines, and delivers taps, typing and swipes to the topmost layer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.OS;
using Android.Runtime;
using CarouselView.FormsPlugin.Abstractions;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class Screen
    {
        class Hit
        {
            public Element Element;
            public string Text;
            public Action Act;
        }

        class Layer
        {
            public readonly List<string> Lines = new List<string>();
            public readonly List<Hit> Hits = new List<Hit>();
        }

        // An alert or action sheet asked for through Page.DisplayAlert / DisplayActionSheet.
        class FormsDialog
        {
            public string Title, Message;
            public List<string> Buttons;
            public Action<string> Answer;
        }

        static readonly List<FormsDialog> Alerts = new List<FormsDialog>();
        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> ItemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        static readonly ConditionalWeakTable<Element, object> Hooked = new ConditionalWeakTable<Element, object>();
        static List<Page> _shown = new List<Page>();
        static Handler _handler;

        internal static void Attach(object owner, Application application)
        {
            _handler = new Handler(Looper.MainLooper);
            Looper.MainLooper.Idle += (s, e) => Update();
            application.ModalPushed += (s, e) => _handler.Post(Update);
            application.ModalPopped += (s, e) => _handler.Post(Update);
            application.DescendantAdded += (s, e) => Hook(e.Element);
            _handler.Post(Update);

            MessagingCenter.Subscribe<Page, AlertArguments>(owner, Page.AlertSignalName, (page, a) =>
                ShowAlert(a.Title, a.Message, new[] { a.Cancel, a.Accept }, button => a.SetResult(button == a.Accept)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(owner, Page.ActionSheetSignalName, (page, a) =>
                ShowAlert(a.Title, null, a.Buttons.Concat(new[] { a.Destruction, a.Cancel }), button => a.SetResult(button)));
        }

        static void ShowAlert(string title, string message, IEnumerable<string> buttons, Action<string> answer)
        {
            var dialog = new FormsDialog { Title = title, Message = message, Buttons = buttons.Where(b => b != null).ToList(), Answer = answer };
            Alerts.Add(dialog);
            Phone.Print($"[dialog] {title}:{(string.IsNullOrEmpty(message) ? "" : " " + message)} [{string.Join(" | ", dialog.Buttons)}]");
        }

        // Scroll views scroll when asked, so awaiting code goes on; after a navigation the visible pages are looked at
        // again once the navigating code has run, as the renderers show the new page after it.
        static void Hook(Element element)
        {
            if (!(element is ScrollView || element is NavigationPage) || Hooked.TryGetValue(element, out _))
                return;
            Hooked.Add(element, null);
            if (element is ScrollView scrollView)
            {
                scrollView.ScrollToRequested += (s, e) => _handler.Post(() =>
                {
                    var point = e.Mode == ScrollToMode.Element
                        ? scrollView.GetScrollPositionForElement((VisualElement)e.Element, e.Position)
                        : new Point(e.ScrollX, e.ScrollY);
                    scrollView.SetScrolledPosition(point.X, point.Y);
                    scrollView.SendScrollFinished();
                });
            }
            else if (element is NavigationPage navigationPage)
            {
                navigationPage.Pushed += (s, e) => _handler.Post(Update);
                navigationPage.Popped += (s, e) => _handler.Post(Update);
                navigationPage.PoppedToRoot += (s, e) => _handler.Post(Update);
            }
        }

        /// <summary>
        /// Sends Disappearing to the pages no longer visible and Appearing to the newly visible ones: the top modal page,
        /// or the main page, with the current page of each navigation page and the menu and detail of a menu page.
        /// </summary>
        internal static void Update()
        {
            var application = Application.Current;
            var visible = new List<Page>();
            if (application?.MainPage != null)
            {
                var modals = application.NavigationProxy.ModalStack;
                AddVisible(modals.Count > 0 ? modals[modals.Count - 1] : application.MainPage, visible);
            }
            // A shown page has its renderer: alerts it asked for before now go out.
            foreach (var page in visible.Concat(PopupNavigation.Instance.PopupStack))
            {
                page.IsPlatformEnabled = true;
                Hook(page);
                foreach (var element in page.Descendants())
                    Hook(element);
            }
            var gone = _shown.Where(p => !visible.Contains(p)).Reverse().ToList();
            var come = visible.Where(p => !_shown.Contains(p)).ToList();
            _shown = visible;
            foreach (var page in gone)
                page.SendDisappearing();
            foreach (var page in come)
                page.SendAppearing();
        }

        static void AddVisible(Page page, List<Page> visible)
        {
            if (page == null)
                return;
            visible.Add(page);
            if (page is NavigationPage navigationPage)
                AddVisible(navigationPage.CurrentPage, visible);
            else if (page is FlyoutPage flyoutPage)
            {
                AddVisible(flyoutPage.Flyout, visible);
                AddVisible(flyoutPage.Detail, visible);
            }
        }

        /// <summary>The back key, once popups have had it: the top modal page or else the main page handles it.</summary>
        internal static void BackButtonPressed()
        {
            var application = Application.Current;
            if (application?.MainPage == null)
                return;
            var modals = application.NavigationProxy.ModalStack;
            (modals.Count > 0 ? modals[modals.Count - 1] : application.MainPage).SendBackButtonPressed();
        }

        public static IReadOnlyList<string> Draw()
        {
            return Layers().SelectMany(layer => layer.Lines).ToList();
        }

        /// <summary>
        /// Taps the element of the topmost layer shown with this text (exact, else by x:Name, else containing it,
        /// ignoring case); false when none is.
        /// </summary>
        public static bool Tap(string target)
        {
            var hits = Layers().LastOrDefault()?.Hits ?? new List<Hit>();
            var hit = Pick(hits, h => h.Text == target)
                ?? Pick(hits, h => Name(h.Element) == target)
                ?? Pick(hits, h => h.Text != null && h.Text.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0);
            if (hit == null)
                return false;
            hit.Act?.Invoke();
            return true;
        }

        /// <summary>Types the text into the entry or editor of the topmost layer with this x:Name (or placeholder).</summary>
        public static bool Type(string name, string text)
        {
            var inputs = (Layers().LastOrDefault()?.Hits ?? new List<Hit>()).Where(h => h.Element is InputView).ToList();
            var hit = Pick(inputs, h => Name(h.Element) == name)
                ?? Pick(inputs, h => Placeholder(h.Element) == name)
                ?? Pick(inputs, h => Placeholder(h.Element)?.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0);
            if (hit == null)
                return false;
            ((InputView)hit.Element).Text = text;
            return true;
        }

        /// <summary>"left" shows the carousel's next item, "right" its previous one.</summary>
        public static bool Swipe(string direction)
        {
            var carousel = Layers().LastOrDefault()?.Hits.Select(h => h.Element).OfType<CarouselViewControl>().FirstOrDefault();
            var step = direction == "left" ? 1 : direction == "right" ? -1 : 0;
            var count = carousel?.ItemsSource?.Cast<object>().Count() ?? 0;
            if (step == 0 || carousel == null || carousel.Position + step < 0 || carousel.Position + step >= count)
                return false;
            carousel.Position += step;
            return true;
        }

        public static void Back()
        {
            global::Android.App.Activity.Current.OnBackPressed();
        }

        static Hit Pick(List<Hit> hits, Func<Hit, bool> match)
        {
            var found = hits.Where(match).ToList();
            return found.FirstOrDefault(h => h.Act != null) ?? found.FirstOrDefault();
        }

        static string Name(Element element) => element?.StyleId;

        static string Placeholder(Element element) => (element as InputView)?.Placeholder;

        static List<Layer> Layers()
        {
            var layers = new List<Layer>();
            var application = Application.Current;
            if (application?.MainPage != null)
            {
                var main = new Layer();
                DrawPage(application.MainPage, main);
                layers.Add(main);

                var visible = new List<Page>();
                AddVisible(application.MainPage, visible);
                var menu = visible.OfType<FlyoutPage>().FirstOrDefault();
                if (menu != null && menu.IsPresented)
                {
                    var layer = new Layer();
                    layer.Lines.Add("-- menu -- [Menu]");
                    layer.Hits.Add(new Hit { Element = menu, Text = "Menu", Act = () => menu.IsPresented = false });
                    DrawPage(menu.Flyout, layer);
                    layers.Add(layer);
                }

                var modals = application.NavigationProxy.ModalStack;
                if (modals.Count > 0)
                    layers.Add(PageLayer("-- modal --", modals[modals.Count - 1]));
            }

            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
                layers.Add(PageLayer("-- popup --", popups[popups.Count - 1]));

            foreach (var dialog in Phone.Dialogs)
                layers.Add(DialogLayer(dialog.Title, dialog.Message, dialog.ButtonTexts, b => dialog.Click(b)));
            foreach (var dialog in Alerts)
            {
                layers.Add(DialogLayer(dialog.Title, dialog.Message, dialog.Buttons, b =>
                {
                    Alerts.Remove(dialog);
                    dialog.Answer(b);
                }));
            }
            return layers;
        }

        static Layer PageLayer(string separator, Page page)
        {
            var layer = new Layer();
            layer.Lines.Add(separator);
            DrawPage(page, layer);
            return layer;
        }

        static Layer DialogLayer(string title, string message, IEnumerable<string> buttons, Action<string> click)
        {
            var layer = new Layer();
            layer.Lines.Add("-- dialog --");
            foreach (var text in new[] { title, message }.Where(t => !string.IsNullOrEmpty(t)))
                layer.Lines.AddRange(text.Split('\n').Select(line => line.TrimEnd('\r')));
            layer.Lines.Add(string.Join("  ", buttons.Select(b => $"[Button: {b}]")));
            layer.Hits.AddRange(buttons.Select(b => new Hit { Text = b, Act = () => click(b) }));
            return layer;
        }

        static void DrawPage(Page page, Layer layer)
        {
            if (page is NavigationPage navigationPage && navigationPage.CurrentPage != null)
            {
                if (NavigationPage.GetHasNavigationBar(navigationPage.CurrentPage))
                    DrawBar(navigationPage, navigationPage.CurrentPage, layer);
                DrawPage(navigationPage.CurrentPage, layer);
            }
            else if (page is FlyoutPage flyoutPage && flyoutPage.Detail != null)
                DrawPage(flyoutPage.Detail, layer);
            else if (page is ContentPage contentPage && contentPage.Content != null)
                Render(contentPage.Content, layer.Lines, layer, null);
        }

        // The navigation bar: menu button, "== title ==", the page's title view and its toolbar items, on one line.
        static void DrawBar(NavigationPage navigationPage, Page page, Layer layer)
        {
            var parts = new List<string>();
            if (navigationPage.Parent is FlyoutPage flyoutPage && flyoutPage.Detail == navigationPage && navigationPage.StackDepth == 1)
            {
                parts.Add("[Menu]");
                layer.Hits.Add(new Hit { Element = flyoutPage, Text = "Menu", Act = () => flyoutPage.IsPresented = !flyoutPage.IsPresented });
            }
            if (!string.IsNullOrEmpty(page.Title))
                parts.Add($"== {page.Title} ==");
            var titleView = NavigationPage.GetTitleView(page);
            if (titleView != null)
                Render(titleView, parts, layer, null);
            foreach (var item in page.ToolbarItems)
            {
                parts.Add($"[{item.Text}]");
                layer.Hits.Add(new Hit { Element = item, Text = item.Text, Act = item.IsEnabled ? ((IMenuItemController)item).Activate : (Action)null });
            }
            if (parts.Count > 0)
                layer.Lines.Add(string.Join("  ", parts));
        }

        /// <summary>Draws a visible element and what it holds, in visual-tree order; row is the tap of the list row it is in.</summary>
        static void Render(Element element, List<string> lines, Layer layer, Action row)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                return;
            var act = TapAction(element, row);
            layer.Hits.Add(new Hit { Element = element, Act = act });
            switch (element)
            {
                case Label label:
                    DrawLabel(label, lines, layer, act, act != row);
                    break;
                case Button button:
                    var enabled = !button.InputTransparent && OwnTap(button) != null;
                    Add(lines, layer, element, button.Text, act, $"[Button{(enabled ? "" : " (disabled)")}: {button.Text}]");
                    break;
                case ImageButton imageButton when imageButton.Source != null:
                    Add(lines, layer, element, SourceName(imageButton.Source), act, $"[ImageButton: {SourceName(imageButton.Source)}]");
                    break;
                case InputView input:
                    var text = string.IsNullOrEmpty(input.Text) ? ""
                        : input is Entry entry && entry.IsPassword ? new string('*', input.Text.Length) : input.Text;
                    var name = Name(input) ?? input.Placeholder;
                    if (text == "" && name != input.Placeholder)
                        text = $"({input.Placeholder})";
                    lines.Add($"{(input is Editor ? "Editor" : "Entry")} {name}: {text}".TrimEnd());
                    break;
                case Image image:
                    Add(lines, layer, element, SourceName(image.Source), act, Mark($"image: {SourceName(image.Source)}", act != row));
                    break;
                case CachedImage image:
                    Add(lines, layer, element, SourceName(image.Source), act, Mark($"image: {SourceName(image.Source)}", act != row));
                    break;
                case Switch toggle:
                    Add(lines, layer, element, "Switch", () => toggle.IsToggled = !toggle.IsToggled, $"[Switch: {(toggle.IsToggled ? "on" : "off")}]");
                    break;
                case CheckBox box:
                    Add(lines, layer, element, "CheckBox", () => box.IsChecked = !box.IsChecked, $"[CheckBox: {(box.IsChecked ? "checked" : "unchecked")}]");
                    break;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                        lines.Add("(busy...)");
                    break;
                case ListView list:
                    DrawList(list, lines, layer);
                    break;
                case ItemsView items:
                    DrawItems(items, lines, layer);
                    break;
                case CarouselViewControl carousel:
                    lines.Add($"<< {carousel.Position + 1}/{carousel.ItemsSource?.Cast<object>().Count() ?? 0} >>");
                    Render(carousel.Content, lines, layer, row);
                    break;
                case StackLayout stack when stack.Orientation == StackOrientation.Horizontal:
                case FlexLayout flex when flex.Direction == FlexDirection.Row || flex.Direction == FlexDirection.RowReverse:
                    var parts = new List<string>();
                    foreach (var child in element.LogicalChildren.OfType<VisualElement>())
                        Render(child, parts, layer, row);
                    if (parts.Count > 0)
                        lines.Add(string.Join("  ", parts.Select(p => p.Trim())));
                    break;
                default:
                    foreach (var child in element.LogicalChildren.OfType<VisualElement>())
                        Render(child, lines, layer, row);
                    break;
            }
        }

        static void DrawLabel(Label label, List<string> lines, Layer layer, Action act, bool marked)
        {
            var spans = label.FormattedText?.Spans;
            var text = spans == null ? label.Text
                : string.Concat(spans.Select(s => s.GestureRecognizers.Count > 0 ? $"[{s.Text}]" : s.Text));
            if (string.IsNullOrEmpty(text))
                return;
            foreach (var span in spans ?? Enumerable.Empty<Span>())
            {
                var tap = span.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                    layer.Hits.Add(new Hit { Element = label, Text = span.Text, Act = () => tap.SendTapped(label) });
            }
            layer.Hits.Add(new Hit { Element = label, Text = spans == null ? label.Text : string.Concat(spans.Select(s => s.Text)), Act = act });
            lines.AddRange(text.Split('\n').Select(line => Mark(line.TrimEnd('\r'), marked, false)));
        }

        static void Add(List<string> lines, Layer layer, Element element, string text, Action act, string line)
        {
            layer.Hits.Add(new Hit { Element = element, Text = text, Act = act });
            lines.Add(line);
        }

        // Text and images with a tap of their own (more than their list row's) are shown in brackets, other images in
        // parentheses.
        static string Mark(string text, bool tappable, bool image = true) => tappable ? $"[{text}]" : image ? $"({text})" : text;

        static string SourceName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case FontImageSource font: return font.Glyph;
                case null: return "none";
                default: return source.GetType().Name;
            }
        }

        // One line per row, from the cell made by the list's template for the item.
        static void DrawList(ListView list, List<string> lines, Layer layer)
        {
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (!list.IsGroupingEnabled)
            {
                for (var i = 0; i < templated.Count; i++)
                {
                    var cell = templated[i];
                    var index = i;
                    DrawRow(cell, lines, layer, () => list.NotifyRowTapped(index, cell));
                }
                return;
            }
            for (var g = 0; g < templated.Count; g++)
            {
                var group = templated.GetGroup(g);
                var header = new List<string>();
                DrawCell(group.HeaderContent, header, layer, null);
                lines.Add("# " + string.Join(" | ", header));
                for (var i = 0; i < group.Count; i++)
                {
                    var cell = group[i];
                    int groupIndex = g, index = i;
                    DrawRow(cell, lines, layer, () => list.NotifyRowTapped(groupIndex, index, cell));
                }
            }
        }

        static void DrawRow(Cell cell, List<string> lines, Layer layer, Action row)
        {
            var parts = new List<string>();
            DrawCell(cell, parts, layer, row);
            lines.Add("- " + string.Join(" | ", parts.Select(p => p.Trim())));
        }

        static void DrawCell(Cell cell, List<string> parts, Layer layer, Action row)
        {
            switch (cell)
            {
                case ViewCell viewCell:
                    if (viewCell.View != null)
                        Render(viewCell.View, parts, layer, row);
                    break;
                case TextCell textCell:
                    parts.AddRange(new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrEmpty(t)));
                    layer.Hits.Add(new Hit { Element = cell, Text = textCell.Text, Act = row });
                    break;
            }
        }

        // Collection views: each item's view is made once from the template (or its selector) and kept while the item
        // is in the source; a tap on a row selects its item where the view allows selection.
        static void DrawItems(ItemsView itemsView, List<string> lines, Layer layer)
        {
            var views = ItemViews.GetOrCreateValue(itemsView);
            var items = itemsView.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            foreach (var stale in views.Keys.Except(items).ToList())
            {
                itemsView.RemoveLogicalChild(views[stale]);
                views.Remove(stale);
            }
            if (items.Count == 0 && itemsView.EmptyView != null)
            {
                if (itemsView.EmptyView is View emptyView)
                    Render(emptyView, lines, layer, null);
                else
                    lines.Add(itemsView.EmptyView.ToString());
            }
            foreach (var item in items)
            {
                var selectable = itemsView as SelectableItemsView;
                var row = selectable != null && selectable.SelectionMode != SelectionMode.None
                    ? () => selectable.SelectedItem = item : (Action)null;
                var template = itemsView.ItemTemplate is DataTemplateSelector selector
                    ? selector.SelectTemplate(item, itemsView) : itemsView.ItemTemplate;
                if (template == null)
                {
                    Add(lines, layer, itemsView, item?.ToString(), row, "- " + item);
                    continue;
                }
                if (!views.TryGetValue(item, out var view))
                {
                    view = (View)template.CreateContent();
                    view.BindingContext = item;
                    itemsView.AddLogicalChild(view);
                    views[item] = view;
                }
                var parts = new List<string>();
                Render(view, parts, layer, row);
                lines.Add("- " + string.Join(" | ", parts.Select(p => p.Trim())));
            }
        }

        /// <summary>
        /// What a tap on the element does: a button clicks (when enabled), else the nearest tap gesture from the element
        /// up runs, else the list row is tapped. An input-transparent element lets the tap through to what lies under it.
        /// </summary>
        static Action TapAction(Element element, Action row)
        {
            for (var e = element; e != null && !(e is Page) && !(e is ItemsView) && !(e is ListView) && !(e is Cell); e = e.Parent)
            {
                if (e is VisualElement visual && visual.InputTransparent)
                    return Beneath(visual, row);
                var own = OwnTap(e);
                if (own != null || e is Button || e is ImageButton)
                    return own;
            }
            return row;
        }

        static Action OwnTap(Element element)
        {
            switch (element)
            {
                case Button button:
                    return button.IsEnabled && button.Command?.CanExecute(button.CommandParameter) != false ? button.SendClicked : (Action)null;
                case ImageButton imageButton:
                    return imageButton.IsEnabled && imageButton.Command?.CanExecute(imageButton.CommandParameter) != false ? imageButton.SendClicked : (Action)null;
                case View view:
                    var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    return tap == null ? null : (Action)(() => tap.SendTapped(view));
                default:
                    return null;
            }
        }

        // Under an input-transparent view lie the visible siblings before it (drawn below it), then its parent.
        static Action Beneath(VisualElement visual, Action row)
        {
            var parent = visual.Parent;
            if (parent == null)
                return row;
            var siblings = parent.LogicalChildren.TakeWhile(c => c != visual).OfType<VisualElement>().Where(c => c.IsVisible && !c.InputTransparent);
            return siblings.Reverse().Select(OwnTap).FirstOrDefault(a => a != null) ?? TapAction(parent, row);
        }
    }
}
