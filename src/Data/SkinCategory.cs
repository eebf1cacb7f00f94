/*
 * Skin categories; None, value 0, is the only member and the default.
 */
namespace SyvaNix.WelraTro.Data
{
    public enum SkinCategory
    {
        None
    }
}
