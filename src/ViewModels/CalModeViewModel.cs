using DalvaRen.Models;

namespace DalvaRen.ViewModels;

public class CalModeViewModel
{
    public string Title => "Calendar";

    // The pages lie under /CalView/, which BrowserPage treats as the calendar.
    public List<CalModeMenuItem> Items { get; } = new()
    {
        new CalModeMenuItem { MenuText = "Day", Url = "/CalView/Day" },
        new CalModeMenuItem { MenuText = "Week", Url = "/CalView/Week" },
        new CalModeMenuItem { MenuText = "Month", Url = "/CalView/Month" }
    };
}
