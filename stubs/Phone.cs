// Stand-in for the phone that hosts the app: the Essentials services it would give (preferences,
// connectivity, device and app info, browser, SMS, e-mail, clipboard, settings), the UI thread's
// dispatcher, the window the phone makes for the app, and the dialog that answers alerts.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;

namespace Stubs;

public class Phone : IPreferences, IConnectivity, IDeviceInfo, IAppInfo, IBrowser, ISms, IEmail, IClipboard,
	IDispatcherProvider, IDispatcher
{
	readonly Dictionary<string, object?> preferences = new();
	NetworkAccess networkAccess = NetworkAccess.Internet;
	string? clipboard;

	/// <summary>What the phone did for the app (browser, SMS, e-mail, clipboard, settings, dialogs).</summary>
	public List<string> Events { get; } = new();
	/// <summary>Where the phone shows its events as they happen.</summary>
	public Action<string> Show { get; set; } = _ => { };
	/// <summary>The user's choice in an alert: the text of the button pressed.</summary>
	public Func<AlertArguments, string> AnswerDialog { get; set; } = a => a.Cancel;

	public DevicePlatform Platform { get; set; } = DevicePlatform.Android;

	/// <summary>Makes this phone the one that the Essentials and the dispatcher answer from.</summary>
	public Phone Install()
	{
		foreach (var (type, method) in new[] { (typeof(Preferences), "SetDefault"), (typeof(Browser), "SetDefault"),
			(typeof(Sms), "SetDefault"), (typeof(Email), "SetDefault"), (typeof(Clipboard), "SetDefault"),
			(typeof(Connectivity), "SetCurrent"), (typeof(DeviceInfo), "SetCurrent"), (typeof(AppInfo), "SetCurrent") })
			type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, new object[] { this });
		DispatcherProvider.SetCurrent(this);
		return this;
	}

	/// <summary>Opens the app's window as the phone does, with plain handlers, and the dialog service.</summary>
	public Window CreateWindow(MauiApp app)
	{
		var context = new MauiContext(new PhoneServices(app.Services, ShowAlert));
		var window = (Window)((IApplication)app.Services.GetRequiredService<IApplication>()).CreateWindow(new ActivationState(context));
		var windowHandler = new PlainHandler<IWindow>(new PropertyMapper<IWindow, PlainHandler<IWindow>>());
		windowHandler.SetMauiContext(context);
		window.Handler = windowHandler;
		var pageHandler = new PlainViewHandler(new PropertyMapper<IView, PlainViewHandler>());
		pageHandler.SetMauiContext(context);
		window.Page!.Handler = pageHandler;
		return window;
	}

	/// <summary>A page on screen: its alerts are shown at once.</summary>
	public static void ShowOnScreen(Page page) => page.IsPlatformEnabled = true;

	Task<bool> ShowAlert(Page page, AlertArguments args)
	{
		Record($"dialog: {args.Title}: {args.Message} [{string.Join(" / ", new[] { args.Accept, args.Cancel }.Where(b => b != null))}]");
		string answer = AnswerDialog(args);
		Record($"dialog answered: {answer}");
		return Task.FromResult(args.Accept != null && answer == args.Accept);
	}

	void Record(string what)
	{
		Events.Add(what);
		Show(what);
	}

	public NetworkAccess NetworkAccess
	{
		get => networkAccess;
		set
		{
			networkAccess = value;
			ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(value, ConnectionProfiles));
		}
	}

	// Preferences, kept in memory.
	static string Key(string key, string? sharedName) => $"{sharedName}/{key}";
	public bool ContainsKey(string key, string? sharedName = null) => preferences.ContainsKey(Key(key, sharedName));
	public void Remove(string key, string? sharedName = null) => preferences.Remove(Key(key, sharedName));
	public void Clear(string? sharedName = null)
	{
		foreach (string key in preferences.Keys.Where(k => k.StartsWith($"{sharedName}/")).ToList())
			preferences.Remove(key);
	}
	public void Set<T>(string key, T value, string? sharedName = null) => preferences[Key(key, sharedName)] = value;
	public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
		preferences.TryGetValue(Key(key, sharedName), out var value) && value is T t ? t : defaultValue;

	// Connectivity.
	public IEnumerable<ConnectionProfile> ConnectionProfiles =>
		networkAccess == NetworkAccess.Internet ? new[] { ConnectionProfile.WiFi } : Array.Empty<ConnectionProfile>();
	public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;

	// Device and app info.
	public string Model => "Stand-in 1";
	public string Manufacturer => "Stand-in Phones";
	public string Name => "stand-in phone";
	public string VersionString => "14.0";
	public Version Version => new(14, 0);
	public DeviceIdiom Idiom => DeviceIdiom.Phone;
	public DeviceType DeviceType => DeviceType.Virtual;
	public string PackageName => "com.dalvaren.app";
	string IAppInfo.Name => "DalvaRen";
	string IAppInfo.VersionString => "1.0";
	Version IAppInfo.Version => new(1, 0);
	public string BuildString => "1";
	public AppTheme RequestedTheme => AppTheme.Light;
	public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
	public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
	public void ShowSettingsUI() => Record("settings: app info");

	// Browser, SMS, e-mail, clipboard.
	public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
	{
		Record($"browser: {uri.OriginalString}");
		return Task.FromResult(true);
	}
	public bool IsComposeSupported => true;
	public Task ComposeAsync(SmsMessage? message)
	{
		Record($"sms: to {string.Join(",", message?.Recipients ?? new())}: {message?.Body}");
		return Task.CompletedTask;
	}
	public Task ComposeAsync(EmailMessage? message)
	{
		Record($"email: to {string.Join(",", message?.To ?? new())}: {message?.Subject}: {message?.Body}");
		return Task.CompletedTask;
	}
	public bool HasText => clipboard != null;
	public event EventHandler<EventArgs>? ClipboardContentChanged;
	public Task SetTextAsync(string? text)
	{
		clipboard = text;
		Record($"clipboard: {text}");
		ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
		return Task.CompletedTask;
	}
	public Task<string?> GetTextAsync() => Task.FromResult(clipboard);

	// The UI thread: every action runs at once.
	public IDispatcher? GetForCurrentThread() => this;
	public bool IsDispatchRequired => false;
	public bool Dispatch(Action action)
	{
		action();
		return true;
	}
	public bool DispatchDelayed(TimeSpan delay, Action action)
	{
		Task.Delay(delay).ContinueWith(_ => action());
		return true;
	}
	public IDispatcherTimer CreateTimer() => throw new NotSupportedException("the stand-in phone has no timers");

	/// <summary>The app's services, with the phone's dialog as the keyed DisplayAlert service.</summary>
	class PhoneServices(IServiceProvider app, Func<Page, AlertArguments, Task<bool>> alert) : IKeyedServiceProvider
	{
		public object? GetService(Type serviceType) => app.GetService(serviceType);
		public object? GetKeyedService(Type serviceType, object? serviceKey) =>
			"Microsoft.Maui.Controls.DisplayAlert".Equals(serviceKey) ? alert : (app as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);
		public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
			GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"no service {serviceType}");
	}

	class PlainHandler<T>(IPropertyMapper mapper) : ElementHandler<T, object>(mapper) where T : class, IElement
	{
		protected override object CreatePlatformElement() => new();
	}

	class PlainViewHandler(IPropertyMapper mapper) : ViewHandler<IView, object>(mapper)
	{
		protected override object CreatePlatformView() => new();
	}
}
