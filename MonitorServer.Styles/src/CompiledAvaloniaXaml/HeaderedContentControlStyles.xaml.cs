/*
 * Builds the visual tree of a headered content control's theme template, and supplies the XML
 * prefix maps that the XAML runtime resolves type names against. Build creates a context that
 * carries HeaderedContentControlStylesNamespaceInfo.Singleton and takes the root object from the
 * service provider when one is offered. It then assembles an outer Border holding a two-row Grid:
 * a header ContentControl in the top row, and a padded Border with a ContentPresenter in the
 * bottom row. Template bindings tie the Border's Background, the header's Content and
 * ContentTemplate, and the presenter's Content to the control the template is applied to. Each
 * control opens with BeginInit and closes with EndInit after its children, and every PushParent is
 * matched by a PopParent in reverse order. Two of the provider classes fill their prefix maps in
 * their constructors and create their Singleton in a static constructor.
 */
#pragma warning disable 105, 108, 114, 472, 618, 659, 660, 1591
namespace CompiledAvaloniaXaml {
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal partial class AvaloniaResources
    {
        /// <summary>
        /// Answers the XAML runtime's prefix lookups for this theme: XmlNamespaces maps each XML
        /// prefix to the assembly and CLR namespace pairs that are searched for type names written
        /// under that prefix.
        /// </summary>
        public class HeaderedContentControlStylesNamespaceInfo : global::Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider
        {
            /// <summary>
            /// Holds the map built by the constructor, typed read-only so callers going through
            /// XmlNamespaces get no Add or Remove from this view.
            /// </summary>
            internal global::System.Collections.Generic.IReadOnlyDictionary<string, global::System.Collections.Generic.IReadOnlyList<global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo>> _services;
            /// <summary>
            /// Assigned by the static constructor. Build hands this one instance to its context
            /// instead of creating a map per call, so every build shares the same map.
            /// </summary>
            public static global::Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider Singleton;
            /// <summary>
            /// Virtual, so a subclass can answer from a different map. Here it returns the field
            /// itself, the same instance on every read.
            /// </summary>
            public virtual global::System.Collections.Generic.IReadOnlyDictionary<string, global::System.Collections.Generic.IReadOnlyList<global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo>> XmlNamespaces
            {
                get
                {
                    return this._services;
                }
            }
            /// <summary>
            /// The static constructor runs once, before the first read of Singleton, so Build never
            /// sees a half-filled map when it reads HeaderedContentControlStylesNamespaceInfo.Singleton.
            /// </summary>
            static HeaderedContentControlStylesNamespaceInfo() => HeaderedContentControlStylesNamespaceInfo.Singleton = (new HeaderedContentControlStylesNamespaceInfo());
            /// <summary>
            /// Fills the map completely before the constructor returns, so any reader that gets the
            /// instance sees both prefixes.
            /// </summary>
            public HeaderedContentControlStylesNamespaceInfo()
            {
                // The concrete Dictionary stays in a local for filling while the field holds it
                // under the read-only interface. Both name the same object, so entries added below
                // show through _services.
                var services = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IReadOnlyList<global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo>>();
                this._services = services;
                // List for the empty prefix; by the Add below it holds 33 assembly and namespace
                // pairs.
                var nsInfoList = new global::System.Collections.Generic.List<global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo>();
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Animation",
                    ClrNamespace = "Avalonia.Animation"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Animation",
                    ClrNamespace = "Avalonia.Animation.Easings"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Animation",
                    ClrNamespace = "Avalonia.Animation.Animators"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Base",
                    ClrNamespace = "Avalonia.Data.Converters"
                });
                // One CLR namespace can be listed under several assemblies. Avalonia.Controls
                // appears here for Avalonia.Controls.DataGrid and again below for
                // Avalonia.Controls and Avalonia.Styling, since types of one namespace can live in
                // more than one assembly and each assembly has to be searched.
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Controls.DataGrid",
                    ClrNamespace = "Avalonia.Controls"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Controls.DataGrid",
                    ClrNamespace = "Avalonia.Controls.Collections"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Controls.DataGrid",
                    ClrNamespace = "Avalonia.Controls.Primitives"
                });
                // The namespace Avalonia is likewise listed twice: with the Avalonia.Controls
                // assembly here and with Avalonia.Visuals at the end of the list.
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Controls",
                    ClrNamespace = "Avalonia"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Controls",
                    ClrNamespace = "Avalonia.Controls"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Controls",
                    ClrNamespace = "Avalonia.Controls.Embedding"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Controls",
                    ClrNamespace = "Avalonia.Controls.Presenters"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Controls",
                    ClrNamespace = "Avalonia.Controls.Primitives"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Controls",
                    ClrNamespace = "Avalonia.Controls.Shapes"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Controls",
                    ClrNamespace = "Avalonia.Controls.Templates"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Controls",
                    ClrNamespace = "Avalonia.Controls.Notifications"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Controls",
                    ClrNamespace = "Avalonia.Controls.Chrome"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Input",
                    ClrNamespace = "Avalonia.Input"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Input",
                    ClrNamespace = "Avalonia.Input.GestureRecognizers"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Layout",
                    ClrNamespace = "Avalonia.Layout"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Markup",
                    ClrNamespace = "Avalonia.Data"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Markup",
                    ClrNamespace = "Avalonia.Markup.Data"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Markup.Xaml",
                    ClrNamespace = "Avalonia.Markup.Xaml.MarkupExtensions"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Markup.Xaml",
                    ClrNamespace = "Avalonia.Markup.Xaml.Styling"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Markup.Xaml",
                    ClrNamespace = "Avalonia.Markup.Xaml.Templates"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Styling",
                    ClrNamespace = "Avalonia.Controls"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Styling",
                    ClrNamespace = "Avalonia.LogicalTree"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Styling",
                    ClrNamespace = "Avalonia.Styling"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Themes.Fluent",
                    ClrNamespace = "Avalonia.Themes.Fluent"
                });
                // Avalonia.Animation shows up a second time, now from the Avalonia.Visuals
                // assembly; the first entry named the Avalonia.Animation assembly.
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Visuals",
                    ClrNamespace = "Avalonia.Animation"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Visuals",
                    ClrNamespace = "Avalonia.Media"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Visuals",
                    ClrNamespace = "Avalonia.Media.Imaging"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Visuals",
                    ClrNamespace = "Avalonia.Media.Transformation"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Visuals",
                    ClrNamespace = "Avalonia"
                });
                // Dictionary.Add throws ArgumentException on a duplicate key, so each prefix can
                // be added only once. The 33-pair list is stored under the empty prefix.
                services.Add("", nsInfoList);
                // A fresh list is needed before the next Add. Reusing the first one would make the
                // x entry share, and show, the same 33 pairs.
                nsInfoList = new global::System.Collections.Generic.List<global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo>();
                // The x prefix gets an empty list, so a lookup finds the key but no assembly to
                // search under it.
                services.Add("x", nsInfoList);
            }
        }

        /// <summary>
        /// Holds the Build method, which makes a fresh copy of the theme's visual tree each time it
        /// is called.
        /// </summary>
        private class XamlClosure_8
        {
            /// <summary>
            /// Returns the outer Border typed as object. serviceProvider may be null; in that case
            /// the root lookup below is skipped and the context's RootObject stays unset.
            /// </summary>
            public static object Build(global::System.IServiceProvider serviceProvider)
            {
                // The context carries HeaderedContentControlStylesNamespaceInfo.Singleton for prefix lookups, and the avares URI of this
                // theme file as the base for relative resource paths.
                var ctx = new global::XamlIlContext.Context<global::Avalonia.Styling.Styles>(serviceProvider, new object [] {
HeaderedContentControlStylesNamespaceInfo.Singleton}, "avares://MonitorServer.Styles/Theme/HeaderedContentControlStyles.xaml");
                {
                    {
                        // The null-conditional call yields null when serviceProvider is null or
                        // offers no IRootObjectProvider, and the if below then leaves the
                        // context's root alone.
                        global::Avalonia.Markup.Xaml.IRootObjectProvider parent0 = (global::Avalonia.Markup.Xaml.IRootObjectProvider)serviceProvider?.GetService(typeof(global::Avalonia.Markup.Xaml.IRootObjectProvider));
                        if (parent0 != null)
                        {
                            {
                                // The root object is cast to Styles. A non-null root of any other
                                // type makes that cast throw InvalidCastException, while a null
                                // root just sets null.
                                object rootObj = (object)((global::Avalonia.Markup.Xaml.IRootObjectProvider)parent0)?.RootObject;
                                ctx.RootObject = (global::Avalonia.Styling.Styles)rootObj;
                            }
                        }
                    }
                    // The outer Border is the top of the built tree and the value Build returns.
                    var obj1 = new global::Avalonia.Controls.Border();
                    // IntermediateRoot records the Border as the root of the tree being built,
                    // separate from RootObject, which came from the service provider.
                    ctx.IntermediateRoot = obj1;
                    {
                        global::System.ComponentModel.ISupportInitialize obj0 = (global::System.ComponentModel.ISupportInitialize)(obj1);
                        // BeginInit opens the initialization batch for the Border. The matching
                        // EndInit runs only after its properties and whole child tree are set, so
                        // the Border reports itself initialized only once it is complete.
                        obj0.BeginInit();
                        {
                            var obj = (global::Avalonia.Controls.Border)(obj1);
                            // Parents are pushed as the build descends and popped as it comes back
                            // up. There are three pushes, for the outer Border, the Grid and the
                            // header ContentControl, each matched by a PopParent, so the context's
                            // parent stack mirrors the nesting at every step.
                            ctx.PushParent(obj);
                            // BrushConverter turns the colour name into a brush using the
                            // invariant culture, so the result does not depend on the machine's
                            // locale. The as cast gives null rather than throwing if the result is
                            // not an IBrush.
                            obj.BorderBrush = (new global::Avalonia.Media.BrushConverter()).ConvertFrom(ctx, global::System.Globalization.CultureInfo.InvariantCulture, "Gray") as global::Avalonia.Media.IBrush;
                            // obj3 and obj4 are the same Border as obj1 under other names. Casting
                            // a reference type copies nothing, so settings made through either
                            // land on one object.
                            global::Avalonia.Controls.Border obj3 = (global::Avalonia.Controls.Border)(obj);
                            global::Avalonia.Controls.Border obj4 = (global::Avalonia.Controls.Border)(obj);
                            // A TemplateBinding to Background follows the Background of the
                            // control this template is applied to, so the Border's fill changes
                            // whenever that control's Background does.
                            global::Avalonia.Data.IBinding bind4 = (new global::Avalonia.Data.TemplateBinding(global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty)).ProvideValue();
                            global::Avalonia.AvaloniaObjectExtensions.Bind((global::Avalonia.Controls.Border)obj4, global::Avalonia.Controls.Border.BackgroundProperty, bind4);
                            // Thickness takes left, top, right and bottom, giving a 1 pixel edge
                            // on every side.
                            obj3.BorderThickness = new global::Avalonia.Thickness(1, 1, 1, 1);
                            // CornerRadius takes top-left, top-right, bottom-right and
                            // bottom-left, so all four corners round by 2.
                            obj3.CornerRadius = new global::Avalonia.CornerRadius(2, 2, 2, 2);
                            // Horizontal inset of the content area: 2 of margin here, plus 1 of
                            // border thickness, plus 2 of padding on the inner Border. That leaves
                            // the ContentPresenter 5 pixels in from the left and right edges of
                            // the templated control.
                            obj3.Margin = new global::Avalonia.Thickness(2, 2, 2, 2);
                            global::Avalonia.Controls.Border obj5 = (global::Avalonia.Controls.Border)(obj);
                            // The Grid is created and starts its init batch before it is set as
                            // the Border's Child. It is attached while still open and finishes
                            // with its own EndInit before the Border's.
                            var obj6 = new global::Avalonia.Controls.Grid();
                            global::System.ComponentModel.ISupportInitialize obj7 = (global::System.ComponentModel.ISupportInitialize)(obj6);
                            obj7.BeginInit();
                            obj5.Child = (global::Avalonia.Controls.Control)obj6;
                            {
                                var obj8 = (global::Avalonia.Controls.Grid)(obj6);
                                ctx.PushParent(obj8);
                                global::Avalonia.Controls.Grid obj10 = (global::Avalonia.Controls.Grid)(obj8);
                                global::Avalonia.Controls.Grid obj11 = (global::Avalonia.Controls.Grid)(obj8);
                                // GridLength with Auto ignores its value, so the 0 does not fix
                                // the height; this first row sizes to its content.
                                var obj12 = new global::Avalonia.Controls.RowDefinition
                                {
                                    Height = new global::Avalonia.Controls.GridLength(0, global::Avalonia.Controls.GridUnitType.Auto),
                                };
                                obj11.RowDefinitions.Add((global::Avalonia.Controls.RowDefinition)(obj12));
                                // The same local is reused for a second RowDefinition with no
                                // Height set. It takes the default single star and fills what the
                                // Auto row leaves: in a Grid given 100 pixels of height with a 20
                                // pixel header, row 0 gets 20 and row 1 gets the remaining 80.
                                obj12 = new global::Avalonia.Controls.RowDefinition();
                                obj10.RowDefinitions.Add((global::Avalonia.Controls.RowDefinition)(obj12));
                                global::Avalonia.Controls.Grid obj13 = (global::Avalonia.Controls.Grid)(obj8);
                                // The header ContentControl is added to Children before its
                                // properties are set. It never gets Grid.SetRow, so it keeps the
                                // default row 0, the Auto row.
                                var obj14 = new global::Avalonia.Controls.ContentControl();
                                global::System.ComponentModel.ISupportInitialize obj15 = (global::System.ComponentModel.ISupportInitialize)(obj14);
                                obj15.BeginInit();
                                global::Avalonia.Controls.Control headerControl = (global::Avalonia.Controls.Control)(obj14);
                                obj13.Children.Add(headerControl);
                                {
                                    var obj16 = (global::Avalonia.Controls.ContentControl)(obj14);
                                    ctx.PushParent(obj16);
                                    global::Avalonia.Controls.ContentControl obj19 = (global::Avalonia.Controls.ContentControl)(obj16);
                                    obj19.Margin = new global::Avalonia.Thickness(2.5, 2.5, 2.5, 2.5);
                                    // Foreground is set through the TextElement attached property,
                                    // which is inherited. Text inside the header therefore shows
                                    // dark blue unless a descendant sets its own Foreground.
                                    global::Avalonia.Controls.Documents.TextElement.SetForeground((global::Avalonia.Controls.Control)(obj16), (global::Avalonia.Media.IBrush)(new global::Avalonia.Media.BrushConverter().ConvertFrom(ctx, global::System.Globalization.CultureInfo.InvariantCulture, "DarkBlue")));
                                    global::Avalonia.Controls.ContentControl obj20 = (global::Avalonia.Controls.ContentControl)(obj16);
                                    global::Avalonia.Controls.ContentControl obj21 = (global::Avalonia.Controls.ContentControl)(obj16);
                                    // HeaderTemplate and Header of the templated
                                    // HeaderedContentControl feed this ContentControl's
                                    // ContentTemplate and Content, so the header is shown through
                                    // an ordinary content control.
                                    global::Avalonia.Data.IBinding bind10 = (new global::Avalonia.Data.TemplateBinding(global::Avalonia.Controls.Primitives.HeaderedContentControl.HeaderTemplateProperty)).ProvideValue();
                                    global::Avalonia.AvaloniaObjectExtensions.Bind((global::Avalonia.Controls.ContentControl)obj21, global::Avalonia.Controls.ContentControl.ContentTemplateProperty, bind10);
                                    global::Avalonia.StyledProperty<object> StyledProperty22 = (global::Avalonia.Controls.Primitives.HeaderedContentControl.HeaderProperty);
                                    global::Avalonia.Data.IBinding bind11 = (new global::Avalonia.Data.TemplateBinding(StyledProperty22)).ProvideValue();
                                    global::Avalonia.AvaloniaObjectExtensions.Bind((global::Avalonia.Controls.ContentControl)obj20, (global::Avalonia.Controls.ContentControl.ContentProperty), bind11);
                                    // PopParent comes before EndInit, matching the PushParent
                                    // taken when this ContentControl's block began.
                                    ctx.PopParent();
                                    ((global::System.ComponentModel.ISupportInitialize)obj16).EndInit();
                                }
                                global::Avalonia.Controls.Grid obj23 = (global::Avalonia.Controls.Grid)(obj8);
                                // Second Grid child: a Border that holds the body content and is
                                // placed below the header.
                                var obj24 = new global::Avalonia.Controls.Border();
                                global::System.ComponentModel.ISupportInitialize obj25 = (global::System.ComponentModel.ISupportInitialize)(obj24);
                                obj25.BeginInit();
                                global::Avalonia.Controls.Control contentBorder = (global::Avalonia.Controls.Control)(obj24);
                                obj23.Children.Add(contentBorder);
                                {
                                    var obj26 = (global::Avalonia.Controls.Border)(obj24);
                                    global::Avalonia.Controls.Border obj28 = (global::Avalonia.Controls.Border)(obj26);
                                    // Grid.SetRow 1 moves this Border into the star row. Without
                                    // it the Border would share row 0 with the header and overlap
                                    // it.
                                    global::Avalonia.Controls.Grid.SetRow((global::Avalonia.Controls.Control)(obj26), 1);
                                    // Padding puts 2 pixels between this Border's edge and the
                                    // ContentPresenter on every side.
                                    obj28.Padding = new global::Avalonia.Thickness(2, 2, 2, 2);
                                    global::Avalonia.Controls.Border obj29 = (global::Avalonia.Controls.Border)(obj26);
                                    // The ContentPresenter also opens its init batch before it
                                    // becomes the Border's Child, and closes it once its binding
                                    // is in place.
                                    var obj30 = new global::Avalonia.Controls.Presenters.ContentPresenter();
                                    global::System.ComponentModel.ISupportInitialize obj31 = (global::System.ComponentModel.ISupportInitialize)(obj30);
                                    obj31.BeginInit();
                                    obj29.Child = (global::Avalonia.Controls.Control)obj30;
                                    {
                                        var obj32 = (global::Avalonia.Controls.Presenters.ContentPresenter)(obj30);
                                        global::Avalonia.Controls.Presenters.ContentPresenter obj35 = (global::Avalonia.Controls.Presenters.ContentPresenter)(obj32);
                                        // ContentControl.ContentProperty is a property the
                                        // templated control itself carries, because
                                        // HeaderedContentControl derives from ContentControl. Its
                                        // value flows to the presenter's own ContentProperty.
                                        global::Avalonia.StyledProperty<object> StyledProperty36 = (global::Avalonia.Controls.ContentControl.ContentProperty);
                                        global::Avalonia.Data.IBinding bind15 = (new global::Avalonia.Data.TemplateBinding(StyledProperty36)).ProvideValue();
                                        global::Avalonia.AvaloniaObjectExtensions.Bind((global::Avalonia.Controls.Presenters.ContentPresenter)obj35, (global::Avalonia.Controls.Presenters.ContentPresenter.ContentProperty), bind15);
                                        ((global::System.ComponentModel.ISupportInitialize)obj32).EndInit();
                                    }
                                    ((global::System.ComponentModel.ISupportInitialize)obj26).EndInit();
                                }
                                // Pops the Grid pushed when its block began, leaving the outer
                                // Border on top of the stack again.
                                ctx.PopParent();
                                ((global::System.ComponentModel.ISupportInitialize)obj8).EndInit();
                            }
                            // Last pop, for the outer Border. It returns the parent stack to the
                            // depth it had before Build started pushing.
                            ctx.PopParent();
                            ((global::System.ComponentModel.ISupportInitialize)obj).EndInit();
                        }
                    }
                    // By this point every control in the tree has had its EndInit, children before
                    // parents: header, presenter, inner Border, Grid, then outer Border.
                    return obj1;
                }
            }
        }

        /// <summary>
        /// Builds a prefix map with the same entries as HeaderedContentControlStylesNamespaceInfo, held in its own instance and its own
        /// Singleton. Editing one map does not change the other.
        /// </summary>
        public class ah : global::Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider
        {
            /// <summary>
            /// Same shape as the field in HeaderedContentControlStylesNamespaceInfo: the
            /// constructor's dictionary seen through a read-only interface.
            /// </summary>
            internal global::System.Collections.Generic.IReadOnlyDictionary<string, global::System.Collections.Generic.IReadOnlyList<global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo>> _services;
            public static global::Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider Singleton;
            /// <summary>
            /// Hands out the field directly, so each read gives the one map filled in the
            /// constructor.
            /// </summary>
            public virtual global::System.Collections.Generic.IReadOnlyDictionary<string, global::System.Collections.Generic.IReadOnlyList<global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo>> XmlNamespaces
            {
                get
                {
                    return this._services;
                }
            }
            /// <summary>
            /// As in HeaderedContentControlStylesNamespaceInfo, the static constructor fills Singleton once, before the first read of it.
            /// </summary>
            static ah() => ah.Singleton = (new ah());
            /// <summary>
            /// Builds the 33-pair list for the empty prefix in the same order as the other
            /// provider, then an empty list for x.
            /// </summary>
            public ah()
            {
                // As before, entries go in through the concrete Dictionary held in the local,
                // while _services refers to the same object.
                var services = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IReadOnlyList<global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo>>();
                this._services = services;
                var nsInfoList = new global::System.Collections.Generic.List<global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo>();
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Animation",
                    ClrNamespace = "Avalonia.Animation"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Animation",
                    ClrNamespace = "Avalonia.Animation.Easings"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Animation",
                    ClrNamespace = "Avalonia.Animation.Animators"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Base",
                    ClrNamespace = "Avalonia.Data.Converters"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    // Avalonia.Controls again comes from three assemblies in this list:
                    // Avalonia.Controls.DataGrid here, then Avalonia.Controls and Avalonia.Styling
                    // further down.
                    ClrAssemblyName = "Avalonia.Controls.DataGrid",
                    ClrNamespace = "Avalonia.Controls"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Controls.DataGrid",
                    ClrNamespace = "Avalonia.Controls.Collections"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Controls.DataGrid",
                    ClrNamespace = "Avalonia.Controls.Primitives"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Controls",
                    ClrNamespace = "Avalonia"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Controls",
                    ClrNamespace = "Avalonia.Controls"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Controls",
                    ClrNamespace = "Avalonia.Controls.Embedding"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Controls",
                    ClrNamespace = "Avalonia.Controls.Presenters"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Controls",
                    ClrNamespace = "Avalonia.Controls.Primitives"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Controls",
                    ClrNamespace = "Avalonia.Controls.Shapes"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Controls",
                    ClrNamespace = "Avalonia.Controls.Templates"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Controls",
                    ClrNamespace = "Avalonia.Controls.Notifications"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Controls",
                    ClrNamespace = "Avalonia.Controls.Chrome"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Input",
                    ClrNamespace = "Avalonia.Input"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Input",
                    ClrNamespace = "Avalonia.Input.GestureRecognizers"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Layout",
                    ClrNamespace = "Avalonia.Layout"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Markup",
                    ClrNamespace = "Avalonia.Data"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Markup",
                    ClrNamespace = "Avalonia.Markup.Data"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Markup.Xaml",
                    ClrNamespace = "Avalonia.Markup.Xaml.MarkupExtensions"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Markup.Xaml",
                    ClrNamespace = "Avalonia.Markup.Xaml.Styling"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Markup.Xaml",
                    ClrNamespace = "Avalonia.Markup.Xaml.Templates"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Styling",
                    ClrNamespace = "Avalonia.Controls"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Styling",
                    ClrNamespace = "Avalonia.LogicalTree"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Styling",
                    ClrNamespace = "Avalonia.Styling"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Themes.Fluent",
                    ClrNamespace = "Avalonia.Themes.Fluent"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Visuals",
                    ClrNamespace = "Avalonia.Animation"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Visuals",
                    ClrNamespace = "Avalonia.Media"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Visuals",
                    ClrNamespace = "Avalonia.Media.Imaging"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Visuals",
                    ClrNamespace = "Avalonia.Media.Transformation"
                });
                nsInfoList.Add(new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrAssemblyName = "Avalonia.Visuals",
                    ClrNamespace = "Avalonia"
                });
                // Once stored, this list is not touched again here, because nsInfoList is pointed
                // at a new list on the next line.
                services.Add("", nsInfoList);
                nsInfoList = new global::System.Collections.Generic.List<global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo>();
                // As in the other provider, x maps to a list with no entries.
                services.Add("x", nsInfoList);
            }
        }

        public partial class ai : global::Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider
        {
            internal global::System.Collections.Generic.IReadOnlyDictionary<string, global::System.Collections.Generic.IReadOnlyList<global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo>> _services;
            public static global::Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider Singleton;
            /// <summary>
            /// The getter reads _services at call time, so it reports whatever map the field holds
            /// when XmlNamespaces is read.
            /// </summary>
            public virtual global::System.Collections.Generic.IReadOnlyDictionary<string, global::System.Collections.Generic.IReadOnlyList<global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo>> XmlNamespaces
            {
                get
                {
                    return this._services;
                }
            }
        }
    }
}
