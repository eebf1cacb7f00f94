/*
 * Two item quality levels; Gray is value 0, the default.
 */
namespace SyvaNix.WelraTro.Data
{
    public enum ItemQuality
    {
        Gray,
        Rare
    }
}
