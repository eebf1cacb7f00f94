/*
 * Three bot difficulty levels, from Easy (0, the default) to Hard (2).
 */
namespace SyvaNix.WelraTro.Managers
{
    public enum BotDifficulty
    {
        Easy,
        Medium,
        Hard
    }
}
