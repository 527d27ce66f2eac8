namespace AvatarRun
{
    /// <summary>
    /// The game modes, numbered as Menus.selectedGametype stores them (the button index).
    /// </summary>
    public enum GameTypes
    {
        SpeedRun = 0,
        Survival = 1
    }
}
