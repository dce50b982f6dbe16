/*
 * Builds four control trees used as the visual content of templates from the FluentOverride style
 * resource: an expander body, an expander header layout, and two link-style presenters. Each Build
 * method creates one context tied to that resource's URI and the shared namespace-info singleton,
 * and takes the root Styles object from the service provider when one is offered. It then creates
 * elements from the top down. Each element is wrapped in BeginInit/EndInit and pushed onto the
 * context's parent stack while its values are resolved, so inner elements finish before their
 * parents. Named parts are registered in the context's name scope, and most values come from the
 * templated parent or from dynamic resources.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Avalonia.Styling;

namespace CompiledAvaloniaXaml
{
    internal partial class AvaloniaResources
    {
        /// <summary>
        /// Builds the expander body: a DockPanel holding a header toggle and a content border whose
        /// visibility follows the templated parent's IsExpanded.
        /// </summary>
        private class XamlClosure_2
        {
            public static object Build(IServiceProvider serviceProvider)
            {
                // One context is shared by every element built below; it carries the service
                // provider, the namespace info used to resolve XML prefixes, and the URI of the
                // resource being loaded.
                var c = new XamlIlContext.Context<Styles>(serviceProvider, new object[] { FluentOverrideNamespaceInfo.Singleton }, "avares://MonitorServer.Styles/FluentOverride.xaml");
                object i;
                // Without a service provider, or with one that offers no IRootObjectProvider,
                // RootObject stays unset; when a root is offered it must be a Styles instance or
                // the cast throws InvalidCastException.
                if (serviceProvider != null)
                {
                    i = serviceProvider.GetService(typeof(IRootObjectProvider));
                    if (i != null)
                    {
                        i = ((IRootObjectProvider)i).RootObject;
                        c.RootObject = (Styles)i;
                    }
                }
                // IntermediateRoot is the top element of this tree and is what Build returns once
                // every child has finished EndInit.
                c.IntermediateRoot = new DockPanel();
                object root = c.IntermediateRoot;
                ((ISupportInitialize)root).BeginInit();
                var dock = (DockPanel)root;
                // PushParent makes the panel the current parent while its children's markup
                // extensions are evaluated; every push here is matched by a PopParent in reverse
                // order.
                c.PushParent(dock);

                var header = new ToggleButton();
                ((ISupportInitialize)header).BeginInit();
                // With no Dock value set here, both children use DockPanel's default Left docking,
                // and because LastChildFill defaults to true, the content border added second
                // fills the remaining space.
                dock.Children.Add(header);
                c.PushParent(header);
                header.Name = "ExpanderHeader";
                // Registering the name lets styles and the templated control find this element by
                // name within the template's scope.
                c.AvaloniaNameScope.Register("ExpanderHeader", header);
                // TemplateBinding.ProvideValue yields a binding to the given property of the
                // control the template is applied to; the header copies Padding, alignment,
                // background and border settings from it.
                IBinding binding = new TemplateBinding(TemplatedControl.PaddingProperty).ProvideValue();
                AvaloniaObjectExtensions.Bind(header, TemplatedControl.PaddingProperty, binding, null);
                binding = new TemplateBinding(Layoutable.HorizontalAlignmentProperty).ProvideValue();
                AvaloniaObjectExtensions.Bind(header, Layoutable.HorizontalAlignmentProperty, binding, null);
                binding = new TemplateBinding(TemplatedControl.BackgroundProperty).ProvideValue();
                AvaloniaObjectExtensions.Bind(header, TemplatedControl.BackgroundProperty, binding, null);
                binding = new TemplateBinding(TemplatedControl.BorderBrushProperty).ProvideValue();
                AvaloniaObjectExtensions.Bind(header, TemplatedControl.BorderBrushProperty, binding, null);
                binding = new TemplateBinding(TemplatedControl.BorderThicknessProperty).ProvideValue();
                AvaloniaObjectExtensions.Bind(header, TemplatedControl.BorderThicknessProperty, binding, null);
                // The toggle's Content comes from the parent's Header rather than its Content, and
                // HeaderTemplate feeds ContentTemplate, so the toggle displays the header.
                binding = new TemplateBinding(HeaderedContentControl.HeaderProperty).ProvideValue();
                AvaloniaObjectExtensions.Bind(header, ContentControl.ContentProperty, binding, null);
                binding = new TemplateBinding(HeaderedContentControl.HeaderTemplateProperty).ProvideValue();
                AvaloniaObjectExtensions.Bind(header, ContentControl.ContentTemplateProperty, binding, null);

                // TwoWay binding to the templated parent's IsExpanded ties the toggle state to the
                // expander in both directions. Example: IsExpanded true gives IsChecked true; a
                // click sets IsChecked false, which writes IsExpanded false.
                var headerExpanded = new ReflectionBindingExtension();
                // The extension is the current parent only while its RelativeSource is resolved,
                // then popped before the binding itself is provided.
                c.PushParent(headerExpanded);
                headerExpanded.Path = "IsExpanded";
                headerExpanded.Mode = BindingMode.TwoWay;
                var headerSource = new RelativeSourceExtension(RelativeSourceMode.TemplatedParent);
                // ProvideTargetProperty tells the RelativeSource extension which property it
                // fills; resetting it to null straight after keeps a stale target from reaching
                // the next ProvideValue call.
                c.ProvideTargetProperty = XamlIlHelpers.ReflectionBindingRelativeSourceProperty();
                RelativeSource headerRelativeSource = headerSource.ProvideValue(c);
                c.ProvideTargetProperty = null;
                headerExpanded.RelativeSource = headerRelativeSource;
                c.PopParent();
                // The binding is produced with IsChecked as its target property, matching the
                // property it is then attached to.
                c.ProvideTargetProperty = ToggleButton.IsCheckedProperty;
                binding = headerExpanded.ProvideValue(c);
                c.ProvideTargetProperty = null;
                AvaloniaObjectExtensions.Bind(header, ToggleButton.IsCheckedProperty, binding, null);
                binding = new TemplateBinding(InputElement.IsEnabledProperty).ProvideValue();
                AvaloniaObjectExtensions.Bind(header, InputElement.IsEnabledProperty, binding, null);
                // Pops the header before its EndInit, so the header is complete before the content
                // border is started.
                c.PopParent();
                ((ISupportInitialize)header).EndInit();

                var content = new Border();
                ((ISupportInitialize)content).BeginInit();
                dock.Children.Add(content);
                c.PushParent(content);
                content.Name = "ExpanderContent";
                c.AvaloniaNameScope.Register("ExpanderContent", content);

                // Padding, background and border brush are dynamic resource lookups by key,
                // re-evaluated when the resource they resolve to changes.
                var padding = new DynamicResourceExtension("ExpanderContentPadding");
                c.ProvideTargetProperty = Decorator.PaddingProperty;
                binding = padding.ProvideValue(c);
                c.ProvideTargetProperty = null;
                AvaloniaObjectExtensions.Bind(content, Decorator.PaddingProperty, binding, null);

                var background = new DynamicResourceExtension("ExpanderDropDownBackground");
                c.ProvideTargetProperty = Border.BackgroundProperty;
                binding = background.ProvideValue(c);
                c.ProvideTargetProperty = null;
                AvaloniaObjectExtensions.Bind(content, Border.BackgroundProperty, binding, null);

                var borderBrush = new DynamicResourceExtension("ExpanderDropDownBorderBrush");
                c.ProvideTargetProperty = Border.BorderBrushProperty;
                binding = borderBrush.ProvideValue(c);
                c.ProvideTargetProperty = null;
                AvaloniaObjectExtensions.Bind(content, Border.BorderBrushProperty, binding, null);

                // A separate instance of the same IsExpanded binding drives IsVisible: when
                // IsExpanded is false the border and the presenter inside it are hidden and only
                // the header remains.
                var contentExpanded = new ReflectionBindingExtension();
                c.PushParent(contentExpanded);
                contentExpanded.Path = "IsExpanded";
                contentExpanded.Mode = BindingMode.TwoWay;
                var contentSource = new RelativeSourceExtension(RelativeSourceMode.TemplatedParent);
                c.ProvideTargetProperty = XamlIlHelpers.ReflectionBindingRelativeSourceProperty();
                RelativeSource contentRelativeSource = contentSource.ProvideValue(c);
                c.ProvideTargetProperty = null;
                contentExpanded.RelativeSource = contentRelativeSource;
                c.PopParent();
                c.ProvideTargetProperty = Visual.IsVisibleProperty;
                binding = contentExpanded.ProvideValue(c);
                c.ProvideTargetProperty = null;
                AvaloniaObjectExtensions.Bind(content, Visual.IsVisibleProperty, binding, null);

                // The presenter is the Border's single Child; the name PART_ContentPresenter is
                // the one Avalonia's content controls look for to host their Content.
                var presenter = new ContentPresenter();
                ((ISupportInitialize)presenter).BeginInit();
                content.Child = presenter;
                presenter.Name = "PART_ContentPresenter";
                c.AvaloniaNameScope.Register("PART_ContentPresenter", presenter);
                // Content alignment and the Content/ContentTemplate pair pass through unchanged
                // from the templated parent.
                binding = new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty).ProvideValue();
                AvaloniaObjectExtensions.Bind(presenter, ContentPresenter.HorizontalContentAlignmentProperty, binding, null);
                binding = new TemplateBinding(ContentControl.VerticalContentAlignmentProperty).ProvideValue();
                AvaloniaObjectExtensions.Bind(presenter, ContentPresenter.VerticalContentAlignmentProperty, binding, null);
                binding = new TemplateBinding(ContentControl.ContentProperty).ProvideValue();
                AvaloniaObjectExtensions.Bind(presenter, ContentPresenter.ContentProperty, binding, null);
                binding = new TemplateBinding(ContentControl.ContentTemplateProperty).ProvideValue();
                AvaloniaObjectExtensions.Bind(presenter, ContentPresenter.ContentTemplateProperty, binding, null);
                ((ISupportInitialize)presenter).EndInit();
                // Pops the content border and then the DockPanel, leaving the context's parent
                // stack as it was before the DockPanel was pushed.
                c.PopParent();
                ((ISupportInitialize)content).EndInit();
                c.PopParent();
                ((ISupportInitialize)root).EndInit();
                return root;
            }
        }

        /// <summary>
        /// Builds the header's inner layout: a named background Border holding a vertically centred
        /// StackPanel with the header content followed by a chevron.
        /// </summary>
        private class XamlClosure_3
        {
            public static object Build(IServiceProvider serviceProvider)
            {
                var c = new XamlIlContext.Context<Styles>(serviceProvider, new object[] { FluentOverrideNamespaceInfo.Singleton }, "avares://MonitorServer.Styles/FluentOverride.xaml");
                object i;
                if (serviceProvider != null)
                {
                    i = serviceProvider.GetService(typeof(IRootObjectProvider));
                    if (i != null)
                    {
                        i = ((IRootObjectProvider)i).RootObject;
                        c.RootObject = (Styles)i;
                    }
                }
                c.IntermediateRoot = new Border();
                object root = c.IntermediateRoot;
                ((ISupportInitialize)root).BeginInit();
                var toggleBackground = (Border)root;
                c.PushParent(toggleBackground);
                toggleBackground.Name = "ToggleButtonBackground";
                c.AvaloniaNameScope.Register("ToggleButtonBackground", toggleBackground);

                var panel = new StackPanel();
                ((ISupportInitialize)panel).BeginInit();
                toggleBackground.Child = panel;
                c.PushParent(panel);
                panel.VerticalAlignment = VerticalAlignment.Center;

                var presenter = new ContentPresenter();
                ((ISupportInitialize)presenter).BeginInit();
                panel.Children.Add(presenter);
                c.PushParent(presenter);
                presenter.Name = "PART_ContentPresenter";
                c.AvaloniaNameScope.Register("PART_ContentPresenter", presenter);
                // The templated parent's Padding becomes the presenter's Margin, so that spacing
                // lies outside the presenter rather than inside it.
                IBinding binding = new TemplateBinding(TemplatedControl.PaddingProperty).ProvideValue();
                AvaloniaObjectExtensions.Bind(presenter, Layoutable.MarginProperty, binding, null);
                presenter.HorizontalContentAlignment = HorizontalAlignment.Center;
                presenter.VerticalContentAlignment = VerticalAlignment.Center;
                // Brushes are parsed from the text "Transparent" through BrushConverter with the
                // invariant culture, so the result does not depend on the user's locale.
                presenter.Background = (IBrush)new BrushConverter().ConvertFrom(c, CultureInfo.InvariantCulture, "Transparent");
                presenter.BorderBrush = (IBrush)new BrushConverter().ConvertFrom(c, CultureInfo.InvariantCulture, "Transparent");
                presenter.BorderThickness = new Thickness(0, 0, 0, 0);
                binding = new TemplateBinding(ContentControl.ContentProperty).ProvideValue();
                AvaloniaObjectExtensions.Bind(presenter, ContentPresenter.ContentProperty, binding, null);
                binding = new TemplateBinding(ContentControl.ContentTemplateProperty).ProvideValue();
                AvaloniaObjectExtensions.Bind(presenter, ContentPresenter.ContentTemplateProperty, binding, null);
                var foreground = new DynamicResourceExtension("ExpanderForeground");
                // Foreground is set on the presenter through TextBlock.ForegroundProperty from the
                // ExpanderForeground resource; text within the header content inherits it unless
                // that text sets its own.
                c.ProvideTargetProperty = TextBlock.ForegroundProperty;
                binding = foreground.ProvideValue(c);
                c.ProvideTargetProperty = null;
                AvaloniaObjectExtensions.Bind(presenter, TextBlock.ForegroundProperty, binding, null);
                c.PopParent();
                ((ISupportInitialize)presenter).EndInit();

                var chevronBorder = new Border();
                ((ISupportInitialize)chevronBorder).BeginInit();
                panel.Children.Add(chevronBorder);
                c.PushParent(chevronBorder);
                chevronBorder.Name = "ExpandCollapseChevronBorder";
                c.AvaloniaNameScope.Register("ExpandCollapseChevronBorder", chevronBorder);
                Grid.SetColumn(chevronBorder, 1);
                // A fixed 32 by 32 box with a margin of 2 on every side takes 36 by 36 in layout,
                // whatever the size of the chevron inside.
                chevronBorder.Width = 32;
                chevronBorder.Height = 32;
                chevronBorder.Margin = new Thickness(2, 2, 2, 2);
                // Origin 50%,50% puts the rotation pivot at the centre of the box; the
                // RotateTransform starts at angle 0, so the chevron is not turned until its Angle
                // changes.
                chevronBorder.RenderTransformOrigin = RelativePoint.Parse("50%,50%");
                chevronBorder.RenderTransform = new RotateTransform();

                var chevron = new Path();
                ((ISupportInitialize)chevron).BeginInit();
                chevronBorder.Child = chevron;
                c.PushParent(chevron);
                chevron.Name = "ExpandCollapseChevron";
                c.AvaloniaNameScope.Register("ExpandCollapseChevron", chevron);
                chevron.HorizontalAlignment = HorizontalAlignment.Center;
                chevron.VerticalAlignment = VerticalAlignment.Center;
                chevron.RenderTransformOrigin = RelativePoint.Parse("50%,50%");
                // Stretch.None draws the path geometry at its own size, centred in the 32 by 32
                // box by the alignments set above.
                chevron.Stretch = Stretch.None;
                // The stroke comes from the ExpanderChevronForeground resource and is drawn 1 unit
                // wide.
                var stroke = new DynamicResourceExtension("ExpanderChevronForeground");
                c.ProvideTargetProperty = Shape.StrokeProperty;
                binding = stroke.ProvideValue(c);
                c.ProvideTargetProperty = null;
                AvaloniaObjectExtensions.Bind(chevron, Shape.StrokeProperty, binding, null);
                chevron.StrokeThickness = 1;
                c.PopParent();
                ((ISupportInitialize)chevron).EndInit();
                c.PopParent();
                ((ISupportInitialize)chevronBorder).EndInit();
                c.PopParent();
                ((ISupportInitialize)panel).EndInit();
                c.PopParent();
                ((ISupportInitialize)root).EndInit();
                return root;
            }
        }

        /// <summary>
        /// Builds a link-style template: a single TextBlock showing the templated parent's Content
        /// as underlined text in the parent's Foreground.
        /// </summary>
        private class XamlClosure_4
        {
            public static object Build(IServiceProvider serviceProvider)
            {
                var c = new XamlIlContext.Context<Styles>(serviceProvider, new object[] { FluentOverrideNamespaceInfo.Singleton }, "avares://MonitorServer.Styles/FluentOverride.xaml");
                object i;
                if (serviceProvider != null)
                {
                    i = serviceProvider.GetService(typeof(IRootObjectProvider));
                    if (i != null)
                    {
                        i = ((IRootObjectProvider)i).RootObject;
                        c.RootObject = (Styles)i;
                    }
                }
                c.IntermediateRoot = new TextBlock();
                object root = c.IntermediateRoot;
                ((ISupportInitialize)root).BeginInit();
                var link = (TextBlock)root;
                link.Name = "PART_Link";
                c.AvaloniaNameScope.Register("PART_Link", link);
                IBinding binding = new TemplateBinding(ContentControl.ContentProperty).ProvideValue();
                // Content feeds Text directly, so this variant displays the content as text and
                // uses no ContentTemplate.
                AvaloniaObjectExtensions.Bind(link, TextBlock.TextProperty, binding, null);
                // The underline is parsed from the text "Underline" and set once; no binding can
                // change it later.
                link.TextDecorations = TextDecorationCollection.Parse("Underline");
                binding = new TemplateBinding(TemplatedControl.ForegroundProperty).ProvideValue();
                AvaloniaObjectExtensions.Bind(link, TextBlock.ForegroundProperty, binding, null);
                ((ISupportInitialize)root).EndInit();
                return root;
            }
        }

        /// <summary>
        /// Link variant that keeps the name PART_Link but hosts Content in a ContentPresenter, so
        /// content is not limited to text; no underline or foreground is set here.
        /// </summary>
        private class XamlClosure_5
        {
            public static object Build(IServiceProvider serviceProvider)
            {
                var c = new XamlIlContext.Context<Styles>(serviceProvider, new object[] { FluentOverrideNamespaceInfo.Singleton }, "avares://MonitorServer.Styles/FluentOverride.xaml");
                object i;
                if (serviceProvider != null)
                {
                    i = serviceProvider.GetService(typeof(IRootObjectProvider));
                    if (i != null)
                    {
                        i = ((IRootObjectProvider)i).RootObject;
                        c.RootObject = (Styles)i;
                    }
                }
                c.IntermediateRoot = new ContentPresenter();
                object root = c.IntermediateRoot;
                ((ISupportInitialize)root).BeginInit();
                var link = (ContentPresenter)root;
                link.Name = "PART_Link";
                c.AvaloniaNameScope.Register("PART_Link", link);
                IBinding binding = new TemplateBinding(ContentControl.ContentProperty).ProvideValue();
                AvaloniaObjectExtensions.Bind(link, ContentPresenter.ContentProperty, binding, null);
                ((ISupportInitialize)root).EndInit();
                return root;
            }
        }

        public partial class FluentOverrideNamespaceInfo : IAvaloniaXamlIlXmlNamespaceInfoProvider
        {
            /// <summary>
            /// Maps each XML namespace key to its list of namespace info entries; XmlNamespaces
            /// returns this same dictionary object.
            /// </summary>
            internal IReadOnlyDictionary<string, IReadOnlyList<AvaloniaXamlIlXmlNamespaceInfo>> _services;
            /// <summary>
            /// Each Build method places this instance in its context's namespace-info array, so
            /// whatever it holds when Build runs is what the context uses.
            /// </summary>
            public static IAvaloniaXamlIlXmlNamespaceInfoProvider Singleton;
            public virtual IReadOnlyDictionary<string, IReadOnlyList<AvaloniaXamlIlXmlNamespaceInfo>> XmlNamespaces => _services;
        }
    }
}
