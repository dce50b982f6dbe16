namespace CompiledAvaloniaXaml {
    internal partial class AvaloniaResources {
        /// <summary>
        /// Fills an existing Styles collection with the six theme includes. The order they are
        /// added sets precedence: when two includes set the same property for the same selector,
        /// the later one wins, so the tab item styles override the window styles, and so on back to
        /// the headered content styles.
        /// </summary>
        public static void PopulateCustomBasic(global::System.IServiceProvider sp, global::Avalonia.Styling.Styles _5) {
            // The avares URI names this document for resolving resources and for load errors. It
            // must match the resource path the styles are embedded under.
            var __context = new XamlIlContext.Context<global::Avalonia.Styling.Styles>(sp, new object[] {
            CustomBasicNamespaceInfo.Singleton
            }, @"avares://MonitorServer.Styles/CustomBasic.xaml");
            __context.RootObject = _5;
            __context.IntermediateRoot = _5;
            var _6 = _5;
            {
                var _11 = _6;
                // Every PushParent has a matching PopParent. An unbalanced pair would leave the
                // wrong object as the current parent for the steps that follow.
                __context.PushParent(_11);
                {
                    // These locals all refer to the same Styles instance passed in, so every Add
                    // below appends to the caller's collection.
                    var _19 = _11;
                    var _16 = _11;
                    var _18 = new global::Avalonia.Markup.Xaml.Styling.StyleInclude(__context);
                    var _22 = _18;
                    // The include is made the current parent before its Source is converted, so
                    // the converter sees it as the owner of the URI.
                    __context.PushParent(_22);
                    {
                        _22.Source = (global::System.Uri)new global::Avalonia.Markup.Xaml.Converters.AvaloniaUriTypeConverter().ConvertFrom(__context, global::System.Globalization.CultureInfo.InvariantCulture, "avares://MonitorServer.Styles/Theme/HeaderedContentControlStyles.xaml");
                    }
                    ;
                    __context.PopParent();
                    // The include is appended only after its Source is set, so it never sits in
                    // the collection without a source.
                    _16.Add(_18);
                    var _24 = _19;
                    var _25 = new global::Avalonia.Markup.Xaml.Styling.StyleInclude(__context);
                    _22 = _25;
                    __context.PushParent(_22);
                    {
                        _22.Source = (global::System.Uri)new global::Avalonia.Markup.Xaml.Converters.AvaloniaUriTypeConverter().ConvertFrom(__context, global::System.Globalization.CultureInfo.InvariantCulture, "avares://MonitorServer.Styles/Theme/ButtonStyles.xaml");
                    }
                    ;
                    __context.PopParent();
                    _24.Add(_25);
                    var _26 = _19;
                    var _27 = new global::Avalonia.Markup.Xaml.Styling.StyleInclude(__context);
                    _22 = _27;
                    __context.PushParent(_22);
                    {
                        _22.Source = (global::System.Uri)new global::Avalonia.Markup.Xaml.Converters.AvaloniaUriTypeConverter().ConvertFrom(__context, global::System.Globalization.CultureInfo.InvariantCulture, "avares://MonitorServer.Styles/Theme/TextBoxStyles.xaml");
                    }
                    ;
                    __context.PopParent();
                    _26.Add(_27);
                    var _28 = _19;
                    var _29 = new global::Avalonia.Markup.Xaml.Styling.StyleInclude(__context);
                    _22 = _29;
                    __context.PushParent(_22);
                    {
                        _22.Source = (global::System.Uri)new global::Avalonia.Markup.Xaml.Converters.AvaloniaUriTypeConverter().ConvertFrom(__context, global::System.Globalization.CultureInfo.InvariantCulture, "avares://MonitorServer.Styles/Theme/ComboBoxStyles.xaml");
                    }
                    ;
                    __context.PopParent();
                    _28.Add(_29);
                    var _30 = _19;
                    var _31 = new global::Avalonia.Markup.Xaml.Styling.StyleInclude(__context);
                    _22 = _31;
                    __context.PushParent(_22);
                    {
                        _22.Source = (global::System.Uri)new global::Avalonia.Markup.Xaml.Converters.AvaloniaUriTypeConverter().ConvertFrom(__context, global::System.Globalization.CultureInfo.InvariantCulture, "avares://MonitorServer.Styles/Theme/WindowStyles.xaml");
                    }
                    ;
                    __context.PopParent();
                    _30.Add(_31);
                    var _32 = new global::Avalonia.Markup.Xaml.Styling.StyleInclude(__context);
                    _22 = _32;
                    __context.PushParent(_22);
                    {
                        _22.Source = (global::System.Uri)new global::Avalonia.Markup.Xaml.Converters.AvaloniaUriTypeConverter().ConvertFrom(__context, global::System.Globalization.CultureInfo.InvariantCulture, "avares://MonitorServer.Styles/Theme/TabItemStyles.xaml");
                    }
                    ;
                    __context.PopParent();
                    _19.Add(_32);
                }
                __context.PopParent();
            }
            ;
            // This runs only when the root is a StyledElement, so a plain Styles root gets no name
            // scope attached.
            if ((object)_6 is global::Avalonia.StyledElement) {
                global::Avalonia.Controls.NameScope.SetNameScope((global::Avalonia.StyledElement)(object)_6, __context.AvaloniaNameScope);
            }
            
            // Completing the name scope ends registration, so later lookups see a fixed set of
            // names, even an empty one.
            __context.AvaloniaNameScope.Complete();
        }
        
        /// <summary>
        /// Returns a new, fully populated collection. Populate can also be called on an existing
        /// instance.
        /// </summary>
        public static global::Avalonia.Styling.Styles BuildCustomBasic(global::System.IServiceProvider sp) {
            var obj = new global::Avalonia.Styling.Styles();
            PopulateCustomBasic(sp, obj);
            return obj;
        }
        
        /// <summary>
        /// Builds the same six includes in the same order as the basic set. Only the window styles
        /// differ, so both lists must change together to keep the two variants in step.
        /// </summary>
        public static void PopulateCustomBasicZh(global::System.IServiceProvider sp, global::Avalonia.Styling.Styles _5) {
            var __context = new XamlIlContext.Context<global::Avalonia.Styling.Styles>(sp, new object[] {
            CustomBasicZhNamespaceInfo.Singleton
            }, @"avares://MonitorServer.Styles/CustomBasicZh.xaml");
            __context.RootObject = _5;
            __context.IntermediateRoot = _5;
            var _6 = _5;
            {
                var _11 = _6;
                __context.PushParent(_11);
                {
                    var _19 = _11;
                    var _16 = _11;
                    var _18 = new global::Avalonia.Markup.Xaml.Styling.StyleInclude(__context);
                    var _22 = _18;
                    __context.PushParent(_22);
                    {
                        _22.Source = (global::System.Uri)new global::Avalonia.Markup.Xaml.Converters.AvaloniaUriTypeConverter().ConvertFrom(__context, global::System.Globalization.CultureInfo.InvariantCulture, "avares://MonitorServer.Styles/Theme/HeaderedContentControlStyles.xaml");
                    }
                    ;
                    __context.PopParent();
                    _16.Add(_18);
                    var _24 = _19;
                    var _25 = new global::Avalonia.Markup.Xaml.Styling.StyleInclude(__context);
                    _22 = _25;
                    __context.PushParent(_22);
                    {
                        _22.Source = (global::System.Uri)new global::Avalonia.Markup.Xaml.Converters.AvaloniaUriTypeConverter().ConvertFrom(__context, global::System.Globalization.CultureInfo.InvariantCulture, "avares://MonitorServer.Styles/Theme/ButtonStyles.xaml");
                    }
                    ;
                    __context.PopParent();
                    _24.Add(_25);
                    var _26 = _19;
                    var _27 = new global::Avalonia.Markup.Xaml.Styling.StyleInclude(__context);
                    _22 = _27;
                    __context.PushParent(_22);
                    {
                        _22.Source = (global::System.Uri)new global::Avalonia.Markup.Xaml.Converters.AvaloniaUriTypeConverter().ConvertFrom(__context, global::System.Globalization.CultureInfo.InvariantCulture, "avares://MonitorServer.Styles/Theme/TextBoxStyles.xaml");
                    }
                    ;
                    __context.PopParent();
                    _26.Add(_27);
                    var _28 = _19;
                    var _29 = new global::Avalonia.Markup.Xaml.Styling.StyleInclude(__context);
                    _22 = _29;
                    __context.PushParent(_22);
                    {
                        _22.Source = (global::System.Uri)new global::Avalonia.Markup.Xaml.Converters.AvaloniaUriTypeConverter().ConvertFrom(__context, global::System.Globalization.CultureInfo.InvariantCulture, "avares://MonitorServer.Styles/Theme/ComboBoxStyles.xaml");
                    }
                    ;
                    __context.PopParent();
                    _28.Add(_29);
                    var _30 = _19;
                    var _31 = new global::Avalonia.Markup.Xaml.Styling.StyleInclude(__context);
                    _22 = _31;
                    __context.PushParent(_22);
                    {
                        // This is the only entry that differs from the basic set: it uses the
                        // localized window styles in the same slot, so it has the same precedence.
                        _22.Source = (global::System.Uri)new global::Avalonia.Markup.Xaml.Converters.AvaloniaUriTypeConverter().ConvertFrom(__context, global::System.Globalization.CultureInfo.InvariantCulture, "avares://MonitorServer.Styles/Theme/WindowStylesZh.xaml");
                    }
                    ;
                    __context.PopParent();
                    _30.Add(_31);
                    var _32 = new global::Avalonia.Markup.Xaml.Styling.StyleInclude(__context);
                    _22 = _32;
                    __context.PushParent(_22);
                    {
                        _22.Source = (global::System.Uri)new global::Avalonia.Markup.Xaml.Converters.AvaloniaUriTypeConverter().ConvertFrom(__context, global::System.Globalization.CultureInfo.InvariantCulture, "avares://MonitorServer.Styles/Theme/TabItemStyles.xaml");
                    }
                    ;
                    __context.PopParent();
                    _19.Add(_32);
                }
                __context.PopParent();
            }
            ;
            if ((object)_6 is global::Avalonia.StyledElement) {
                global::Avalonia.Controls.NameScope.SetNameScope((global::Avalonia.StyledElement)(object)_6, __context.AvaloniaNameScope);
            }
            
            __context.AvaloniaNameScope.Complete();
        }
        
        public static global::Avalonia.Styling.Styles BuildCustomBasicZh(global::System.IServiceProvider sp) {
            var obj = new global::Avalonia.Styling.Styles();
            PopulateCustomBasicZh(sp, obj);
            return obj;
        }
        
        /// <summary>
        /// The compact set has two parts. One style fixes the TextBlock font size, and one style
        /// carries resources that replace theme values of the same key.
        /// </summary>
        public static void PopulateFluentCompact(global::System.IServiceProvider sp, global::Avalonia.Styling.Styles _5) {
            var __context = new XamlIlContext.Context<global::Avalonia.Styling.Styles>(sp, new object[] {
            FluentCompactNamespaceInfo.Singleton
            }, @"avares://MonitorServer.Styles/FluentCompact.xaml");
            __context.RootObject = _5;
            __context.IntermediateRoot = _5;
            var _6 = _5;
            {
                var _11 = _6;
                var _15 = _6;
                var _7 = _6;
                var _9 = new global::Avalonia.Styling.Style();
                {
                    // OfType with no preceding selector matches controls whose exact type is
                    // TextBlock. Subclasses are not matched.
                    _9.Selector = global::Avalonia.Styling.Selectors.OfType((global::Avalonia.Styling.Selector)null , typeof(global::Avalonia.Controls.TextBlock));
                    var _18 = _9;
                    var _12 = _9;
                    var _0_12 = new global::Avalonia.Styling.Setter();
                    {
                        _0_12.Property = global::Avalonia.Controls.TextBlock.FontSizeProperty;
                        // The value must be a double, because FontSize is a double property. An
                        // integer literal would not match its type.
                        _0_12.Value = 13d;
                    }
                    _12.Setters.Add(_0_12);
                }
                _15.Add(_9);
                // This style has no selector. It serves only as a holder for the resources added
                // below.
                var _19 = new global::Avalonia.Styling.Style();
                {
                    var _24 = _19;
                    var _25 = _19;
                    // The resource dictionary rejects a duplicate key on Add, so each key may
                    // appear only once in this style.
                    _25.Resources.Add("ControlContentThemeFontSize"
                    , (object) 13d);
                    var _26 = _19;
                    _26.Resources.Add("ContentControlFontSize"
                    , (object) 13d);
                    var _27 = _19;
                    _27.Resources.Add("TextControlThemeMinHeight"
                    , (object) 24d);
                    var _28 = _19;
                    // Thickness arguments go left, top, right, bottom. Here the text gets 2 on the
                    // left, 2 on top, 6 on the right and 1 at the bottom.
                    _28.Resources.Add("TextControlThemePadding"
                    , new global::Avalonia.Thickness(2, 2, 6, 1));
                    var _29 = _19;
                    _29.Resources.Add("ListViewItemMinHeight"
                    , (object) 32d);
                    var _30 = _19;
                    _30.Resources.Add("TreeViewItemMinHeight"
                    , (object) 24d);
                    var _31 = _19;
                    _31.Resources.Add("TimePickerHostPadding"
                    , new global::Avalonia.Thickness(0, 1, 0, 2));
                    var _32 = _19;
                    _32.Resources.Add("DatePickerHostPadding"
                    , new global::Avalonia.Thickness(0, 1, 0, 2));
                    var _33 = _19;
                    _33.Resources.Add("DatePickerHostMonthPadding"
                    , new global::Avalonia.Thickness(9, 0, 0, 1));
                    var _34 = _19;
                    _34.Resources.Add("ComboBoxEditableTextPadding"
                    , new global::Avalonia.Thickness(10, 0, 30, 0));
                    var _35 = _19;
                    _35.Resources.Add("ComboBoxMinHeight"
                    , (object) 24d);
                    var _36 = _19;
                    _36.Resources.Add("ComboBoxPadding"
                    , new global::Avalonia.Thickness(12, 1, 0, 3));
                    var _37 = _19;
                    _37.Resources.Add("NavigationViewItemOnLeftMinHeight"
                    , (object) 32d);
                }
                // The resource style is added after the TextBlock style. Both end up in the same
                // collection, which is the one the caller passed in.
                _11.Add(_19);
            }
            ;
            if ((object)_6 is global::Avalonia.StyledElement) {
                global::Avalonia.Controls.NameScope.SetNameScope((global::Avalonia.StyledElement)(object)_6, __context.AvaloniaNameScope);
            }
            
            __context.AvaloniaNameScope.Complete();
        }
        
        /// <summary>
        /// Returns a new compact set each call. Callers that need one shared instance must keep the
        /// result themselves.
        /// </summary>
        public static global::Avalonia.Styling.Styles BuildFluentCompact(global::System.IServiceProvider sp) {
            var obj = new global::Avalonia.Styling.Styles();
            PopulateFluentCompact(sp, obj);
            return obj;
        }
    }
}
