/*
 * Four skin rarities, with implicit values from 0 (Vegan) to 3 (Best).
 */
namespace SyvaNix.WelraTro.Data
{
    public enum SkinRarity
    {
        Vegan,
        Epic,
        Top,
        Best
    }
}
