namespace SyvaNix.WelraTro
{
    /// <summary>
    /// One member per skin, named after the skin's store id.
    /// </summary>
    public enum SkinTypes
    {
        B01,
        B02,
        B03,
        B04,
        B05,
        B06,
        B07,
        B08
    }
}
