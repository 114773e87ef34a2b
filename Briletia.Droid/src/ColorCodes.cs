namespace Briletia.Droid
{
    /// <summary>
    /// Colours the views set in code, as "#rrggbb".
    /// </summary>
    public static class ColorCodes
    {
        public const string DARK_BLUE_COLOR = "#1A3A6B";
    }
}
