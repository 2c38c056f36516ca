using System.Web;

namespace DalvaRen.OACommandLibrary;

public static class OACommandParser
{
    /// <summary>
    /// Reads the query's pairs in order: "js=script" is one page-script command, "cmd=name" starts a
    /// named command whose parameters are the pairs after it up to the next js or cmd. Pairs before
    /// the first command belong to none. Gives null when the link holds no command.
    /// </summary>
    public static List<OACommand>? ParseCmds(string url)
    {
        int q = url?.IndexOf('?') ?? -1;
        if (q < 0)
            return null;

        string query = url.Substring(q + 1);
        int hash = query.IndexOf('#');
        if (hash >= 0)
            query = query.Substring(0, hash);

        List<OACommand> cmds = new();
        OACommand? current = null;
        foreach (string pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = pair.IndexOf('=');
            string name = HttpUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
            string value = eq < 0 ? "" : HttpUtility.UrlDecode(pair.Substring(eq + 1));

            if (name.Equals("js", StringComparison.OrdinalIgnoreCase))
            {
                cmds.Add(new OACommand { IsJS = true, Command = value });
                current = null;
            }
            else if (name.Equals("cmd", StringComparison.OrdinalIgnoreCase))
            {
                current = new OACommand { Command = value };
                cmds.Add(current);
            }
            else
                current?.Params.Add(new KeyValuePair<string, string>(name, value));
        }
        return cmds.Count > 0 ? cmds : null;
    }
}
