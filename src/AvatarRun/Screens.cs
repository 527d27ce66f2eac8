/*
 * Names each menu screen and the in-game screen the game can show.
 */
namespace AvatarRun
{
    public enum Screens
    {
        Splash,
        MainMenu,
        ThemeSelect,
        PlayerJoin,
        Highscores,
        Buy,
        CantBuy,
        Stats,
        Help,
        Exit,
        Ingame,
        HelpOptions,
        ClearScores
    }
}
