// Stand-in for the phone's screen and touch: prints the page that shows, each control with a number,
// and does what a user would do to it. Commands:
//   tap N | type N TEXT | pick N ITEM | check N | toggle N | date N DATE | time N HH:MM | tab N
//   menu NAME | route ROUTE | back | answer TEXT | show | quit
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Stubs
{
    public class ConsoleDevice
    {
        readonly TextWriter output;
        readonly List<Element> controls = new List<Element>();
        public readonly List<string> Shown = new List<string>();

        public ConsoleDevice(TextWriter output)
        {
            this.output = output;
            Screen.Shown += line =>
            {
                Shown.Add(line);
                this.output.WriteLine(line);
            };
        }

        // Starts the activity marked as the launcher's, as Android does.
        public void Start()
        {
            MainThread.Enter();
            Phone.Alerts.Clear();
            while (PopupNavigation.Instance.PopupStack.Count > 0)
                PopupNavigation.Instance.PopAsync();
            var activity = Assembly.Load("MILEVAN.Android").GetTypes().Single(t =>
                t.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true);
            ((Xamarin.Forms.Platform.Android.FormsAppCompatActivity)Activator.CreateInstance(activity)).PerformCreate();
            Settle();
        }

        public AlertArguments Alert => Phone.Alerts.FirstOrDefault();

        // Lets the app finish what it does, including the work of a page that shows for the first time,
        // unless it waits for the user (an alert, or the microphone recording until tapped again).
        void Settle()
        {
            Func<bool> waiting = () => Phone.Alerts.Count > 0 || Plugin.AudioRecorder.AudioRecorderService.Listening;
            MainThread.RunUntilIdle(waiting, TimeSpan.FromSeconds(30));
            if (ShownPage != null)
                MainThread.RunUntilIdle(waiting, TimeSpan.FromSeconds(30));
        }

        public Page ShownPage
        {
            get
            {
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                    return PopupNavigation.Instance.PopupStack.Last();
                var page = Application.Current?.MainPage;
                if (page is Shell shell)
                {
                    var section = shell.CurrentItem?.CurrentItem;
                    if (section == null)
                        return shell;
                    page = section.Stack.Count > 1 ? section.Stack.Last()
                        : ((IShellContentController)section.CurrentItem).GetOrCreateContent();
                }
                var modal = page?.Navigation.ModalStack.LastOrDefault();
                return modal ?? page;
            }
        }

        public string Render()
        {
            controls.Clear();
            var text = new StringBuilder();
            var page = ShownPage;
            if (page == null)
                return "(blank screen)\n";
            page.IsPlatformEnabled = true;
            if (Application.Current.MainPage is Shell shell)
            {
                shell.IsPlatformEnabled = true;
                text.AppendLine("menu: " + string.Join(" | ", MenuItems(shell).Select(i =>
                    (i == shell.CurrentItem ? "*" : "") + i.Title)));
            }
            text.AppendLine("== " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : ": " + page.Title) + " ==");
            if (page is TabbedPage tabs)
            {
                text.AppendLine("tabs: " + string.Join("  ", tabs.Children.Select((t, i) =>
                    (t == tabs.CurrentPage ? "*" : "") + "(" + (i + 1) + ") " + t.Title)));
                page = tabs.CurrentPage;
                if (page != null)
                    page.IsPlatformEnabled = true;
            }
            if (page != null)
                Walk(page, text, "");
            if (Alert != null)
                text.AppendLine("alert: " + Alert.Title + " | " + Alert.Message + " | answers: " +
                                string.Join(" / ", new[] { Alert.Accept, Alert.Cancel }.Where(a => a != null)));
            return text.ToString();
        }

        static IEnumerable<ShellItem> MenuItems(Shell shell) =>
            shell.Items.Where(i => i.IsVisible && i.Items.Any(s => s.IsVisible && s.Items.Any(c => c.IsVisible)));

        void Walk(Element element, StringBuilder text, string indent)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var shown = Describe(element);
            if (shown != null)
            {
                controls.Add(element);
                text.AppendLine(indent + "[" + controls.Count + "] " + shown);
            }
            if (element is ListView list)
            {
                var row = 0;
                foreach (var cell in ((ITemplatedItemsView<Cell>)list).TemplatedItems)
                {
                    text.AppendLine(indent + "  row " + ++row + ":");
                    if (cell is ViewCell viewCell)
                        Walk(viewCell.View, text, indent + "    ");
                }
                return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, text, indent);
        }

        static string Describe(Element element)
        {
            switch (element)
            {
                case Label label: return "label: " + (label.Text ?? label.FormattedText?.ToString());
                case Entry entry: return "entry (" + entry.Placeholder + "): " + entry.Text;
                case Editor editor: return "editor (" + editor.Placeholder + "): " + editor.Text;
                case Button button: return "button: " + button.Text;
                case Picker picker:
                    return "picker (" + picker.Title + "): " + string.Join(" | ", picker.Items) + " = " +
                           (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "");
                case RadioButton radio: return "radio: " + radio.Content + (radio.IsChecked ? " (checked)" : "");
                case CheckBox check: return "check box: " + (check.IsChecked ? "[x]" : "[ ]");
                case Switch toggle: return "switch: " + (toggle.IsToggled ? "on" : "off");
                // Shown in the invariant culture, where the Android date picker formats the date
                // in the device's own culture.
                case DatePicker date: return "date: " + date.Date.ToString(date.Format ?? "d", CultureInfo.InvariantCulture);
                // Shown as the raw TimeSpan, ignoring the picker's Format, which the Android time
                // picker applies.
                case TimePicker time: return "time: " + time.Time;
                case Image image: return "image: " + SourceText(image.Source);
                case WebView web: return "web: " + (web.Source as UrlWebViewSource)?.Url;
                case Xamarians.MediaPlayer.VideoPlayer video: return "video: " + video.Source;
                default: return null;
            }
        }

        static string SourceText(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case null: return "";
                default: return "picture";
            }
        }

        // Does one command; false when the user quits.
        public bool Do(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return true;
            var rest = line.Trim().Substring(words[0].Length).Trim();
            var target = words.Length > 1 && int.TryParse(words[1], out var n) && n >= 1 && n <= controls.Count
                ? controls[n - 1] : null;
            var value = words.Length > 2 ? words[2] : "";
            string said = null;
            switch (words[0])
            {
                case "quit": return false;
                case "show": break;
                // Only Clicked and the button's command fire here; a real touch on Android also
                // raises Pressed and Released.
                case "tap" when target is Button button: ((IButtonController)button).SendClicked(); break;
                case "tap" when target is RadioButton radio: radio.IsChecked = true; break;
                // The whole text lands at once, so TextChanged fires once and Completed never
                // does, unlike typing on a phone keyboard, which raises TextChanged for each
                // keystroke.
                case "type" when target is InputView input: input.Text = value; break;
                case "pick" when target is Picker picker && picker.Items.Contains(value): picker.SelectedIndex = picker.Items.IndexOf(value); break;
                case "check" when target is CheckBox check: check.IsChecked = !check.IsChecked; break;
                case "check" when target is RadioButton radio: radio.IsChecked = true; break;
                case "toggle" when target is Switch toggle: toggle.IsToggled = !toggle.IsToggled; break;
                case "date" when target is DatePicker date && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var day): date.Date = day; break;
                case "time" when target is TimePicker time && TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out var at): time.Time = at; break;
                case "tab": said = Tab(rest); break;
                case "menu": said = Menu(rest); break;
                case "route": said = Route(rest); break;
                case "back": Back(); break;
                case "answer": said = Answer(rest); break;
                default: said = "unknown command or number: " + line; break;
            }
            if (said != null)
                output.WriteLine(said);
            Settle();
            return true;
        }

        string Tab(string number)
        {
            var tabs = (ShownPage as TabbedPage);
            if (tabs == null || !int.TryParse(number, out var n) || n < 1 || n > tabs.Children.Count)
                return "no such tab: " + number;
            tabs.CurrentPage = tabs.Children[n - 1];
            return null;
        }

        string Menu(string title)
        {
            var shell = Application.Current.MainPage as Shell;
            var item = shell == null ? null : MenuItems(shell).FirstOrDefault(i => i.Title == title);
            if (item == null)
                return "no such menu item: " + title;
            shell.CurrentItem = item;
            return null;
        }

        // Shell navigation to a route, as a deep link would: it reaches items the menu hides.
        string Route(string route)
        {
            var shell = Application.Current.MainPage as Shell;
            var content = shell?.Items.SelectMany(i => i.Items).SelectMany(s => s.Items).FirstOrDefault(c => c.Route == route);
            if (content == null)
                return "no such route: " + route;
            if (content.IsVisible)
                shell.GoToAsync("//" + route);
            else
            {
                // Shell's GoToAsync finds visible items only: a hidden one's page opens over the current
                // page, shown as the root of its item would be (not modal).
                var page = (Page)content.ContentTemplate.CreateContent();
                Shell.SetPresentationMode(page, PresentationMode.Animated);
                shell.CurrentItem.CurrentItem.Navigation.PushAsync(page);
            }
            return null;
        }

        void Back()
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                if (!popup.SendBackButtonPressed())
                    PopupNavigation.Instance.PopAsync();
                return;
            }
            if (!Application.Current.MainPage.SendBackButtonPressed())
            {
                output.WriteLine("app closed");
                // Ends the whole process, where Android's back button on a root activity only
                // finishes that activity.
                Environment.Exit(0);
            }
        }

        string Answer(string answer)
        {
            var alert = Alert;
            if (alert == null || (answer != alert.Accept && answer != alert.Cancel))
                return "no alert with the answer: " + answer;
            Phone.Alerts.Remove(alert);
            alert.SetResult(answer == alert.Accept && alert.Accept != null);
            return null;
        }
    }
}
