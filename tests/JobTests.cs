/*
 * Each test builds a RunningApp, drives it by flyout picks, taps, followed links and phone
 * settings, and checks the engine's address, the menu, saved preferences and the events the Phone
 * recorded. The Portal session and the Phone's event list carry over between steps of a test, so
 * later assertions rest on earlier actions.
 */
using DalvaRen.Views;
using Stubs;

namespace Tests;

/// <summary>One test a job of the app, driven as a user drives it.</summary>
public class JobTests
{
	/// <summary>
	/// This constant hides the Portal class name inside the class, hence the qualified
	/// Stubs.Portal.Address.
	/// </summary>
	const string Portal = Stubs.Portal.Address;

	[Fact]
	public void Start_OpensTheSavedPageAtTheSavedZoomOnceThePortalAnswers()
	{
		// Preferences are set before the app starts; with attach: false no engine loads yet, so
		// the state before any page can be checked.
		var app = new RunningApp(phone =>
		{
			phone.Set("CurrentUrl", Portal + "/CalView/Day");
			phone.Set("Zoom", 1.2);
		}, attach: false);
		// With no session the portal menu holds only Log In, Zoom and About.
		Assert.Equal(new[] { "Log In", "Zoom", "About" }, app.Menu);
		Assert.False(app.View.IsVisible);

		// Logging in on the portal directly means the first page the engine loads finds a session.
		app.Portal.Get(Portal + "/Account/Login?user=user&password=user-pass");
		app.Attach();

		Assert.Equal(Portal + "/CalView/Day", app.Engine!.Url);
		Assert.True(app.View.IsVisible);
		Assert.Equal(1.2, app.Portal.Zoom);
	}

	[Fact]
	public void PageLoad_ReadsTheSessionAndRebuildsTheMenu()
	{
		// The pending account is 1002 and this is the first login, so the session id reads
		// S1002-1.
		var app = new RunningApp().LogIn("pending");

		Assert.True(app.Browser.IsLoggedIn);
		Assert.False(app.Browser.IsAdmin);
		Assert.True(app.Browser.IsShutoffPending);
		Assert.Equal("1002", app.Browser.AccountIDN);
		Assert.Equal("S1002-1", app.Browser.SessionIDN);
		Assert.Contains("Log Out", app.Menu);
		Assert.True(app.Shown("ShutoffToolBar"));

		// After the login page loads, the app holds no session values and has set app type 1 on
		// the portal through the page.
		app.Engine!.FollowLink("/Account/Login");
		Assert.False(app.Browser.IsLoggedIn);
		Assert.Equal("", app.Browser.AccountIDN);
		Assert.Equal(1, app.Portal.AppType);
		Assert.False(app.Shown("ShutoffToolBar"));
	}

	[Fact]
	public void FlyoutEntries_DoWhatTheirTypeSays()
	{
		var app = new RunningApp().LogIn("user");

		// WebViewUrl loads in the view, BrowserUrl opens the phone browser, the disabled Admin
		// entry leaves the address, Zoom shows the bar and About pushes a page.
		app.PickMenu("Calendar");
		Assert.Equal(Portal + "/CalView/Month", app.Engine!.Url);
		app.PickMenu("Help");
		Assert.Contains("browser: https://help.portal.example/", app.Phone.Events);
		app.PickMenu("Admin");
		Assert.Equal(Portal + "/CalView/Month", app.Engine.Url);
		app.PickMenu("Zoom");
		Assert.True(app.Shown("ZoomToolBar"));
		app.PickMenu("About");
		Assert.IsType<AboutPage>(app.Current);
	}

	[Fact]
	public void LogOut_AsksFirstAndLeavesOnlyOnYes()
	{
		var app = new RunningApp().LogIn("user");
		// No is not the Accept text, so the alert gives false and the page stays.
		app.Phone.AnswerDialog = args => "No";
		app.PickMenu("Log Out");
		Assert.Contains("dialog: Log Out: Log out now? [Yes / No]", app.Phone.Events);
		Assert.Equal(Portal + "/Home", app.Engine!.Url);

		app.Phone.AnswerDialog = args => "Yes";
		app.PickMenu("Log Out");
		Assert.Equal(Portal + "/Account/Login", app.Engine.Url);
		Assert.Null(app.Portal.User);
	}

