// The start here: does the phone's part. It installs the stand-in phone, starts the app through
// MauiProgram.CreateMauiApp(), opens its window, attaches the web engine to the portal stand-in,
// then reads one action a line and prints the screen after each.
using DalvaRen;
using DalvaRen.Models;
using DalvaRen.Views;
using Stubs;

// Install registers this phone behind the Essentials services and the dispatcher, and it comes
// before CreateMauiApp so the app answers from this phone from the start.
var phone = new Phone().Install();
phone.Show = what => Console.WriteLine($"  phone: {what}");
// Each alert waits for one typed line naming the button pressed, and end of input answers with
// Cancel; only text equal to the Accept button counts as yes, so typing Yes at the log-out
// question logs out.
phone.AnswerDialog = args => Console.ReadLine()?.Trim() ?? args.Cancel;

// The casts expect a MainPage whose Detail is a NavigationPage rooted at BrowserPage; any other
// layout throws here.
var window = phone.CreateWindow(MauiProgram.CreateMauiApp());
var main = (MainPage)window.Page!;
var navigation = (NavigationPage)main.Detail;
var browser = (BrowserPage)navigation.RootPage;
// Marks the browser page as on screen so its alerts reach AnswerDialog at once.
Phone.ShowOnScreen(browser);
// Attach loads the WebView's Source straight away, so a page is already served when the screen is
// first printed.
var engine = WebEngine.Attach((WebView)browser.FindByName("Oaweb"), new Portal());

PrintScreen();
while (Console.ReadLine() is string line && line.Trim() != "quit")
{
	// At most two parts keeps spaces in the argument: "tap Log Out" gives action tap and argument
	// "Log Out".
	string[] words = line.Trim().Split(' ', 2);
	string arg = words.Length > 1 ? words[1].Trim() : "";
	switch (words[0])
	{
		case "tap": Tap(arg); break;
		case "pick": Pick(arg); break;
		case "link": engine.FollowLink(arg); break;
		case "back": window.Page!.SendBackButtonPressed(); break;
		case "offline": phone.NetworkAccess = NetworkAccess.None; break;
		case "online": phone.NetworkAccess = NetworkAccess.Internet; break;
		case "": continue;
		default: Console.WriteLine("actions: tap <text or name>, pick <text>, link <href>, back, offline, online, quit"); continue;
	}
	// Lets the app's handlers finish their short delays before the screen is read.
	Thread.Sleep(150);
	PrintScreen();
}

// An element counts as shown only when it and every VisualElement above it are visible.
static bool Shown(Element? element)
{
	for (; element != null; element = element.Parent)
		if (element is VisualElement visual && !visual.IsVisible)
			return false;
	return true;
}

IEnumerable<Element> Views(Page page) => page.GetVisualTreeDescendants().OfType<Element>().Where(Shown);

void Tap(string what)
{
	Page page = navigation.CurrentPage;
	// Toolbar items are tried before views; among views the first shown one wins, matched by
	// button Text or by x:Name.
	if (page.ToolbarItems.FirstOrDefault(item => item.Text == what) is ToolbarItem toolbarItem)
		((IMenuItemController)toolbarItem).Activate();
	else if (Views(page).FirstOrDefault(view => view is Button button && button.Text == what || view is IButtonController && page.FindByName(what) == view) is IButtonController button)
		button.SendClicked();
	else
		Console.WriteLine($"nothing to tap named {what}");
}

void Pick(string text)
{
	// When no list on the current page holds the entry, the flyout's ListViewMenu is used, so menu
	// entries can be picked from any page.
	ListView? list = Views(navigation.CurrentPage).OfType<ListView>().FirstOrDefault(l => Entries(l).Any(e => e.Text == text))
		?? (ListView)main.Flyout.FindByName("ListViewMenu");
	object? item = Entries(list).FirstOrDefault(e => e.Text == text).Item;
	if (item == null)
	{
		Console.WriteLine($"no entry {text}");
		return;
	}
	// Clearing first makes the next assignment a change even for the entry already selected, so
	// picking it again still acts.
	list.SelectedItem = null;
	list.SelectedItem = item;
}

// An entry's text is its MenuText property when the item has one, else ToString(); a null
// ItemsSource gives no entries.
static IEnumerable<(object Item, string Text)> Entries(ListView list) =>
	(list.ItemsSource as System.Collections.IEnumerable ?? Array.Empty<object>()).Cast<object>()
		.Select(item => (item, item.GetType().GetProperty("MenuText")?.GetValue(item) as string ?? item.ToString() ?? ""));

void PrintScreen()
{
	Page page = navigation.CurrentPage;
	Console.WriteLine($"== {page.Title}  toolbar: {string.Join(" ", page.ToolbarItems.Select(item => $"[{item.Text}]"))}");
	// The web page is not in the visual tree, so the engine's address and page variables stand for
	// it.
	if (page == browser)
	{
		Console.WriteLine($"address: {engine.Url}  view: {(browser.FindByName<WebView>("Oaweb").IsVisible ? "visible" : "hidden")}  page zoom: {engine.Read("zoom")}  loading: {engine.Read("loading")}");
		Console.WriteLine($"shut-off bar: {(browser.FindByName<View>("ShutoffToolBar").IsVisible ? "shown" : "hidden")}  zoom bar: {(browser.FindByName<View>("ZoomToolBar").IsVisible ? "shown" : "hidden")}");
	}
	else
		foreach (var view in Views(page))
		{
			string? text = view switch
			{
				Label label => label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(span => span.Text)) : label.Text,
				Button button => $"[{button.Text}]",
				ListView list => string.Join("\n", Entries(list).Select(e => $"- {e.Text}")),
				_ => null
			};
			if (!string.IsNullOrEmpty(text))
				Console.WriteLine(text);
		}
	// Disabled entries print in parentheses, as (Admin) for an account without admin rights.
	var menu = (IEnumerable<HomeMenuItem>)((ListView)main.Flyout.FindByName("ListViewMenu")).ItemsSource;
	Console.WriteLine($"menu: {string.Join(" | ", menu.Select(item => item.Enabled ? item.MenuText : $"({item.MenuText})"))}");
}
