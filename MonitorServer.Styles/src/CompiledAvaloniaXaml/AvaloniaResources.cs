/*
 * Builds three Avalonia style sets in code. Two of them add a series of StyleInclude entries that
 * point at theme files, and the third sets a TextBlock font size and overrides a group of sizing
 * resource keys. Each Populate method fills a Styles collection that the caller supplies, using an
 * XamlIlContext that records the root object and keeps a stack of parents. Each Build method
 * creates an empty Styles, passes it to the matching Populate and returns it. The two include sets
 * list the same theme files except for the window style file.
 */
namespace CompiledAvaloniaXaml {
    internal partial class AvaloniaResources {
        /// <summary>
        /// Fills the given collection in place rather than creating one, so a caller can populate a
        /// Styles it already holds; sp is handed to the context and reaches the include and
        /// conversion steps only through it.
        /// </summary>
        public static void PopulateCustomBasic(global::System.IServiceProvider sp, global::Avalonia.Styling.Styles styles) {
            // The context bundles the service provider, the namespace info object and this base
            // URI; it is the object passed to each StyleInclude constructor and to each URI
            // conversion below.
            var __context = new XamlIlContext.Context<global::Avalonia.Styling.Styles>(sp, new object[] {
            CustomBasicNamespaceInfo.Singleton
            }, @"avares://MonitorServer.Styles/CustomBasic.xaml");
            // Both root slots point at the caller's collection, so anything that looks up the root
            // through the context finds the Styles being filled.
            __context.RootObject = styles;
            __context.IntermediateRoot = styles;
            {
                // The collection is pushed first and popped only after the last include is added,
                // so while each include is configured the parent stack holds it above styles.
                __context.PushParent(styles);
                {
                    // Every Add below appends to the caller's collection, the Styles passed in.
                    var _18 = new global::Avalonia.Markup.Xaml.Styling.StyleInclude(__context);
                    // _22 is a reused slot for whichever include is being configured; each later
                    // block reassigns it before pushing, so it never refers to a finished include
                    // while a new one is set up.
                    var _22 = _18;
                    __context.PushParent(_22);
                    {
                        // Converting with the invariant culture keeps URI parsing independent of
                        // the machine's locale; assigning Source tells the include which theme
                        // file it loads.
                        _22.Source = (global::System.Uri)new global::Avalonia.Markup.Xaml.Converters.AvaloniaUriTypeConverter().ConvertFrom(__context, global::System.Globalization.CultureInfo.InvariantCulture, "avares://MonitorServer.Styles/Theme/HeaderedContentControlStyles.xaml");
                    }
                    ;
                    // Popping here returns the parent stack to just styles before the next include
                    // is pushed; without it the previous include would still be the current parent
                    // for the next conversion.
                    __context.PopParent();
                    // The include is added only after its Source is set, so it enters the
                    // collection already pointing at its file.
                    styles.Add(_18);
                    var _25 = new global::Avalonia.Markup.Xaml.Styling.StyleInclude(__context);
                    _22 = _25;
                    __context.PushParent(_22);
                    {
                        _22.Source = (global::System.Uri)new global::Avalonia.Markup.Xaml.Converters.AvaloniaUriTypeConverter().ConvertFrom(__context, global::System.Globalization.CultureInfo.InvariantCulture, "avares://MonitorServer.Styles/Theme/ButtonStyles.xaml");
                    }
                    ;
                    __context.PopParent();
                    styles.Add(_25);
                    var _27 = new global::Avalonia.Markup.Xaml.Styling.StyleInclude(__context);
                    _22 = _27;
                    __context.PushParent(_22);
                    {
                        _22.Source = (global::System.Uri)new global::Avalonia.Markup.Xaml.Converters.AvaloniaUriTypeConverter().ConvertFrom(__context, global::System.Globalization.CultureInfo.InvariantCulture, "avares://MonitorServer.Styles/Theme/TextBoxStyles.xaml");
                    }
                    ;
                    __context.PopParent();
                    styles.Add(_27);
                    var _29 = new global::Avalonia.Markup.Xaml.Styling.StyleInclude(__context);
                    _22 = _29;
                    __context.PushParent(_22);
                    {
                        _22.Source = (global::System.Uri)new global::Avalonia.Markup.Xaml.Converters.AvaloniaUriTypeConverter().ConvertFrom(__context, global::System.Globalization.CultureInfo.InvariantCulture, "avares://MonitorServer.Styles/Theme/ComboBoxStyles.xaml");
                    }
                    ;
                    __context.PopParent();
                    styles.Add(_29);
                    var _31 = new global::Avalonia.Markup.Xaml.Styling.StyleInclude(__context);
                    _22 = _31;
                    __context.PushParent(_22);
                    {
                        _22.Source = (global::System.Uri)new global::Avalonia.Markup.Xaml.Converters.AvaloniaUriTypeConverter().ConvertFrom(__context, global::System.Globalization.CultureInfo.InvariantCulture, "avares://MonitorServer.Styles/Theme/WindowStyles.xaml");
                    }
                    ;
                    __context.PopParent();
                    styles.Add(_31);
                    var _32 = new global::Avalonia.Markup.Xaml.Styling.StyleInclude(__context);
                    _22 = _32;
                    __context.PushParent(_22);
                    {
                        _22.Source = (global::System.Uri)new global::Avalonia.Markup.Xaml.Converters.AvaloniaUriTypeConverter().ConvertFrom(__context, global::System.Globalization.CultureInfo.InvariantCulture, "avares://MonitorServer.Styles/Theme/TabItemStyles.xaml");
                    }
                    ;
                    __context.PopParent();
                    styles.Add(_32);
                }
                __context.PopParent();
            }
            ;
            // The type test goes through object so it compiles for any target type; when the
            // target is a StyledElement the context's name scope is attached to it, otherwise the
            // scope is built but not attached.
            if ((object)styles is global::Avalonia.StyledElement) {
                global::Avalonia.Controls.NameScope.SetNameScope((global::Avalonia.StyledElement)(object)styles, __context.AvaloniaNameScope);
            }
            
            // Completing the name scope runs on both branches, after every entry has been added,
            // so the scope is closed once the collection is fully built.
            __context.AvaloniaNameScope.Complete();
        }
        
