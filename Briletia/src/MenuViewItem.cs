namespace Briletia
{
    /// <summary>
    /// One side menu entry; Title is also the key the side menu switches on.
    /// </summary>
    public class MenuViewItem
    {
        public string Title { get; set; }
        public string DefaultImage { get; set; }
        public string SelectedImage { get; set; }
        public bool ShowAsHighlated { get; set; }
    }
}
