using CompiledAvaloniaXaml;

namespace MonitorServer.Styles
{
    /// <summary>
    /// The style sets that ship only in compiled form; each call builds a new set for the
    /// application's Styles.
    /// </summary>
    public static class StyleSets
    {
        public static Avalonia.Styling.Styles CustomBasic() => AvaloniaResources.BuildCustomBasic(null);

        public static Avalonia.Styling.Styles CustomBasicZh() => AvaloniaResources.BuildCustomBasicZh(null);

        public static Avalonia.Styling.Styles FluentCompact() => AvaloniaResources.BuildFluentCompact(null);

        public static Avalonia.Styling.Styles FluentOverride()
        {
            var styles = new Avalonia.Styling.Styles();
            AvaloniaResources.PopulateFluentOverride(null, styles);
            return styles;
        }
    }
}
