// Stand-in for what Xamarin.Forms' Android platform and renderers do for the app, in their plainest
// form: the shown page appears (the old one disappears), alerts print `! Title: Message` and are
// answered with their accept button, and web views load and follow links, raising Navigating and
// Navigated, with a history to go back through. No page is drawn: the screen is text, the shown
// page's class and each visible element that has an x:Name.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace Phone
{
    static class Screen
    {
        const string Usage = "? type NAME TEXT | tap NAME | pick NAME INDEX | go URL | scan TEXT | back | quit";
        static readonly List<WebRenderer> webViews = new List<WebRenderer>();
        static Page shown;

        static Screen() => MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Screen), Page.AlertSignalName, (page, alert) =>
        {
            Console.WriteLine("! " + alert.Title + ": " + alert.Message);
            alert.SetResult(true);
        });

        static Page Current => shown is NavigationPage navigation ? navigation.CurrentPage : shown;

        internal static void Show(Application app)
        {
            app.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    Show(app.MainPage);
            };
            Show(app.MainPage);
        }

        static void Show(Page page)
        {
            shown?.SendDisappearing();
            webViews.ForEach(web => web.Active = false);
            webViews.Clear();
            shown = page;
            page.IsPlatformEnabled = Current.IsPlatformEnabled = true;
            page.SendAppearing();
            webViews.AddRange(Elements(page).OfType<WebView>().Select(view => new WebRenderer(view)));
        }

        static IEnumerable<Element> Elements(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Elements));

        static IEnumerable<(string Name, VisualElement Element)> Named(Page page) =>
            from field in page.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
            where field.IsDefined(typeof(GeneratedCodeAttribute)) && field.GetValue(page) is VisualElement
            select (field.Name, (VisualElement)field.GetValue(page));

        static bool Visible(Element element) =>
            element == null || element is Page || element is VisualElement { IsVisible: true } && Visible(element.Parent);

        internal static string Text()
        {
            var text = new StringBuilder("== " + Current?.GetType().Name + "\n");
            foreach (var (name, element) in Named(Current).Where(named => Visible(named.Element)))
                text.Append(name + Value(element) + "\n");
            return text.ToString();
        }

        static string Value(VisualElement element) => element switch
        {
            Label label => ": " + label.Text,
            Entry entry => ": " + entry.Text,
            Button button => ": [" + button.Text + "]",
            Picker picker => ": " + string.Join(" | ", picker.Items) + (picker.SelectedIndex < 0 ? "" : " > " + picker.Items[picker.SelectedIndex]),
            Image image => ": " + ((image.Source as UriImageSource)?.Uri?.ToString() ?? (image.Source as FileImageSource)?.File),
            WebView view => ": " + webViews.FirstOrDefault(web => web.View == view)?.Url,
            ZXingScannerView scanner => scanner.IsScanning ? ": scanning" : "",
            _ => ""
        };

        /// <summary>Runs one typed command; false when the app closes.</summary>
        internal static bool Command(string line)
        {
            var words = line.Trim().Split(' ', 2);
            var rest = words.Length > 1 ? words[1] : "";
            var args = rest.Split(' ', 2);
            var text = args.Length > 1 ? args[1] : "";
            var element = Named(Current).FirstOrDefault(named => named.Name == args[0] && Visible(named.Element)).Element;
            switch (words[0])
            {
                case "type" when element is Entry entry:
                    entry.Text = text;
                    break;
                case "tap" when element is Button button:
                    button.SendClicked();
                    break;
                case "pick" when element is Picker picker && int.TryParse(text, out var index):
                    picker.SelectedIndex = index;
                    break;
                case "go" when webViews.FirstOrDefault(web => Visible(web.View)) is WebRenderer web:
                    web.Load(rest, WebNavigationEvent.NewPage);
                    break;
                case "scan" when Named(Current).Select(named => named.Element).OfType<ZXingScannerView>().FirstOrDefault() is ZXingScannerView scanner:
                    scanner.SendScanResult(new Result(rest, null, null, BarcodeFormat.QR_CODE));
                    break;
                case "back":
                    return Application.Current.MainPage.SendBackButtonPressed();
                case "quit":
                    return false;
                case "":
                    break;
                default:
                    Console.WriteLine(Usage);
                    break;
            }
            return true;
        }

        class WebRenderer
        {
            readonly List<string> history = new List<string>();
            int index = -1;

            internal WebRenderer(WebView view)
            {
                View = view;
                view.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == WebView.SourceProperty.PropertyName)
                        LoadSource();
                };
                view.GoBackRequested += (sender, e) =>
                {
                    if (index > 0)
                        Load(history[index - 1], WebNavigationEvent.Back);
                };
                view.EvaluateJavaScriptRequested += script => Task.FromResult("null");
                LoadSource();
            }

            internal WebView View { get; }

            internal bool Active { get; set; } = true;

            internal string Url => index < 0 ? null : history[index];

            void LoadSource()
            {
                if (View.Source is UrlWebViewSource source)
                    Device.BeginInvokeOnMainThread(() => Load(source.Url, WebNavigationEvent.NewPage));
            }

            internal void Load(string url, WebNavigationEvent navigation)
            {
                if (!Active)
                    return;
                var navigating = new WebNavigatingEventArgs(navigation, new UrlWebViewSource { Url = url }, url);
                View.SendNavigating(navigating);
                if (navigating.Cancel || !Active)
                    return;
                if (navigation == WebNavigationEvent.Back)
                    index--;
                else
                {
                    history.RemoveRange(index + 1, history.Count - index - 1);
                    history.Add(url);
                    index++;
                }
                ((IWebViewController)View).CanGoBack = index > 0;
                View.SendNavigated(new WebNavigatedEventArgs(navigation, navigating.Source, url, WebNavigationResult.Success));
            }
        }
    }
}
