/*
 * Builds a three-row visual tree that serves as a template for a headered content control: a
 * header, a thin coloured underline, and a shadowed border around the content.
 * FluentOverrideNamespaceInfo keeps one shared table that maps XML namespace keys to CLR namespace
 * and assembly pairs. XamlClosure_1.Build passes that Singleton, with the resource URI, into the
 * context it creates. Build then creates each element, adds it to its parent, pushes it on the
 * context's parent stack while its properties are set, and pops it before ending its
 * initialization. Template bindings take the header, header template, background and content from
 * the control that owns the template.
 */
namespace CompiledAvaloniaXaml
{
    internal partial class AvaloniaResources
    {
        public partial class FluentOverrideNamespaceInfo : Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider
        {
            public FluentOverrideNamespaceInfo()
            {
                // The dictionary is stored in _services before it is filled. Because both names
                // refer to the same instance, the entries added below are still visible through
                // the field.
                System.Collections.Generic.Dictionary<string,System.Collections.Generic.IReadOnlyList<Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo>> dictionary = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IReadOnlyList<Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo>>();
                _services = dictionary;
                System.Collections.Generic.List<Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo> list = new System.Collections.Generic.List<Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo>();
                // One CLR namespace can live in several assemblies, so each pair gets its own
                // entry. For example, Avalonia.Controls appears with three different assemblies
                // further down, and Avalonia.Animation with two. A lookup by namespace name alone
                // can therefore match more than one entry.
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Animation", ClrAssemblyName = "Avalonia.Animation"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Animation.Easings", ClrAssemblyName = "Avalonia.Animation"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Animation.Animators", ClrAssemblyName = "Avalonia.Animation"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Data.Converters", ClrAssemblyName = "Avalonia.Base"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Controls", ClrAssemblyName = "Avalonia.Controls.DataGrid"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Controls.Collections", ClrAssemblyName = "Avalonia.Controls.DataGrid"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Controls.Primitives", ClrAssemblyName = "Avalonia.Controls.DataGrid"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia", ClrAssemblyName = "Avalonia.Controls"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Controls", ClrAssemblyName = "Avalonia.Controls"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Controls.Embedding", ClrAssemblyName = "Avalonia.Controls"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Controls.Presenters", ClrAssemblyName = "Avalonia.Controls"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Controls.Primitives", ClrAssemblyName = "Avalonia.Controls"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Controls.Shapes", ClrAssemblyName = "Avalonia.Controls"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Controls.Templates", ClrAssemblyName = "Avalonia.Controls"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Controls.Notifications", ClrAssemblyName = "Avalonia.Controls"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Controls.Chrome", ClrAssemblyName = "Avalonia.Controls"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Input", ClrAssemblyName = "Avalonia.Input"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Input.GestureRecognizers", ClrAssemblyName = "Avalonia.Input"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Layout", ClrAssemblyName = "Avalonia.Layout"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Data", ClrAssemblyName = "Avalonia.Markup"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Markup.Data", ClrAssemblyName = "Avalonia.Markup"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Markup.Xaml.MarkupExtensions", ClrAssemblyName = "Avalonia.Markup.Xaml"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Markup.Xaml.Styling", ClrAssemblyName = "Avalonia.Markup.Xaml"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Markup.Xaml.Templates", ClrAssemblyName = "Avalonia.Markup.Xaml"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Controls", ClrAssemblyName = "Avalonia.Styling"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.LogicalTree", ClrAssemblyName = "Avalonia.Styling"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Styling", ClrAssemblyName = "Avalonia.Styling"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Themes.Fluent", ClrAssemblyName = "Avalonia.Themes.Fluent"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Animation", ClrAssemblyName = "Avalonia.Visuals"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Media", ClrAssemblyName = "Avalonia.Visuals"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Media.Imaging", ClrAssemblyName = "Avalonia.Visuals"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia.Media.Transformation", ClrAssemblyName = "Avalonia.Visuals"});
                list.Add(new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo{ClrNamespace = "Avalonia", ClrAssemblyName = "Avalonia.Visuals"});
                // The full list is registered under the first key, before the variable is reused.
                dictionary.Add("", list);
                // A new list is needed here rather than clearing the old one. The old list is
                // already held by the dictionary, so clearing it would also empty the first key's
                // entry.
                list = new System.Collections.Generic.List<Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo>();
                // The "x" key maps to a list with no entries.
                dictionary.Add("x", list);
            }
            /// <summary>
            /// The instance is created once, before FluentOverrideNamespaceInfo is first used, and every Build call below
            /// passes that same Singleton into its context.
            /// </summary>
            static FluentOverrideNamespaceInfo()
            {
                FluentOverrideNamespaceInfo.Singleton = new FluentOverrideNamespaceInfo();
            }
        }
        /// <summary>
        /// Holds no state, so each Build call produces a separate element tree.
        /// </summary>
        private class XamlClosure_1
        {
            /// <summary>
            /// Builds the template tree from scratch and returns its root Grid as an object. The
            /// serviceProvider may be null; in that case no root object is attached to the context.
            /// </summary>
            public static object Build(System.IServiceProvider serviceProvider)
            {
                // The context carries the shared namespace table and the resource URI. It also
                // keeps the parent stack that the PushParent and PopParent calls below maintain.
                XamlIlContext.Context<Avalonia.Styling.Styles> context = new XamlIlContext.Context<Avalonia.Styling.Styles>(serviceProvider, new object[]{FluentOverrideNamespaceInfo.Singleton}, "avares://MonitorServer.Styles/FluentOverride.xaml");
                // When the provider supplies a root object, it is cast to Styles. A root of any
                // other type throws InvalidCastException.
                if (serviceProvider != null) {
                    var service = serviceProvider.GetService(typeof(Avalonia.Markup.Xaml.IRootObjectProvider)) as Avalonia.Markup.Xaml.IRootObjectProvider;
                    if (service != null)
                        context.RootObject = (Avalonia.Styling.Styles)service.RootObject;
                }
                // The Grid becomes the intermediate root and is the object finally returned.
                context.IntermediateRoot = new Avalonia.Controls.Grid();
                Avalonia.Controls.Grid grid = (Avalonia.Controls.Grid)context.IntermediateRoot;
                ((System.ComponentModel.ISupportInitialize)grid).BeginInit();
                // This push is balanced by the final PopParent before the grid's EndInit. Each
                // child below pushes and pops in between, so the stack is back to its starting
                // depth at the end.
                context.PushParent(grid);
                // Column 0 only matters if this Grid is itself placed inside another Grid.
                Avalonia.Controls.Grid.SetColumn(grid, 0);
                // The first two rows size to their content, so the header and underline take only
                // the height they need.
                grid.RowDefinitions.Add(new Avalonia.Controls.RowDefinition
                {
                    Height = new Avalonia.Controls.GridLength(0, Avalonia.Controls.GridUnitType.Auto)
                });
                grid.RowDefinitions.Add(new Avalonia.Controls.RowDefinition
                {
                    Height = new Avalonia.Controls.GridLength(0, Avalonia.Controls.GridUnitType.Auto)
                });
                // The third row keeps the RowDefinition default height, which is one star, so the
                // content border fills the remaining height.
                grid.RowDefinitions.Add(new Avalonia.Controls.RowDefinition());

                // One binding variable is reused for every TemplateBinding. Each value is consumed
                // by Bind before the variable is overwritten.
                Avalonia.Data.IBinding binding;

                // The header has no Grid.SetRow call, so it stays in row 0.
                Avalonia.Controls.ContentControl header = new Avalonia.Controls.ContentControl();
                ((System.ComponentModel.ISupportInitialize)header).BeginInit();
                // Each child is added to its parent before it is pushed and before its properties
                // and bindings are set.
                grid.Children.Add(header);
                context.PushParent(header);
                // Thickness is left, top, right, bottom here. This indents the header 4 to the
                // left and 2 from the top, with no right or bottom margin.
                header.Margin = new Avalonia.Thickness(4, 2, 0, 0);
                header.FontWeight = Avalonia.Media.FontWeight.Light;
                // The foreground is set through the TextElement attached property, so text inside
                // the header inherits it. The colour name is converted with the invariant culture.
                Avalonia.Controls.Documents.TextElement.SetForeground(header, (Avalonia.Media.IBrush)new Avalonia.Media.BrushConverter().ConvertFrom(context, System.Globalization.CultureInfo.InvariantCulture, "DarkBlue"));
                // The header's ContentTemplate follows the templated control's HeaderTemplate, and
                // the next binding makes its Content follow Header. This way the header shows
                // whatever the owning control supplies.
                binding = new Avalonia.Data.TemplateBinding(Avalonia.Controls.Primitives.HeaderedContentControl.HeaderTemplateProperty).ProvideValue();
                Avalonia.AvaloniaObjectExtensions.Bind(header, Avalonia.Controls.ContentControl.ContentTemplateProperty, binding, null);
                binding = new Avalonia.Data.TemplateBinding(Avalonia.Controls.Primitives.HeaderedContentControl.HeaderProperty).ProvideValue();
                Avalonia.AvaloniaObjectExtensions.Bind(header, Avalonia.Controls.ContentControl.ContentProperty, binding, null);
                // Pop happens before EndInit, so the parent stack points back at the grid when the
                // next child is created.
                context.PopParent();
                ((System.ComponentModel.ISupportInitialize)header).EndInit();

                Avalonia.Controls.Border underline = new Avalonia.Controls.Border();
                ((System.ComponentModel.ISupportInitialize)underline).BeginInit();
                grid.Children.Add(underline);
                context.PushParent(underline);
                // Row 1 places the underline directly below the header.
                Avalonia.Controls.Grid.SetRow(underline, 1);
                underline.Margin = new Avalonia.Thickness(4, 2, 4, 0);
                // A fixed height of 2 makes the underline a thin bar. The margin above gives it 4
                // of inset on both sides.
                underline.Height = 2;
                // The background colour is parsed from the hex string by BrushConverter, using the
                // context.
                underline.Background = (Avalonia.Media.IBrush)new Avalonia.Media.BrushConverter().ConvertFrom(context, System.Globalization.CultureInfo.InvariantCulture, "#0078d7");
                context.PopParent();
                ((System.ComponentModel.ISupportInitialize)underline).EndInit();

                // The content border goes in row 2, the star-sized row, and wraps the presenter.
                Avalonia.Controls.Border contentBorder = new Avalonia.Controls.Border();
                ((System.ComponentModel.ISupportInitialize)contentBorder).BeginInit();
                grid.Children.Add(contentBorder);
                context.PushParent(contentBorder);
                // The shadow string lists the x offset, y offset and blur, then the colour. Here
                // that is 0, 1 and 4, which gives a soft shadow falling just below the border.
                contentBorder.BoxShadow = Avalonia.Media.BoxShadows.Parse("0 1 4 #B2808080");
                Avalonia.Controls.Grid.SetRow(contentBorder, 2);
                contentBorder.BorderThickness = new Avalonia.Thickness(1, 1, 1, 1);
                contentBorder.BorderBrush = (Avalonia.Media.IBrush)new Avalonia.Media.BrushConverter().ConvertFrom(context, System.Globalization.CultureInfo.InvariantCulture, "LightGray");
                contentBorder.Margin = new Avalonia.Thickness(4, 4, 4, 4);
                // The border takes its Background from the templated control, so setting
                // Background on the owning control colours the content area.
                binding = new Avalonia.Data.TemplateBinding(Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty).ProvideValue();
                Avalonia.AvaloniaObjectExtensions.Bind(contentBorder, Avalonia.Controls.Border.BackgroundProperty, binding, null);
                // CornerRadius is top-left, top-right, bottom-right, bottom-left. So 0, 0, 4, 4
                // rounds only the bottom corners and keeps a square top edge under the underline.
                contentBorder.CornerRadius = new Avalonia.CornerRadius(0, 0, 4, 4);

                // The presenter is set as the border's Child instead of being pushed on the parent
                // stack. None of its properties need the context.
                Avalonia.Controls.Presenters.ContentPresenter presenter = new Avalonia.Controls.Presenters.ContentPresenter();
                ((System.ComponentModel.ISupportInitialize)presenter).BeginInit();
                contentBorder.Child = presenter;
                // The presenter shows the templated control's Content; the header is shown
                // separately by the header control above.
                binding = new Avalonia.Data.TemplateBinding(Avalonia.Controls.ContentControl.ContentProperty).ProvideValue();
                Avalonia.AvaloniaObjectExtensions.Bind(presenter, Avalonia.Controls.Presenters.ContentPresenter.ContentProperty, binding, null);
                ((System.ComponentModel.ISupportInitialize)presenter).EndInit();

                // Ends the content border's scope; its EndInit runs after the presenter's.
                context.PopParent();
                ((System.ComponentModel.ISupportInitialize)contentBorder).EndInit();
                // The last pop matches the grid's push. The grid's EndInit then runs after all of
                // its children have finished initializing.
                context.PopParent();
                ((System.ComponentModel.ISupportInitialize)grid).EndInit();
                // The grid is returned even when a root object was attached above; the root object
                // only reaches the context.
                return grid;
            }
        }
    }
}
