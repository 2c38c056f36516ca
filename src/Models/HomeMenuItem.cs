namespace DalvaRen.Models;

public class HomeMenuItem
{
    public int Id { get; set; }
    public MenuItemType ItemType { get; set; }
    public string MenuText { get; set; }
    public string Url { get; set; }
    public bool Enabled { get; set; }

    /// <summary>
    /// The type's name as the portal sends it, compared without regard to case; text that names
    /// no type leaves ItemType as it is.
    /// </summary>
    public string ItemTypeAsString
    {
        get => ItemType.ToString();
        set
        {
            foreach (MenuItemType type in Enum.GetValues<MenuItemType>())
                if (type.ToString().Equals(value, StringComparison.OrdinalIgnoreCase))
                    ItemType = type;
        }
    }

    /// <summary>
    /// "1" is enabled; anything else is disabled.
    /// </summary>
    public string EnabledAsString
    {
        get => Enabled ? "1" : "0";
        set => Enabled = value == "1";
    }
}
