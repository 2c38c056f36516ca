/*
 * Read-only About page values, each read from AppInfo or DeviceInfo on every get; DeviceOS joins
 * platform and version, as in "Android 14.0".
 */
namespace DalvaRen.ViewModels;

public class AboutViewModel
{
    public string Title => "About";
    public string AppVersion => AppInfo.VersionString;
    public string DeviceType => DeviceInfo.Idiom.ToString();
    public string DeviceManufacturer => DeviceInfo.Manufacturer;
    public string DeviceModel => DeviceInfo.Model;
    public string DeviceOS => $"{DeviceInfo.Platform} {DeviceInfo.VersionString}";
}
