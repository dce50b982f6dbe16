using CompiledAvaloniaXaml;

namespace MonitorServer.Styles
{
    /// <summary>
    /// The style sets that ship only in compiled form; each call builds a new set for the
    /// application's Styles.
    /// </summary>
    public static class StyleSets
    {
        public static Avalonia.Styling.Styles CustomBasic() => t._14_CustomBasic_Build(null);

        public static Avalonia.Styling.Styles CustomBasicZh() => t._12_CustomBasicZh_Build(null);

        public static Avalonia.Styling.Styles FluentCompact() => t._19_FluentCompact_Build(null);

        public static Avalonia.Styling.Styles FluentOverride()
        {
            var styles = new Avalonia.Styling.Styles();
            t.er(null, styles);
            return styles;
        }
    }
}