	[Fact]
	public void MenuPickOverAPushedPage_ReturnsToTheBrowser()
	{
		var app = new RunningApp();
		app.PickMenu("About");
		RunningApp.Tap(app.Current, "Terms and Conditions");
		Assert.IsType<TermsPage>(app.Current);

		// A flyout pick over the pushed About and Terms pages returns to the browser before
		// loading.
		app.PickMenu("Log In");

		Assert.Same(app.Browser, app.Current);
		Assert.Equal(Portal + "/Account/Login", app.Engine!.Url);
	}

	[Fact]
	public void Links_PortalLoadsOutsideGoesToTheBrowserOfflineAndInvalidStay()
	{
		var app = new RunningApp().LogIn("user");
		app.Engine!.FollowLink("/Reports");
		Assert.Equal(Portal + "/Reports", app.Engine.Url);
		Assert.Equal(Portal + "/Reports", app.Phone.Get("CurrentUrl", ""));

		app.Engine.FollowLink("https://example.org/page");
		Assert.Contains("browser: https://example.org/page", app.Phone.Events);
		// A host that only begins with the portal's or the command host's name is another site.
		app.Engine.FollowLink(Portal + ".other.example/Home");
		Assert.Contains("browser: " + Portal + ".other.example/Home", app.Phone.Events);
		app.Engine.FollowLink("https://appcmd.portal.example.other.example/?cmd=copytoclipboard&text=AppID2()");
		Assert.DoesNotContain(app.Phone.Events, e => e.StartsWith("clipboard"));
		Assert.Equal(Portal + "/Reports", app.Phone.Get("CurrentUrl", ""));

		// A space makes the address invalid: a one-button dialog and no load.
		app.Engine.FollowLink(Portal + "/not a url");
		Assert.Contains("dialog: Invalid Url: " + Portal + "/not a url [OK]", app.Phone.Events);

		// Going offline raises ConnectivityChanged; the next link gives a No Internet dialog and
		// the address stays.
		app.Phone.NetworkAccess = NetworkAccess.None;
		app.Engine.FollowLink("/Home");
		Assert.Contains(app.Phone.Events, e => e.StartsWith("dialog: No Internet"));
		Assert.Equal(Portal + "/Reports", app.Engine.Url);
	}

	[Fact]
	public void CommandLinks_RunInThePageAndReachThePhone()
	{
		var app = new RunningApp().LogIn("user");

		// The js pair runs in the current page first, then each cmd with its pairs; quoted values
		// such as %275550100%27 decode to JavaScript strings, while AppID1() is evaluated in the
		// page, giving 1003.
		app.Engine!.FollowLink("https://appcmd.portal.example/?js=oaModalLoadingPrompt()"
			+ "&cmd=sms&msg=AppID1()&tel=%275550100%27"
			+ "&cmd=email&address=%27help%40portal.example%27&subject=%27Id%27&body=AppID2()"
			+ "&cmd=copytoclipboard&text=%27line1%5Cnline2%27");

		Assert.Equal("true", app.Engine.Read("loading"));
		Assert.Equal(Portal + "/Home", app.Engine.Url);
		// The whole list is compared, so nothing else was recorded since the app started.
		Assert.Equal(new[]
		{
			"sms: to 5550100: 1003",
			"email: to help@portal.example: Id: S1003-1",
			"clipboard: line1" + Environment.NewLine + "line2"
		}, app.Phone.Events);
	}

	[Fact]
	public void ZoomBar_StepsWithinBoundsTellsThePageSavesAndReloadsTheCalendar()
	{
		var app = new RunningApp().LogIn("user");
		app.PickMenu("Calendar");
		app.PickMenu("Zoom");
		int loads = 0;
		app.View.Navigated += (s, e) => loads++;

		RunningApp.Tap(app.Browser, "ZoomInBtn");
		// Compared to three decimals, since stepping adds floating-point error.
		Assert.Equal(1.0, app.Portal.Zoom, 3);
		Assert.Equal(1.0, app.Phone.Get("Zoom", 0.0), 3);
		Assert.Equal(1, loads);
		for (int i = 0; i < 8; i++)
			RunningApp.Tap(app.Browser, "ZoomOutBtn");
		Assert.Equal(0.6, app.Phone.Get("Zoom", 0.0), 3);
		Assert.Equal(0.6, app.Portal.Zoom, 3);

		RunningApp.Tap(app.Browser, "ZoomCloseBtn");
		Assert.False(app.Shown("ZoomToolBar"));
	}

