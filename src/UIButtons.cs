/// <summary>
/// Names eight UI buttons; by default CatShop is 0 and Progress is 7.
/// </summary>
public enum UIButtons
{
    CatShop,
    Levels,
    Magneto,
    Settings,
    Upgrades,
    Wiki,
    CrystalShop,
    Progress
}
