using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.XamlIl.Runtime;

/// <summary>
/// The context the compiled style sets build with. Avalonia 11 emits its own copy into each
/// assembly it compiles, internal to it, so this one is written here in the global namespace.
/// </summary>
internal static class XamlIlContext
{
    public class Context<TTarget> : IRootObjectProvider, IAvaloniaXamlIlParentStackProvider, ITypeDescriptorContext,
        IProvideValueTarget, IUriContext, IXamlTypeResolver, IServiceProvider
    {
        public TTarget RootObject;
        public object IntermediateRoot;
        public object ProvideTargetObject;
        public object ProvideTargetProperty;
        public INameScope AvaloniaNameScope;
        public List<object> ParentsStack = new List<object>();
        private readonly IServiceProvider _sp;
        private readonly object[] _staticProviders;

        /// <summary>
        /// Without a service provider the root one is used, so resources resolve up to
        /// Application.Current.
        /// </summary>
        public Context(IServiceProvider sp, object[] staticProviders, string baseUri)
        {
            _sp = sp ?? XamlIlRuntimeHelpers.CreateRootServiceProviderV2();
            _staticProviders = staticProviders;
            if (baseUri != null)
                BaseUri = new Uri(baseUri);
            AvaloniaNameScope = (INameScope)_sp.GetService(typeof(INameScope)) ?? new NameScope();
        }

        object IRootObjectProvider.RootObject =>
            RootObject != null ? RootObject : ((IRootObjectProvider)_sp.GetService(typeof(IRootObjectProvider)))?.RootObject;

        object IRootObjectProvider.IntermediateRootObject => IntermediateRoot;

        /// <summary>
        /// The innermost parent first, then the parents of the outer provider.
        /// </summary>
        IEnumerable<object> IAvaloniaXamlIlParentStackProvider.Parents =>
            Enumerable.Reverse(ParentsStack).Concat(
                ((IAvaloniaXamlIlParentStackProvider)_sp.GetService(typeof(IAvaloniaXamlIlParentStackProvider)))?.Parents ??
                Enumerable.Empty<object>());

        IContainer ITypeDescriptorContext.Container => null;
        object ITypeDescriptorContext.Instance => null;
        PropertyDescriptor ITypeDescriptorContext.PropertyDescriptor => null;
        bool ITypeDescriptorContext.OnComponentChanging() => throw new NotSupportedException();
        void ITypeDescriptorContext.OnComponentChanged() => throw new NotSupportedException();

        object IProvideValueTarget.TargetObject => ProvideTargetObject;
        object IProvideValueTarget.TargetProperty => ProvideTargetProperty;

        public Uri BaseUri { get; set; }

        /// <summary>
        /// Resolves "prefix:Type" (e.g. $parent[Expander]) through the namespace info provider;
        /// assemblies of its list that no longer exist are skipped.
        /// </summary>
        public Type Resolve(string qualifiedTypeName)
        {
            var parts = qualifiedTypeName.Split(':');
            var prefix = parts.Length == 2 ? parts[0] : "";
            var info = (IAvaloniaXamlIlXmlNamespaceInfoProvider)GetService(typeof(IAvaloniaXamlIlXmlNamespaceInfoProvider));
            foreach (var ns in info.XmlNamespaces[prefix])
            {
                try
                {
                    var type = System.Reflection.Assembly.Load(ns.ClrAssemblyName).GetType(ns.ClrNamespace + "." + parts[parts.Length - 1]);
                    if (type != null)
                        return type;
                }
                catch (System.IO.FileNotFoundException)
                {
                }
            }
            throw new ArgumentException("Unable to resolve type " + qualifiedTypeName);
        }

        public object GetService(Type serviceType)
        {
            if (serviceType.IsInstanceOfType(this))
                return this;
            var provider = _staticProviders?.FirstOrDefault(serviceType.IsInstanceOfType);
            return provider ?? _sp.GetService(serviceType);
        }

        public void PushParent(object parent)
        {
            ParentsStack.Add(parent);
            ProvideTargetObject = parent;
        }

        public void PopParent()
        {
            ParentsStack.RemoveAt(ParentsStack.Count - 1);
            ProvideTargetObject = ParentsStack.Count == 0 ? null : ParentsStack[ParentsStack.Count - 1];
        }
    }
}

/// <summary>
/// The property-info getters the compiled code hands to markup extensions as their target
/// property; the extensions used here need none.
/// </summary>
internal static class XamlIlHelpers
{
    public static object SetterValueProperty() => null;
    public static object ReflectionBindingConverterProperty() => null;
    public static object ReflectionBindingRelativeSourceProperty() => null;
}

namespace CompiledAvaloniaXaml
{
    internal partial class AvaloniaResources
    {
        /// <summary>
        /// Namespace info of CustomBasic.xaml, CustomBasicZh.xaml and FluentCompact.xaml: the same
        /// prefixes as FluentOverride's.
        /// </summary>
        public class CustomBasicNamespaceInfo : FluentOverrideNamespaceInfo
        {
            public new static Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider Singleton = new CustomBasicNamespaceInfo();
        }

        public class CustomBasicZhNamespaceInfo : FluentOverrideNamespaceInfo
        {
            public new static Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider Singleton = new CustomBasicZhNamespaceInfo();
        }

        public class FluentCompactNamespaceInfo : FluentOverrideNamespaceInfo
        {
            public new static Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider Singleton = new FluentCompactNamespaceInfo();
        }
    }
}