	[Fact]
	public void BackAndRefresh_MoveInTheHistory()
	{
		var app = new RunningApp().LogIn("user");
		app.Engine!.FollowLink("/A");
		app.Engine.FollowLink("/B");

		// History is Home, A, B; the Back tap and the hardware back button each go one page back.
		RunningApp.Tap(app.Browser, "Back");
		Assert.Equal(Portal + "/A", app.Engine.Url);
		app.Window.Page!.SendBackButtonPressed();
		Assert.Equal(Portal + "/Home", app.Engine.Url);

		// A new page after going back drops A and B; Refresh reloads /C without moving in the
		// history.
		app.Engine.FollowLink("/C");
		WebNavigationEvent? reload = null;
		app.View.Navigated += (s, e) => reload = e.NavigationEvent;
		RunningApp.Tap(app.Browser, "Refresh");
		Assert.Equal(WebNavigationEvent.Refresh, reload);
		Assert.Equal(Portal + "/C", app.Engine.Url);
	}

	[Fact]
	public void ShutoffBar_DetailsOpensTheWarning()
	{
		var app = new RunningApp().LogIn("pending");
		RunningApp.Tap(app.Browser, "details");
		Assert.Equal(Portal + "/MyAccount/ShutoffWarning", app.Engine!.Url);
	}

	[Fact]
	public void Calendar_ViewItemOpensTheModesAndAModeReturnsToTheBrowser()
	{
		var app = new RunningApp().LogIn("user");
		app.PickMenu("Calendar");
		RunningApp.Tap(app.Browser, "view");
		var modes = Assert.IsType<CalModePage>(app.Current);

		// Picking Week pops back to the browser and loads that mode's path.
		app.Pick(modes.FindByName<ListView>("CalModeListView"), "Week");
		Assert.Same(app.Browser, app.Current);
		Assert.Equal(Portal + "/CalView/Week", app.Engine!.Url);

		app.PickMenu("Home");
		Assert.DoesNotContain(app.Browser.ToolbarItems, item => item.Text == "view");
	}

	[Fact]
	public void About_ShowsThePhoneAndOpensSettingsAndTerms()
	{
		var app = new RunningApp();
		app.PickMenu("About");
		// Each label reads as its spans joined, or as its Text without FormattedText.
		var texts = app.Current.GetVisualTreeDescendants().OfType<Label>()
			.Select(label => string.Concat(label.FormattedText?.Spans.Select(span => span.Text) ?? new[] { label.Text })).ToList();
		Assert.Contains("OA Mobile 1.0", texts);
		Assert.Contains("Type: Phone", texts);
		Assert.Contains("Manufacturer: Stand-in Phones", texts);
		Assert.Contains("Model: Stand-in 1", texts);
		Assert.Contains("Operating System: Android 14.0", texts);

		RunningApp.Tap(app.Current, "App info");
		Assert.Contains("settings: app info", app.Phone.Events);
		RunningApp.Tap(app.Current, "Terms and Conditions");
		Assert.IsType<TermsPage>(app.Current);
	}

	[Fact]
	public void BackMenu_OnWinUIAPushedPageSwapsTheMenuToBack()
	{
		// On WinUI a pushed page replaces the whole menu by one Back entry; picking it pops to the
		// browser and brings the session's menu back.
		var app = new RunningApp(phone => phone.Platform = DevicePlatform.WinUI).LogIn("user");
		app.PickMenu("About");
		Assert.Equal(new[] { "Back" }, app.Menu);

		app.PickMenu("Back");
		Assert.Same(app.Browser, app.Current);
		Assert.Contains("Log Out", app.Menu);
	}
}
