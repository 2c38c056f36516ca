using DalvaRen;
using DalvaRen.Models;
using DalvaRen.Views;
using Stubs;

// The stand-in phone, the app and the web engine are process-wide state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>The app started as example/ starts it: the stand-in phone, the window, the engine on the portal stand-in.</summary>
class RunningApp
{
	public Phone Phone { get; } = new Phone().Install();
	public Portal Portal { get; } = new();
	public Window Window { get; }
	public MainPage Main { get; }
	public NavigationPage Navigation { get; }
	public BrowserPage Browser { get; }
	public WebView View { get; }
	public WebEngine? Engine { get; private set; }

	/// <param name="beforeStart">what the phone holds before the app starts (platform, preferences)</param>
	public RunningApp(Action<Phone>? beforeStart = null, bool attach = true)
	{
		beforeStart?.Invoke(Phone);
		Window = Phone.CreateWindow(MauiProgram.CreateMauiApp());
		Main = (MainPage)Window.Page!;
		Navigation = (NavigationPage)Main.Detail;
		Browser = (BrowserPage)Navigation.RootPage;
		Phone.ShowOnScreen(Browser);
		View = Browser.FindByName<WebView>("Oaweb");
		if (attach)
			Attach();
	}

	public WebEngine Attach() => Engine = WebEngine.Attach(View, Portal);

	public Page Current => Navigation.CurrentPage;
	public ListView MenuList => Main.Flyout.FindByName<ListView>("ListViewMenu");
	public IEnumerable<string> Menu => ((IEnumerable<HomeMenuItem>)MenuList.ItemsSource).Select(item => item.MenuText);

	public RunningApp LogIn(string user)
	{
		Engine!.FollowLink($"/Account/Login?user={user}&password={user}-pass");
		return this;
	}

	/// <summary>The user picks an entry of a list, and the app's handler finishes.</summary>
	public void Pick(ListView list, string text)
	{
		list.SelectedItem = null;
		list.SelectedItem = ((System.Collections.IEnumerable)list.ItemsSource).Cast<object>()
			.Single(item => (string?)item.GetType().GetProperty("MenuText")!.GetValue(item) == text);
		// The flyout menu clears its selection once its handler, with its short delay, is done.
		WaitUntil(() => list.SelectedItem == null || list.SelectedItem is not HomeMenuItem);
	}

	public void PickMenu(string text) => Pick(MenuList, text);

	public static void Tap(Page page, string nameOrText)
	{
		if (page.ToolbarItems.FirstOrDefault(item => item.Text == nameOrText) is IMenuItemController item)
			item.Activate();
		else
			((IButtonController)(page.FindByName(nameOrText) ?? page.GetVisualTreeDescendants()
				.OfType<Button>().Single(button => button.Text == nameOrText))).SendClicked();
	}

	public bool Shown(string name) => Browser.FindByName<VisualElement>(name).IsVisible;

	public static void WaitUntil(Func<bool> condition)
	{
		var limit = DateTime.UtcNow.AddSeconds(5);
		while (!condition())
		{
			Assert.True(DateTime.UtcNow < limit, "the app did not get there in time");
			Thread.Sleep(10);
		}
	}
}
