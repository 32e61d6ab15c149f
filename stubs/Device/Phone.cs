// Plain stand-in for the phone's screen and touch: it launches the app as Android does (through
// the Android stand-in), shows the page on top as text and acts on it as a finger would. The
// console (Program.cs) and the tests drive it.
using System.Reflection;
using System.Text;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Plugin.Firebase.CloudMessaging;

namespace Device;

public class Phone
{
    readonly List<string> pendingAlerts = new List<string>();

    /// <summary>What the user answers to the next alerts, action sheets and prompts, in order (a button's text, or the text typed).</summary>
    public Queue<string> Answers { get; } = new Queue<string>();

    /// <summary>Asks the user (what is shown, the buttons): by default the next of Answers, else the first button.</summary>
    public Func<string, string[], string> Ask { get; set; }

    /// <summary>What was shown to the user besides the pages: alerts, action sheets, opened addresses.</summary>
    public List<string> Log { get; } = new List<string>();

    /// <summary>Starts the app with the API (and news feed) at these addresses, its data kept in dataDirectory.</summary>
    public async Task LaunchAsync(string apiUrl, string newsFeedUrl, string dataDirectory, Android.Content.Intent launchIntent = null)
    {
        MauiAndroidPlatform.InitEssentials(dataDirectory);
        Preferences.Default.Set(NorvaTec.Services.HTTPClientService.APIUrlKey, apiUrl);
        if (newsFeedUrl != null)
            Preferences.Default.Set(NorvaTec.Services.NewsRSSReaderService.NewsFeedUrlKey, newsFeedUrl);

        AndroidScreen.AnswerAlert = (title, message, accept, cancel) =>
        {
            string[] buttons = new[] { accept, cancel }.Where(b => b != null).ToArray();
            string answer = Answer($"[alert] {title}: {message}", buttons);
            return Task.FromResult(answer == accept);
        };
        AndroidScreen.AnswerActionSheet = (title, cancel, destruction, buttons) =>
        {
            return Task.FromResult(Answer($"[sheet] {title}", buttons.Append(cancel).Where(b => b != null).ToArray()));
        };
        AndroidScreen.AnswerPrompt = (title, message, accept, cancel, placeholder, initial) =>
        {
            return Task.FromResult(Answer($"[prompt] {title}: {message}", Array.Empty<string>()));
        };
        MauiAndroidPlatform.Output = new LogWriter(Log);
        UiThread.OnError = e => Log.Add("[error] " + e.GetBaseException().Message);

        // A new process starts with no side menu built yet.
        NorvaTec.Classes.UI.SideMenuComponent.instancia = null;
        await AndroidLauncher.LaunchAsync(typeof(NorvaTec.App).Assembly, dataDirectory, launchIntent);
    }

    string Answer(string shown, string[] buttons)
    {
        string answer = Ask != null ? Ask(shown, buttons) : Answers.Count > 0 ? Answers.Dequeue() : buttons.FirstOrDefault();
        if (buttons.Length > 0)
            answer = buttons.FirstOrDefault(b => string.Equals(b, answer, StringComparison.OrdinalIgnoreCase)) ?? buttons[0];
        Log.Add($"{shown} [{string.Join("/", buttons)}] -> {answer}");
        return answer;
    }

    public Page Page => AndroidScreen.CurrentPage;

    /// <summary>The page on top as text: its title, its toolbar items (with badges), and what it shows.</summary>
    public Task<string> ScreenAsync() => AndroidScreen.UiThread.Run(() => Task.FromResult(Render()));

    string Render()
    {
        var text = new StringBuilder();
        var page = Page;
        if (page == null)
            return "(no page)";
        text.AppendLine($"== {page.Title} ==");
        var toolbar = page.ToolbarItems.Select(item => ItemText(item) + (AndroidScreen.BadgeOf(item) is int badge ? $" ({badge})" : ""));
        if (page.ToolbarItems.Count > 0)
            text.AppendLine("[toolbar] " + string.Join(" | ", toolbar));
        if (UserDialogsLoading() is string loading)
            text.AppendLine($"[loading] {loading}");
        foreach (var (element, depth) in Visible(page))
        {
            string line = Describe(element);
            if (line != null)
                text.AppendLine(new string(' ', Math.Min(depth, 6) * 2) + line);
        }
        return text.ToString().TrimEnd();
    }

