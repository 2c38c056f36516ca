using DalvaRen.Controls;
using DalvaRen.Models;
using DalvaRen.OACommandLibrary;
using DalvaRen.Views;
using Stubs;

namespace Tests;

/// <summary>The rules that the jobs rest on.</summary>
public class RuleTests
{
	const string Portal = Stubs.Portal.Address;

	[Fact]
	public void ParseCmds_KeepsOrderAndGivesEachCommandThePairsUpToTheNext()
	{
		// The "lead" pair before the first command belongs to none. The second sms owns nothing
		// because js follows it at once, so "text=late" goes to the last command. Values are
		// URL-decoded, including "+" as a space.
		var cmds = OACommandParser.ParseCmds("https://appcmd.portal.example/?lead=x&js=a%28%27b+c%27%29"
			+ "&cmd=sms&MSG=hi%20there&tel=1&cmd=sms&js=next()&text=late")!;

		Assert.Equal(4, cmds.Count);
		Assert.True(cmds[0].IsJS);
		Assert.Equal("a('b c')", cmds[0].Command);
		Assert.Equal(("sms", false), (cmds[1].Command, cmds[1].IsJS));
		// ParamValue returns the value and whether it was found, and it matches names regardless
		// of case.
		Assert.Equal(("hi there", true), cmds[1].ParamValue("msg"));
		Assert.Equal(("1", true), cmds[1].ParamValue("TEL"));
		Assert.Equal(("", false), cmds[1].ParamValue("lead"));
		Assert.Equal(("", false), cmds[2].ParamValue("msg"));
		Assert.Equal(("", false), cmds[2].ParamValue("text"));
		Assert.Equal("next()", cmds[3].Command);
	}

	[Fact]
	public void ParseCmds_NoCommandGivesNull()
	{
		// Without a command key the result is null, even when other pairs are present.
		Assert.Null(OACommandParser.ParseCmds("https://appcmd.portal.example/"));
		Assert.Null(OACommandParser.ParseCmds("https://appcmd.portal.example/?msg=hi&tel=1"));
	}

	[Fact]
	public void HomeMenuItem_TakesThePortalsText()
	{
		var item = new HomeMenuItem { ItemType = MenuItemType.Zoom, Enabled = true };
		item.ItemTypeAsString = "logout";
		Assert.Equal(MenuItemType.Logout, item.ItemType);
		// Unknown text leaves the previous ItemType as it was.
		item.ItemTypeAsString = "Nothing";
		Assert.Equal(MenuItemType.Logout, item.ItemType);
		item.EnabledAsString = "0";
		Assert.False(item.Enabled);
		item.EnabledAsString = "1";
		Assert.True(item.Enabled);
	}

	[Fact]
	public void CreateMenu_SkipsShortRecordsKeepsTheMenuWithoutValidOnesAndIgnoresTheSameText()
	{
		new Phone().Install();
		var page = new MenuPage();
		var list = page.FindByName<ListView>("ListViewMenu");
		var first = list.ItemsSource;

		// With no usable record, the old ItemsSource object stays in place.
		page.CreateMenu("Zoom;1;Zoom!EOR!About");
		Assert.Same(first, list.ItemsSource);

		// "short;1" is skipped but still uses an index, so the Ids are 0 and 2. The fourth field
		// becomes Url, and any field after it is ignored.
		const string text = "About;1;About;!EOR!short;1!EOR!Logout;0;Log Out;/Account/Logout;extra";
		page.CreateMenu(text);
		var items = ((IEnumerable<HomeMenuItem>)list.ItemsSource).ToList();
		Assert.Equal(new[] { (0, MenuItemType.About, true), (2, MenuItemType.Logout, false) },
			items.Select(item => (item.Id, item.ItemType, item.Enabled)));
		Assert.Equal("/Account/Logout", items[1].Url);

		var built = list.ItemsSource;
		// The same text again keeps the built list instead of rebuilding it.
		page.CreateMenu(text);
		Assert.Same(built, list.ItemsSource);
	}

	/// <summary>A web view showing the portal's login page.</summary>
	static GarroZaWebView LoadedView()
	{
		new Phone().Install();
		var view = new GarroZaWebView { Source = Portal + "/Account/Login" };
		WebEngine.Attach(view, new Stubs.Portal());
		return view;
	}

	[Fact]
	public async Task Zoom_StepsClampAndSetZoomFallsBackOutsideTheRange()
	{
		var view = LoadedView();

		// Steps of 0.1 are clamped to 0.6 to 1.3. 0.9 plus a step is compared to three decimals.
		Assert.Equal(1.3, await view.ZoomIn(1.25));
		Assert.Equal(0.6, await view.ZoomOut(0.65));
		Assert.Equal(1.0, await view.ZoomIn(0.9), 3);
		// Values outside the range fall back to 0.8, while 1.3 itself is kept.
		Assert.Equal(0.8, await view.SetZoom(1.5));
		Assert.Equal(0.8, await view.SetZoom(0.5));
		Assert.Equal(1.3, await view.SetZoom(1.3));
	}

	[Fact]
	public async Task EvalJSAsyncString_UnescapesWhatThePageReturns()
	{
		var view = LoadedView();

		// Escapes are turned into real characters, and \n becomes Environment.NewLine.
		Assert.Equal("tab\tquote\"back\\slash" + Environment.NewLine + "end",
			await view.EvalJSAsyncString("'tab\\tquote\"back\\\\slash\\nend'"));
		// A failing script gives an empty string.
		Assert.Equal("", await view.EvalJSAsyncString("NoSuchFunction()"));
		Assert.False(await view.EvalJSAsyncBool("'true'"));
	}

	[Fact]
	public void Start_FallsBackToThePortalHomeAndTheDefaultZoom()
	{
		// A saved address off the portal is not reused.
		var app = new RunningApp(phone => phone.Set("CurrentUrl", "https://example.org/saved"), attach: false);
		Assert.Equal(Portal, ((UrlWebViewSource)app.View.Source).Url);

		app.Attach();
		Assert.Equal(0.9, app.Portal.Zoom);
	}

	[Fact]
	public void LinkFilter_PortalIgnoresCaseOtherSchemesGoOutUnknownCommandsAndBlankParametersAreNone()
	{
		var app = new RunningApp().LogIn("user");

		// The host is matched regardless of case, and the path is kept.
		app.Engine!.FollowLink("HTTPS://APPX.PORTAL.EXAMPLE/Upper");
		Assert.Equal(Portal + "/Upper", app.Engine.Url);

		app.Engine.FollowLink("glip://call/5550100");
		// The unknown fax command and the clipboard copy with empty text raise no event.
		app.Engine.FollowLink("https://appcmd.portal.example/?cmd=fax&to=1&cmd=sms&msg=%20&cmd=email&cmd=copytoclipboard&text=");
		Assert.Equal(new[] { "browser: glip://call/5550100", "sms: to : ", "email: to : : " }, app.Phone.Events);
		Assert.Equal(Portal + "/Upper", app.Engine.Url);
	}
}