        /// <summary>
        /// Each call creates and fills a new collection and caches nothing, so two calls return two
        /// independent Styles, each with its own set of includes.
        /// </summary>
        public static global::Avalonia.Styling.Styles BuildCustomBasic(global::System.IServiceProvider sp) {
            var obj = new global::Avalonia.Styling.Styles();
            PopulateCustomBasic(sp, obj);
            return obj;
        }
        
        /// <summary>
        /// Follows the same steps as PopulateCustomBasic; it differs in its namespace info, its
        /// base URI and the window style include.
        /// </summary>
        public static void PopulateCustomBasicZh(global::System.IServiceProvider sp, global::Avalonia.Styling.Styles styles) {
            var __context = new XamlIlContext.Context<global::Avalonia.Styling.Styles>(sp, new object[] {
            CustomBasicZhNamespaceInfo.Singleton
            }, @"avares://MonitorServer.Styles/CustomBasicZh.xaml");
            __context.RootObject = styles;
            __context.IntermediateRoot = styles;
            {
                __context.PushParent(styles);
                {
                    var _18 = new global::Avalonia.Markup.Xaml.Styling.StyleInclude(__context);
                    var _22 = _18;
                    __context.PushParent(_22);
                    {
                        _22.Source = (global::System.Uri)new global::Avalonia.Markup.Xaml.Converters.AvaloniaUriTypeConverter().ConvertFrom(__context, global::System.Globalization.CultureInfo.InvariantCulture, "avares://MonitorServer.Styles/Theme/HeaderedContentControlStyles.xaml");
                    }
                    ;
                    __context.PopParent();
                    styles.Add(_18);
                    var _25 = new global::Avalonia.Markup.Xaml.Styling.StyleInclude(__context);
                    _22 = _25;
                    __context.PushParent(_22);
                    {
                        _22.Source = (global::System.Uri)new global::Avalonia.Markup.Xaml.Converters.AvaloniaUriTypeConverter().ConvertFrom(__context, global::System.Globalization.CultureInfo.InvariantCulture, "avares://MonitorServer.Styles/Theme/ButtonStyles.xaml");
                    }
                    ;
                    __context.PopParent();
                    styles.Add(_25);
                    var _27 = new global::Avalonia.Markup.Xaml.Styling.StyleInclude(__context);
                    _22 = _27;
                    __context.PushParent(_22);
                    {
                        _22.Source = (global::System.Uri)new global::Avalonia.Markup.Xaml.Converters.AvaloniaUriTypeConverter().ConvertFrom(__context, global::System.Globalization.CultureInfo.InvariantCulture, "avares://MonitorServer.Styles/Theme/TextBoxStyles.xaml");
                    }
                    ;
                    __context.PopParent();
                    styles.Add(_27);
                    var _29 = new global::Avalonia.Markup.Xaml.Styling.StyleInclude(__context);
                    _22 = _29;
                    __context.PushParent(_22);
                    {
                        _22.Source = (global::System.Uri)new global::Avalonia.Markup.Xaml.Converters.AvaloniaUriTypeConverter().ConvertFrom(__context, global::System.Globalization.CultureInfo.InvariantCulture, "avares://MonitorServer.Styles/Theme/ComboBoxStyles.xaml");
                    }
                    ;
                    __context.PopParent();
                    styles.Add(_29);
                    var _31 = new global::Avalonia.Markup.Xaml.Styling.StyleInclude(__context);
                    _22 = _31;
                    __context.PushParent(_22);
                    {
                        // This is the one include that differs from PopulateCustomBasic, which
                        // loads WindowStyles.xaml at this position.
                        _22.Source = (global::System.Uri)new global::Avalonia.Markup.Xaml.Converters.AvaloniaUriTypeConverter().ConvertFrom(__context, global::System.Globalization.CultureInfo.InvariantCulture, "avares://MonitorServer.Styles/Theme/WindowStylesZh.xaml");
                    }
                    ;
                    __context.PopParent();
                    styles.Add(_31);
                    var _32 = new global::Avalonia.Markup.Xaml.Styling.StyleInclude(__context);
                    _22 = _32;
                    __context.PushParent(_22);
                    {
                        _22.Source = (global::System.Uri)new global::Avalonia.Markup.Xaml.Converters.AvaloniaUriTypeConverter().ConvertFrom(__context, global::System.Globalization.CultureInfo.InvariantCulture, "avares://MonitorServer.Styles/Theme/TabItemStyles.xaml");
                    }
                    ;
                    __context.PopParent();
                    styles.Add(_32);
                }
                __context.PopParent();
            }
            ;
            if ((object)styles is global::Avalonia.StyledElement) {
                global::Avalonia.Controls.NameScope.SetNameScope((global::Avalonia.StyledElement)(object)styles, __context.AvaloniaNameScope);
            }
            
            __context.AvaloniaNameScope.Complete();
        }
        
