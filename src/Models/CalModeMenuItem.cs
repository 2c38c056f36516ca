/*
 * One calendar mode: the text its list shows and the portal path it opens.
 */
namespace DalvaRen.Models;

public class CalModeMenuItem
{
    public string MenuText { get; set; }
    public string Url { get; set; }
}