    /// <summary>A toolbar item's text, else its icon, else the name of what it does.</summary>
    static string ItemText(ToolbarItem item)
    {
        if (!string.IsNullOrEmpty(item.Text))
            return item.Text;
        if (item.IconImageSource != null)
            return item.IconImageSource.ToString();
        var clicked = typeof(MenuItem).GetField("Clicked", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(item) as Delegate;
        return clicked?.GetInvocationList().FirstOrDefault()?.Method.Name;
    }

    static string UserDialogsLoading() => Acr.UserDialogs.UserDialogs.LoadingTitle;

    static string Describe(Element element) => element switch
    {
        Button button when !string.IsNullOrEmpty(button.Text) => $"[{button.Text}]",
        ImageButton image => $"[image {image.Source}]",
        Image image when image.GestureRecognizers.Count > 0 || Overlay(image) != null => $"[image {image.Source}]",
        Entry entry => $"<{Name(entry) ?? entry.Placeholder}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}>",
        Editor editor => $"<{Name(editor) ?? editor.Placeholder}: {editor.Text}>",
        Switch toggle => $"({(toggle.IsToggled ? "on" : "off")}) {SwitchName(toggle)}",
        CheckBox check => $"({(check.IsChecked ? "x" : " ")}) {SwitchName(check)}",
        Label label when !string.IsNullOrWhiteSpace(label.Text ?? label.FormattedText?.ToString()) => (label.Text ?? label.FormattedText.ToString()).Trim(),
        WebView web => $"[web {(web.Source as UrlWebViewSource)?.Url ?? (web.Source as HtmlWebViewSource)?.Html}]",
        CarouselView carousel => "carousel: " + string.Join(", ", carousel.ItemsSource?.Cast<object>() ?? Array.Empty<object>()),
        _ => null
    };

    /// <summary>A button with no text laid over the image in the same layout: a tap on the image hits it.</summary>
    static Button Overlay(Image image) =>
        (image.Parent as Layout)?.Children.OfType<Button>().FirstOrDefault(b => string.IsNullOrEmpty(b.Text) && b.ImageSource == null);

    /// <summary>A switch's name, else the text of the label beside it in its layout.</summary>
    static string SwitchName(Element element) => Name(element) ?? (element.Parent as Layout)?.Children.OfType<Label>().FirstOrDefault()?.Text;

    static string Name(Element element)
    {
        return element.StyleId != null && element.StyleId != element.GetType().Name ? element.StyleId : null;
    }

    /// <summary>The visible elements of a page in order, list rows included (each under its list).</summary>
    static IEnumerable<(Element, int)> Visible(Element root, int depth = 0)
    {
        if (root is VisualElement visual && (!visual.IsVisible || visual.TranslationX >= AndroidScreen.Size.Width))
            yield break;
        yield return (root, depth);
        IEnumerable<Element> children = root switch
        {
            ListView list => Rows(list),
            ItemsView items when items is not CarouselView => Items(items),
            ContentPage page => new[] { page.Content },
            _ => ((IVisualTreeElement)root).GetVisualChildren().OfType<Element>()
        };
        foreach (var child in children.Where(c => c != null))
            foreach (var item in Visible(child, depth + 1))
                yield return item;
    }

    static IEnumerable<Element> Rows(ListView list)
    {
        var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
        var rows = list.IsGroupingEnabled
            ? Enumerable.Range(0, cells.Count).SelectMany(i => new[] { cells.GetGroup(i).HeaderContent }.Concat(cells.GetGroup(i)))
            : cells;
        foreach (Cell cell in rows.Where(c => c != null))
        {
            cell.Parent ??= list;
            yield return cell is ViewCell viewCell ? viewCell.View : cell is TextCell textCell ? new Label { Text = textCell.Text + " " + textCell.Detail, Parent = cell } : null;
        }
    }

    static IEnumerable<Element> Items(ItemsView items)
    {
        foreach (var item in items.ItemsSource ?? Array.Empty<object>())
        {
            var template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : items.ItemTemplate;
            var view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            view.Parent = items;
            yield return view;
        }
    }

    /// <summary>Taps what shows this text: a button, a toolbar item, a tappable label or layout, or a list row.</summary>
    public async Task TapAsync(string text)
    {
        await AndroidScreen.UiThread.Run(() =>
        {
            var page = Page;
            var toolbarItem = page.ToolbarItems.FirstOrDefault(i => Matches(ItemText(i), text));
            if (toolbarItem != null)
            {
                ((IMenuItemController)toolbarItem).Activate();
                return Task.CompletedTask;
            }
            foreach (var (element, _) in Visible(page))
            {
                if (!Matches(Describe(element)?.Trim('[', ']'), text))
                    continue;
                for (Element target = element; target != null && target != page; target = target.Parent)
                {
                    if (Activate(target))
                        return Task.CompletedTask;
                }
            }
            throw new InvalidOperationException($"Nothing to tap shows \"{text}\"");
        });
        await AndroidScreen.UiThread.Settle();
    }

    static bool Matches(string shown, string text) => shown != null && shown.Contains(text, StringComparison.OrdinalIgnoreCase);

    static bool Activate(Element target)
    {
        switch (target)
        {
            case Button button when button.IsEnabled:
                ((IButtonController)button).SendClicked();
                return true;
            case ImageButton imageButton:
                ((IButtonController)imageButton).SendClicked();
                return true;
            case Image image when Overlay(image) is Button overlay:
                ((IButtonController)overlay).SendClicked();
                return true;
            case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap:
                typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                    .Invoke(tap, new object[] { view, null });
                return true;
        }
        if (target.Parent is ListView list && target.BindingContext != null)
        {
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (int g = 0; g < (list.IsGroupingEnabled ? cells.Count : 1); g++)
            {
                var group = list.IsGroupingEnabled ? cells.GetGroup(g) : cells;
                for (int i = 0; i < group.Count; i++)
                {
                    if (group[i].BindingContext == target.BindingContext)
                    {
                        list.NotifyRowTapped(g, i, group[i]);
                        return true;
                    }
                }
            }
        }
        if (target.Parent is SelectableItemsView items && items.SelectionMode != SelectionMode.None)
        {
            items.SelectedItem = target.BindingContext;
            return true;
        }
        return false;
    }

    /// <summary>Types into the entry or editor with this name or placeholder.</summary>
    public async Task TypeAsync(string name, string value)
    {
        await AndroidScreen.UiThread.Run(() =>
        {
            var input = Visible(Page).Select(v => v.Item1).OfType<InputView>()
                .FirstOrDefault(i => Matches(Name(i), name) || Matches(i.Placeholder, name))
                ?? throw new InvalidOperationException($"No entry \"{name}\"");
            input.Text = value;
            if (input is Entry entry)
                entry.SendCompleted();
        });
        await AndroidScreen.UiThread.Settle();
    }

    /// <summary>Turns the switch or check box with this name.</summary>
    public async Task ToggleAsync(string name)
    {
        await AndroidScreen.UiThread.Run(() =>
        {
            var element = Visible(Page).Select(v => v.Item1).FirstOrDefault(e => (e is Switch || e is CheckBox) && Matches(SwitchName(e), name))
                ?? throw new InvalidOperationException($"No switch \"{name}\"");
            if (element is Switch toggle)
                toggle.IsToggled = !toggle.IsToggled;
            else
                ((CheckBox)element).IsChecked = !((CheckBox)element).IsChecked;
        });
        await AndroidScreen.UiThread.Settle();
    }

    /// <summary>The back button: closes the top modal page, else goes back one page.</summary>
    public async Task BackAsync()
    {
        await AndroidScreen.UiThread.Run(async () =>
        {
            var root = Application.Current.Windows[0].Page;
            if (root.Navigation.ModalStack.Count > 0)
            {
                var modal = root.Navigation.ModalStack.Last();
                if (modal is NavigationPage navigation && navigation.Navigation.NavigationStack.Count > 1)
                    await navigation.PopAsync();
                else
                    await root.Navigation.PopModalAsync();
            }
            else if (root.Navigation.NavigationStack.Count > 1)
            {
                await root.Navigation.PopAsync();
            }
        });
        await AndroidScreen.UiThread.Settle();
    }

    /// <summary>A push arrives while the app runs.</summary>
    public async Task ReceivePushAsync(FCMNotification push)
    {
        await AndroidScreen.UiThread.Run(() => FirebaseCloudMessagingImplementation.DeliverPush(push));
        await AndroidScreen.UiThread.Settle();
    }

    /// <summary>The user taps a push in the notification shade: its intent reaches the running activity.</summary>
    public Task TapPushAsync(FCMNotification push) => AndroidLauncher.DeliverIntentAsync(FirebaseCloudMessagingImplementation.CreateTapIntent(push));

    class LogWriter : TextWriter
    {
        readonly List<string> log;

        public LogWriter(List<string> log)
        {
            this.log = log;
        }

        public override Encoding Encoding => Encoding.UTF8;

        public override void WriteLine(string value) => log.Add(value);
    }
}
