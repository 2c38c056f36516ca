namespace DalvaRen.OACommandLibrary;

/// <summary>
/// One command of a command link: a page script (IsJS, Command is the script) or a named command
/// with the parameters that followed it.
/// </summary>
public class OACommand
{
    public bool IsJS { get; set; }
    public string Command { get; set; } = "";
    public List<KeyValuePair<string, string>> Params { get; } = new();

    /// <summary>
    /// The first parameter of that name, compared without regard to case; ("", false) when absent.
    /// </summary>
    public (string value, bool listed) ParamValue(string name)
    {
        foreach (var p in Params)
            if (string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase))
                return (p.Value, true);
        return ("", false);
    }
}
