/*
 * Fills a Styles collection with resources and styles that restyle common controls: first plain
 * resource values and color-bound brushes, then styles keyed by control type, then a detailed set
 * of Expander styles, then two button variants chosen by style class. One XamlIlContext serves as
 * the service provider for the markup extensions and type converters used here. Local helper
 * functions push the object being built onto the context's parent stack, resolve a value, and pop
 * it again, so each extension sees the nearest style, setter, brush or binding as its parent.
 * Styles are appended in source order, and the method ends by popping the root and completing the
 * name scope.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Avalonia.Styling;

namespace CompiledAvaloniaXaml
{
    internal partial class AvaloniaResources
    {
        public static void PopulateFluentOverride(IServiceProvider serviceProvider, Styles styles)
        {
            // The context carries the resource's base URI and namespace info; converters and
            // extensions below receive it as their service provider, so it must exist before any
            // value is resolved.
            var context = new XamlIlContext.Context<Styles>(serviceProvider, new object[] { FluentOverrideNamespaceInfo.Singleton }, "avares://MonitorServer.Styles/FluentOverride.xaml");
            context.RootObject = styles;
            context.IntermediateRoot = styles;
            // The Styles object is the bottom of the parent stack for the whole method; the
            // PopParent just before the name scope is completed balances this push.
            context.PushParent(styles);

            // Resources are added through the generic dictionary interface, whose Add throws when
            // a key is already present, so every key below may be added only once per call.
            var resources = (IDictionary<object, object>)styles.Resources;

            // Builds a brush whose Color tracks a color resource by key through a dynamic binding
            // rather than a fixed copy. For example, "ExpanderBorderBrush" gets a brush whose
            // color follows "SystemBaseLowColor", so a later change to that color resource also
            // changes the brush.
            void AddBrushResource(string key, string colorKey)
            {
                var brush = new SolidColorBrush();
                context.PushParent(brush);
                var extension = new DynamicResourceExtension(colorKey);
                // The target property is set only while ProvideValue runs and cleared right after,
                // so a later extension never sees a target left over from this one.
                context.ProvideTargetProperty = SolidColorBrush.ColorProperty;
                IBinding binding = extension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                AvaloniaObjectExtensions.Bind(brush, SolidColorBrush.ColorProperty, binding, null);
                context.PopParent();
                resources.Add(key, brush);
            }

            // Used only where the fill adds plain setters or animations, so the style does not
            // need to be on the parent stack while it is filled.
            void AddStyle(Selector selector, Action<Style> fill)
            {
                var style = new Style();
                style.Selector = selector;
                fill(style);
                styles.Add(style);
            }

            // Pushes the style while it is filled, so values made by SetWithParent resolve with
            // this style beneath their setter on the parent stack.
            void AddParentStyle(Selector selector, Action<Style> fill)
            {
                var style = new Style();
                context.PushParent(style);
                style.Selector = selector;
                fill(style);
                context.PopParent();
                styles.Add(style);
            }

            // Stores the value as given; nothing is resolved through the context.
            void Set(Style style, AvaloniaProperty property, object value)
            {
                style.Setters.Add(new Setter(property, value));
            }

            // The value is created lazily, after the setter is pushed and its Property is
            // assigned, so an extension or converter run by createValue sees this setter as its
            // innermost parent.
            void SetWithParent(Style style, AvaloniaProperty property, Func<object> createValue)
            {
                var setter = new Setter();
                context.PushParent(setter);
                setter.Property = property;
                setter.Value = createValue();
                context.PopParent();
                style.Setters.Add(setter);
            }

            // Parses text such as "White" or "LightGray" into a brush with the invariant culture;
            // the cast fails if the converter returns something that is not a brush.
            IBrush Brush(string text)
            {
                return (IBrush)new BrushConverter().ConvertFrom(context, CultureInfo.InvariantCulture, text);
            }

            // Parses a transform string; for example "scale(0.95)" gives a transform that draws
            // the element at 95% of its size.
            ITransform Transform(string text)
            {
                return (ITransform)new TransformConverter().ConvertFrom(context, CultureInfo.InvariantCulture, text);
            }

            // Resolves a resource key into a dynamic value targeted at a setter's Value, so the
            // setter follows the resource if it changes instead of holding the value found now.
            object DynamicResource(string key)
            {
                var extension = new DynamicResourceExtension(key);
                context.ProvideTargetProperty = XamlIlHelpers.SetterValueProperty();
                var value = extension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                return value;
            }

            // Binds to the CornerRadius of the nearest ancestor Expander. With a null key the
            // radius passes through unchanged; otherwise the converter found under that key is
            // attached, so header and content can each keep only some corners of the same radius.
            object ExpanderCornerRadius(string converterKey)
            {
                var binding = new ReflectionBindingExtension("$parent[Expander].CornerRadius");
                if (converterKey != null)
                {
                    // The binding is pushed while its converter is resolved, so the static
                    // resource lookup runs with the binding as its parent and the binding's
                    // Converter as its target.
                    context.PushParent(binding);
                    var converter = new StaticResourceExtension(converterKey);
                    context.ProvideTargetProperty = XamlIlHelpers.ReflectionBindingConverterProperty();
                    var resolved = converter.ProvideValue(context);
                    context.ProvideTargetProperty = null;
                    binding.Converter = (IValueConverter)resolved;
                    context.PopParent();
                }
                context.ProvideTargetProperty = XamlIlHelpers.SetterValueProperty();
                var value = binding.ProvideValue(context);
                context.ProvideTargetProperty = null;
                return value;
            }

            // Wraps a build function in a deferred factory, so template content is built only when
            // a control applies the template; the template is on the parent stack while the
            // factory captures the context.
            ControlTemplate CreateTemplate(Func<IServiceProvider, object> build)
            {
                var template = new ControlTemplate();
                context.PushParent(template);
                template.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<Control>(build, context);
                context.PopParent();
                return template;
            }

            // Appends each name as a class to an Expander type selector; names starting with a
            // colon are pseudo-classes. For example (":expanded", ":up") gives
            // Expander:expanded:up, and no names give plain Expander.
            Selector ExpanderSelector(params string[] classes)
            {
                Selector selector = Selectors.OfType(null, typeof(Expander));
                foreach (var name in classes)
                {
                    selector = Selectors.Class(selector, name);
                }
                return selector;
            }

            // Matches Expanders that lack the :expanded pseudo-class, that is, collapsed ones.
            Selector CollapsedExpander()
            {
                return Selectors.Not(Selectors.OfType(null, typeof(Expander)), Selectors.Class(null, ":expanded"));
            }

            // Reaches into the given Expander's template for the ToggleButton named
            // ExpanderHeader; the helpers below go one template deeper, into that header's own
            // template.
            Selector HeaderOf(Selector expander)
            {
                return Selectors.Name(Selectors.OfType(Selectors.Template(expander), typeof(ToggleButton)), "ExpanderHeader");
            }

            Selector HeaderBackgroundOf(Selector expander)
            {
                return Selectors.Name(Selectors.OfType(Selectors.Template(HeaderOf(expander)), typeof(Border)), "ToggleButtonBackground");
            }

            Selector ChevronBorderOf(Selector expander)
            {
                return Selectors.Name(Selectors.OfType(Selectors.Template(HeaderOf(expander)), typeof(Border)), "ExpandCollapseChevronBorder");
            }

            Selector ChevronOf(Selector expander)
            {
                return Selectors.Name(Selectors.OfType(Selectors.Template(HeaderOf(expander)), typeof(Path)), "ExpandCollapseChevron");
            }

            Selector ContentOf(Selector expander)
            {
                return Selectors.Name(Selectors.OfType(Selectors.Template(expander), typeof(Border)), "ExpanderContent");
            }

            // Same pattern as ExpanderSelector for Button. For example ("linkbutton",
            // ":pointerover") gives Button.linkbutton:pointerover.
            Selector ButtonSelector(params string[] classes)
            {
                Selector selector = Selectors.OfType(null, typeof(Button));
                foreach (var name in classes)
                {
                    selector = Selectors.Class(selector, name);
                }
                return selector;
            }

            // Expander sizing values. The four dropdown thicknesses each leave out one edge, the
            // one where the content border meets the header.
            resources.Add("ExpanderHeaderPadding", new Thickness(16d, 16d, 16d, 16d));
            resources.Add("ExpanderContentPadding", new Thickness(0d, 0d, 0d, 0d));
            resources.Add("ExpanderBorderThickness", new Thickness(1d, 1d, 1d, 1d));
            resources.Add("ExpanderDropdownLeftBorderThickness", new Thickness(1d, 1d, 0d, 1d));
            resources.Add("ExpanderDropdownUpBorderThickness", new Thickness(1d, 1d, 1d, 0d));
            resources.Add("ExpanderDropdownRightBorderThickness", new Thickness(0d, 1d, 1d, 1d));
            resources.Add("ExpanderDropdownDownBorderThickness", new Thickness(1d, 0d, 1d, 1d));
            // These brush keys are used by the Expander styles further down through
            // DynamicResource, so they stay live when the referenced colors change.
            AddBrushResource("ExpanderBackground", "SystemAltMediumHighColor");
            AddBrushResource("ExpanderBorderBrush", "SystemBaseLowColor");
            AddBrushResource("ExpanderDropDownBackground", "SystemChromeMediumLowColor");
            AddBrushResource("ExpanderDropDownBorderBrush", "SystemBaseLowColor");
            AddBrushResource("ExpanderForeground", "SystemBaseHighColor");
            AddBrushResource("ExpanderChevronForeground", "SystemBaseHighColor");

            AddParentStyle(Selectors.OfType(null, typeof(Window)), style =>
            {
                SetWithParent(style, TemplatedControl.BackgroundProperty, () => Brush("WhiteSmoke"));
                // The font family is a comma-separated fallback list of font names, read relative
                // to the context's base URI; the first font available on the system is used.
                Set(style, TemplatedControl.FontFamilyProperty, new FontFamily(context.BaseUri, "Microsoft YaHei,Simsun,苹方-简,宋体-简"));
            });

            AddParentStyle(Selectors.OfType(null, typeof(HeaderedContentControl)), style =>
            {
                SetWithParent(style, TemplatedControl.BackgroundProperty, () => Brush("White"));
                // The template content comes from XamlClosure_1.Build and is built only when a
                // HeaderedContentControl applies it.
                SetWithParent(style, TemplatedControl.TemplateProperty, () => CreateTemplate(XamlClosure_1.Build));
            });

            AddStyle(Selectors.OfType(null, typeof(CheckBox)), style =>
            {
                Set(style, Layoutable.MinWidthProperty, 20d);
                Set(style, ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center);
                Set(style, ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Left);
            });

            AddStyle(Selectors.OfType(null, typeof(RadioButton)), style =>
            {
                Set(style, ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center);
                Set(style, ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Left);
                // RadioButtons get a 30-unit margin on every side, while the 8-unit left padding
                // puts space between the mark and its content.
                Set(style, Layoutable.MarginProperty, new Thickness(30d, 30d, 30d, 30d));
                Set(style, TemplatedControl.PaddingProperty, new Thickness(8d, 0d, 0d, 0d));
            });

            AddStyle(Selectors.OfType(null, typeof(ComboBox)), style =>
            {
                Set(style, Layoutable.MinWidthProperty, 20d);
                Set(style, Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            });

            AddStyle(Selectors.OfType(null, typeof(TabControl)), style =>
            {
                Set(style, TemplatedControl.PaddingProperty, new Thickness(0d, 0d, 0d, 0d));
            });

            AddStyle(Selectors.OfType(null, typeof(TabItem)), style =>
            {
                Set(style, TemplatedControl.FontSizeProperty, 16d);
                Set(style, TemplatedControl.PaddingProperty, new Thickness(5d, 5d, 5d, 5d));
            });

            AddParentStyle(Selectors.OfType(null, typeof(Button)), style =>
            {
                Set(style, ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center);
                Set(style, ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center);
                Set(style, Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
                SetWithParent(style, TemplatedControl.BackgroundProperty, () => Brush("White"));
                Set(style, TemplatedControl.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d));
                SetWithParent(style, TemplatedControl.BorderBrushProperty, () => Brush("LightGray"));
            });

            AddStyle(Selectors.OfType(null, typeof(ListBoxItem)), style =>
            {
                Set(style, TemplatedControl.PaddingProperty, new Thickness(2.5, 2d, 0d, 0d));
                Set(style, ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
            });

            AddParentStyle(Selectors.OfType(null, typeof(ListBox)), style =>
            {
                Set(style, Layoutable.MarginProperty, new Thickness(2.5, 2.5, 2.5, 2.5));
                SetWithParent(style, TemplatedControl.BackgroundProperty, () => Brush("White"));
                Set(style, TemplatedControl.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d));
                SetWithParent(style, TemplatedControl.BorderBrushProperty, () => Brush("LightGray"));
            });

            AddStyle(Selectors.OfType(null, typeof(TreeViewItem)), style =>
            {
                Set(style, TemplatedControl.PaddingProperty, new Thickness(2.5, 0d, 0d, 0d));
            });

            AddParentStyle(Selectors.OfType(null, typeof(TreeView)), style =>
            {
                Set(style, Layoutable.MarginProperty, new Thickness(2.5, 2.5, 2.5, 2.5));
                SetWithParent(style, TemplatedControl.BackgroundProperty, () => Brush("White"));
                Set(style, TemplatedControl.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d));
                SetWithParent(style, TemplatedControl.BorderBrushProperty, () => Brush("LightGray"));
            });

            AddStyle(Selectors.OfType(null, typeof(CalendarDatePicker)), style =>
            {
                Set(style, Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            });

            // Base look for every Expander. Colors, border and corner radius come from dynamic
            // resources, so theme changes reach expanders already shown.
            AddParentStyle(ExpanderSelector(), style =>
            {
                SetWithParent(style, TemplatedControl.BackgroundProperty, () => DynamicResource("ExpanderBackground"));
                SetWithParent(style, TemplatedControl.BorderThicknessProperty, () => DynamicResource("ExpanderBorderThickness"));
                SetWithParent(style, TemplatedControl.BorderBrushProperty, () => DynamicResource("ExpanderBorderBrush"));
                // "ControlCornerRadius" is not added here, so it must be found in resources
                // further up when the value is resolved.
                SetWithParent(style, TemplatedControl.CornerRadiusProperty, () => DynamicResource("ControlCornerRadius"));
                Set(style, Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
                Set(style, ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Left);
                Set(style, ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Top);
                Set(style, TemplatedControl.PaddingProperty, new Thickness(2d, 2d, 2d, 2d));
            });

            // The template is set in its own style after the base properties, so the header and
            // content selectors below, which match parts of that template, have named parts to
            // find.
            AddParentStyle(ExpanderSelector(), style =>
            {
                SetWithParent(style, TemplatedControl.TemplateProperty, () => CreateTemplate(XamlClosure_2.Build));
            });

            AddParentStyle(HeaderOf(ExpanderSelector()), style =>
            {
                Set(style, ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Left);
                SetWithParent(style, TemplatedControl.TemplateProperty, () => CreateTemplate(XamlClosure_3.Build));
            });

            // Sets the pressed header's render transform to null, so the header neither scales nor
            // moves while pressed, whatever transform another style gives it.
            AddStyle(Selectors.Class(HeaderOf(ExpanderSelector()), ":pressed"), style =>
            {
                Set(style, Visual.RenderTransformProperty, null);
            });

            // Headers of left- and right-expanding Expanders stretch vertically, because they are
            // docked to a side and should span the full height.
            AddStyle(Selectors.Or(new List<Selector> { HeaderOf(ExpanderSelector(":left")), HeaderOf(ExpanderSelector(":right")) }), style =>
            {
                Set(style, Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch);
            });

            // This Border sits inside the header ToggleButton's template, so these template
            // bindings take their values from that ToggleButton.
            AddStyle(HeaderBackgroundOf(ExpanderSelector()), style =>
            {
                Set(style, Border.BackgroundProperty, new TemplateBinding(Border.BackgroundProperty).ProvideValue());
                Set(style, Border.BorderBrushProperty, new TemplateBinding(Border.BorderBrushProperty).ProvideValue());
                Set(style, Border.BorderThicknessProperty, new TemplateBinding(Border.BorderThicknessProperty).ProvideValue());
            });

            // A collapsed Expander shows only its header, so the header background keeps the full
            // corner radius with no converter.
            AddParentStyle(HeaderBackgroundOf(CollapsedExpander()), style =>
            {
                SetWithParent(style, Border.CornerRadiusProperty, () => ExpanderCornerRadius(null));
            });

            // Header and content split the corner radius by where each one sits. For an Expander
            // expanding up, the header is docked at the bottom and keeps the bottom corners, while
            // the content above it keeps the top corners. Down, left and right follow the same
            // rule: the header keeps the corners away from the content, and the content keeps the
            // rest.
            AddParentStyle(HeaderBackgroundOf(ExpanderSelector(":expanded", ":up")), style =>
            {
                SetWithParent(style, Border.CornerRadiusProperty, () => ExpanderCornerRadius("BottomCornerRadiusFilterConverter"));
            });

            AddParentStyle(ContentOf(ExpanderSelector(":expanded", ":up")), style =>
            {
                SetWithParent(style, Border.CornerRadiusProperty, () => ExpanderCornerRadius("TopCornerRadiusFilterConverter"));
            });

            AddParentStyle(HeaderBackgroundOf(ExpanderSelector(":expanded", ":down")), style =>
            {
                SetWithParent(style, Border.CornerRadiusProperty, () => ExpanderCornerRadius("TopCornerRadiusFilterConverter"));
            });

            AddParentStyle(ContentOf(ExpanderSelector(":expanded", ":down")), style =>
            {
                SetWithParent(style, Border.CornerRadiusProperty, () => ExpanderCornerRadius("BottomCornerRadiusFilterConverter"));
            });

            AddParentStyle(HeaderBackgroundOf(ExpanderSelector(":expanded", ":left")), style =>
            {
                SetWithParent(style, Border.CornerRadiusProperty, () => ExpanderCornerRadius("RightCornerRadiusFilterConverter"));
            });

            AddParentStyle(ContentOf(ExpanderSelector(":expanded", ":left")), style =>
            {
                SetWithParent(style, Border.CornerRadiusProperty, () => ExpanderCornerRadius("LeftCornerRadiusFilterConverter"));
            });

            AddParentStyle(HeaderBackgroundOf(ExpanderSelector(":expanded", ":right")), style =>
            {
                SetWithParent(style, Border.CornerRadiusProperty, () => ExpanderCornerRadius("LeftCornerRadiusFilterConverter"));
            });

            AddParentStyle(ContentOf(ExpanderSelector(":expanded", ":right")), style =>
            {
                SetWithParent(style, Border.CornerRadiusProperty, () => ExpanderCornerRadius("RightCornerRadiusFilterConverter"));
            });

            // The header docks on the side opposite the expansion direction: left goes to Right,
            // up to Bottom, right to Left and down to Top, so the content opens toward the named
            // direction.
            AddStyle(HeaderOf(ExpanderSelector(":left")), style =>
            {
                Set(style, DockPanel.DockProperty, Dock.Right);
            });

            AddStyle(HeaderOf(ExpanderSelector(":up")), style =>
            {
                Set(style, DockPanel.DockProperty, Dock.Bottom);
            });

            AddStyle(HeaderOf(ExpanderSelector(":right")), style =>
            {
                Set(style, DockPanel.DockProperty, Dock.Left);
            });

            AddStyle(HeaderOf(ExpanderSelector(":down")), style =>
            {
                Set(style, DockPanel.DockProperty, Dock.Top);
            });

            // The expanded chevron border turns to 180 degrees over 625000 ticks, which is 62.5
            // milliseconds. FillMode.Both keeps the final angle after the animation ends, so the
            // chevron stays flipped.
            AddStyle(ChevronBorderOf(ExpanderSelector(":expanded")), style =>
            {
                var animation = new Animation();
                animation.FillMode = FillMode.Both;
                animation.Duration = TimeSpan.FromTicks(625000L);
                var keyFrame = new KeyFrame();
                keyFrame.Cue = Cue.Parse("100%", CultureInfo.InvariantCulture);
                keyFrame.Setters.Add(new Setter(RotateTransform.AngleProperty, 180d));
                animation.Children.Add(keyFrame);
                style.Animations.Add(animation);
            });

            // The collapsed case runs the reverse path, from 180 back to 0 degrees, with an
            // explicit start frame so the rotation begins from the flipped position.
            AddStyle(ChevronBorderOf(CollapsedExpander()), style =>
            {
                var animation = new Animation();
                animation.FillMode = FillMode.Both;
                animation.Duration = TimeSpan.FromTicks(625000L);
                var startFrame = new KeyFrame();
                startFrame.Cue = Cue.Parse("0%", CultureInfo.InvariantCulture);
                startFrame.Setters.Add(new Setter(RotateTransform.AngleProperty, 180d));
                animation.Children.Add(startFrame);
                var endFrame = new KeyFrame();
                endFrame.Cue = Cue.Parse("100%", CultureInfo.InvariantCulture);
                endFrame.Setters.Add(new Setter(RotateTransform.AngleProperty, 0d));
                animation.Children.Add(endFrame);
                style.Animations.Add(animation);
            });

            // Each chevron is an open V, 7 units deep and 14 long, pointing toward the expansion
            // direction. Here the lines go (7,0) to (0,7) to (7,14), so the point is at the left.
            AddStyle(ChevronOf(ExpanderSelector(":left")), style =>
            {
                Set(style, Path.DataProperty, Geometry.Parse("M 7 0 L 0 7 L 7 14"));
            });

            // The lines go (0,7) to (7,0) to (14,7), so the point is at the top.
            AddStyle(ChevronOf(ExpanderSelector(":up")), style =>
            {
                Set(style, Path.DataProperty, Geometry.Parse("M 0 7 L 7 0 L 14 7"));
            });

            // The lines go (0,0) to (7,7) to (0,14), so the point is at the right.
            AddStyle(ChevronOf(ExpanderSelector(":right")), style =>
            {
                Set(style, Path.DataProperty, Geometry.Parse("M 0 0 L 7 7 L 0 14"));
            });

            // The lines go (0,0) to (7,7) to (14,0), so the point is at the bottom.
            AddStyle(ChevronOf(ExpanderSelector(":down")), style =>
            {
                Set(style, Path.DataProperty, Geometry.Parse("M 0 0 L 7 7 L 14 0"));
            });

            // The content border drops the edge that touches the header. For a left-expanding
            // Expander the header is on the right, so "ExpanderDropdownLeftBorderThickness"
            // (1,1,0,1) leaves the right edge at zero.
            AddParentStyle(ContentOf(ExpanderSelector(":left")), style =>
            {
                SetWithParent(style, Border.BorderThicknessProperty, () => DynamicResource("ExpanderDropdownLeftBorderThickness"));
            });

            AddParentStyle(ContentOf(ExpanderSelector(":up")), style =>
            {
                SetWithParent(style, Border.BorderThicknessProperty, () => DynamicResource("ExpanderDropdownUpBorderThickness"));
            });

            AddParentStyle(ContentOf(ExpanderSelector(":right")), style =>
            {
                SetWithParent(style, Border.BorderThicknessProperty, () => DynamicResource("ExpanderDropdownRightBorderThickness"));
            });

            AddParentStyle(ContentOf(ExpanderSelector(":down")), style =>
            {
                SetWithParent(style, Border.BorderThicknessProperty, () => DynamicResource("ExpanderDropdownDownBorderThickness"));
            });

            // Buttons with the linkbutton class show transparent, blue text with their own
            // template. The template is made here directly and stored through a plain setter, not
            // through CreateTemplate.
            AddParentStyle(ButtonSelector("linkbutton"), style =>
            {
                SetWithParent(style, TemplatedControl.BackgroundProperty, () => Brush("Transparent"));
                SetWithParent(style, TemplatedControl.ForegroundProperty, () => Brush("Blue"));
                var template = new ControlTemplate();
                template.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<Control>(XamlClosure_4.Build, context);
                Set(style, TemplatedControl.TemplateProperty, template);
            });

            // On hover a link turns red and shows a hand cursor; disabled links turn gray and
            // pressed ones are drawn at 95% size.
            AddParentStyle(ButtonSelector("linkbutton", ":pointerover"), style =>
            {
                SetWithParent(style, TemplatedControl.ForegroundProperty, () => Brush("Red"));
                Set(style, InputElement.CursorProperty, new Cursor(StandardCursorType.Hand));
            });

            AddParentStyle(ButtonSelector("linkbutton", ":disabled"), style =>
            {
                SetWithParent(style, TemplatedControl.ForegroundProperty, () => Brush("Gray"));
            });

            AddParentStyle(ButtonSelector("linkbutton", ":pressed"), style =>
            {
                SetWithParent(style, Visual.RenderTransformProperty, () => Transform("scale(0.95)"));
            });

            // Image buttons rest at 80% opacity, go fully opaque and shrink to 95% on hover,
            // shrink to 85% when pressed, and fade to 40% when disabled.
            AddParentStyle(ButtonSelector("imagebutton"), style =>
            {
                SetWithParent(style, TemplatedControl.BackgroundProperty, () => Brush("Transparent"));
                Set(style, Visual.OpacityProperty, 0.8);
                SetWithParent(style, TemplatedControl.ForegroundProperty, () => Brush("Blue"));
                var template = new ControlTemplate();
                template.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<Control>(XamlClosure_5.Build, context);
                Set(style, TemplatedControl.TemplateProperty, template);
            });

            AddParentStyle(ButtonSelector("imagebutton", ":pointerover"), style =>
            {
                Set(style, Visual.OpacityProperty, 1d);
                Set(style, InputElement.CursorProperty, new Cursor(StandardCursorType.Hand));
                SetWithParent(style, Visual.RenderTransformProperty, () => Transform("scale(0.95)"));
            });

            AddStyle(ButtonSelector("imagebutton", ":disabled"), style =>
            {
                Set(style, Visual.OpacityProperty, 0.4);
            });

            AddParentStyle(ButtonSelector("imagebutton", ":pressed"), style =>
            {
                SetWithParent(style, Visual.RenderTransformProperty, () => Transform("scale(0.85)"));
            });

            // Pops the Styles pushed at the start, so the parent stack is empty again before the
            // name scope is completed.
            context.PopParent();
            context.AvaloniaNameScope.Complete();
        }
    }
}