        /// <summary>
        /// Like BuildCustomBasic, returns a newly filled collection on every call.
        /// </summary>
        public static global::Avalonia.Styling.Styles BuildCustomBasicZh(global::System.IServiceProvider sp) {
            var obj = new global::Avalonia.Styling.Styles();
            PopulateCustomBasicZh(sp, obj);
            return obj;
        }
        
        /// <summary>
        /// Unlike the two include sets, this method builds Style objects directly and never pushes
        /// a parent, because nothing in it takes the context as an argument.
        /// </summary>
        public static void PopulateFluentCompact(global::System.IServiceProvider sp, global::Avalonia.Styling.Styles styles) {
            var __context = new XamlIlContext.Context<global::Avalonia.Styling.Styles>(sp, new object[] {
            FluentCompactNamespaceInfo.Singleton
            }, @"avares://MonitorServer.Styles/FluentCompact.xaml");
            __context.RootObject = styles;
            __context.IntermediateRoot = styles;
            {
                var textBlockStyle = new global::Avalonia.Styling.Style();
                {
                    // Passing null as the previous selector makes this a standalone type selector
                    // for TextBlock.
                    textBlockStyle.Selector = global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.TextBlock));
                    var fontSizeSetter = new global::Avalonia.Styling.Setter();
                    {
                        fontSizeSetter.Property = global::Avalonia.Controls.TextBlock.FontSizeProperty;
                        // Written as a double literal to match the double type of the font size
                        // property, since Value takes an object and would otherwise box an int.
                        fontSizeSetter.Value = 13d;
                    }
                    textBlockStyle.Setters.Add(fontSizeSetter);
                }
                styles.Add(textBlockStyle);
                // This Style is given no Selector and no Setters; it serves only to carry the
                // resource entries that follow.
                var resourceStyle = new global::Avalonia.Styling.Style();
                {
                    // Each value keeps the type its key's consumer reads: sizes and heights as
                    // doubles, paddings as Thickness.
                    resourceStyle.Resources.Add("ControlContentThemeFontSize"
                    , 13d);
                    resourceStyle.Resources.Add("ContentControlFontSize"
                    , 13d);
                    resourceStyle.Resources.Add("TextControlThemeMinHeight"
                    , 24d);
                    // Thickness takes left, top, right, bottom in that order, so this gives 2
                    // left, 2 top, 6 right and 1 bottom.
                    resourceStyle.Resources.Add("TextControlThemePadding"
                    , new global::Avalonia.Thickness(2, 2, 6, 1));
                    resourceStyle.Resources.Add("ListViewItemMinHeight"
                    , 32d);
                    resourceStyle.Resources.Add("TreeViewItemMinHeight"
                    , 24d);
                    // The time picker and date picker host paddings use the same value, 0 left, 1
                    // top, 0 right and 2 bottom.
                    resourceStyle.Resources.Add("TimePickerHostPadding"
                    , new global::Avalonia.Thickness(0, 1, 0, 2));
                    resourceStyle.Resources.Add("DatePickerHostPadding"
                    , new global::Avalonia.Thickness(0, 1, 0, 2));
                    resourceStyle.Resources.Add("DatePickerHostMonthPadding"
                    , new global::Avalonia.Thickness(9, 0, 0, 1));
                    // With 30 on the right against 10 on the left, the editable text keeps extra
                    // space on its right side.
                    resourceStyle.Resources.Add("ComboBoxEditableTextPadding"
                    , new global::Avalonia.Thickness(10, 0, 30, 0));
                    resourceStyle.Resources.Add("ComboBoxMinHeight"
                    , 24d);
                    // Thickness(12, 1, 0, 3) gives 12 left, 1 top, no right padding and 3 bottom.
                    resourceStyle.Resources.Add("ComboBoxPadding"
                    , new global::Avalonia.Thickness(12, 1, 0, 3));
                    resourceStyle.Resources.Add("NavigationViewItemOnLeftMinHeight"
                    , 32d);
                }
                // The resource style goes in after the TextBlock style, so the collection holds
                // exactly these two entries in that order.
                styles.Add(resourceStyle);
            }
            ;
            if ((object)styles is global::Avalonia.StyledElement) {
                global::Avalonia.Controls.NameScope.SetNameScope((global::Avalonia.StyledElement)(object)styles, __context.AvaloniaNameScope);
            }
            
            // The name scope is completed here as in the other Populate methods, even though
            // nothing in this set is named.
            __context.AvaloniaNameScope.Complete();
        }
        
        /// <summary>
        /// Returns a newly filled collection on each call, holding the TextBlock style and the
        /// resource style.
        /// </summary>
        public static global::Avalonia.Styling.Styles BuildFluentCompact(global::System.IServiceProvider sp) {
            var obj = new global::Avalonia.Styling.Styles();
            PopulateFluentCompact(sp, obj);
            return obj;
        }
    }
}
