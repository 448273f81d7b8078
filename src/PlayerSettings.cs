/// <summary>
/// The player's choices, kept across scenes.
/// </summary>
public static class PlayerSettings
{
    /// <summary>
    /// One member per character button, in button order, since the buttons' indices are cast to
    /// it; each member is also the name of its prefab under "Characters/".
    /// </summary>
    public enum CharacterSelected
    {
        Blue,
        Red,
        Yellow,
        Green
    }

    public static CharacterSelected characterSelected;
    public static string playerName = "Player";
}
