// Stand-in for the Silverlight XAML parser on Windows Phone 7: builds the embedded XAML that a pack URI
// names under its component, setting only the properties and events the stand-in types have.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        private const string ComponentMarker = ";component/";

        private static readonly string[] PresentationNamespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Media", "System.Windows.Media.Imaging", "System.Windows.Shapes" };

        public static void Load(object component, Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString.TrimStart('/');
            int split = path.IndexOf(ComponentMarker, StringComparison.Ordinal);
            Assembly assembly = Assembly.Load(path.Substring(0, split));
            using (Stream stream = assembly.GetManifestResourceStream(path.Substring(split + ComponentMarker.Length)))
            {
                Fill(component, component, XElement.Load(stream));
            }
        }

        private static void Fill(object component, object target, XElement element)
        {
            Type type = target.GetType();
            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.Name == X + "Name")
                {
                    ((FrameworkElement)component).RegisterName(attribute.Value, target);
                    ((FrameworkElement)target).Name = attribute.Value;
                }
                // Namespace declarations, x:Class, x:Key and attached properties are not set here.
                if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace != XNamespace.None || attribute.Name.LocalName.Contains('.'))
                {
                    continue;
                }
                EventInfo handled = type.GetEvent(attribute.Name.LocalName);
                PropertyInfo property = type.GetProperty(attribute.Name.LocalName);
                object value;
                if (handled != null)
                {
                    MethodInfo handler = component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    handled.AddEventHandler(target, Delegate.CreateDelegate(handled.EventHandlerType, component, handler));
                }
                else if (property != null && property.CanWrite && TryConvert(component, attribute.Value, property.PropertyType, out value))
                {
                    property.SetValue(target, value);
                }
            }
            foreach (XElement child in element.Elements())
            {
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    AddContent(target, Build(component, child));
                    continue;
                }
                PropertyInfo property = type.GetProperty(child.Name.LocalName.Substring(dot + 1));
                if (property == null)
                {
                    continue;
                }
                object current = property.GetValue(target);
                foreach (XElement item in child.Elements())
                {
                    if (current is IDictionary)
                    {
                        ((IDictionary)current)[(string)item.Attribute(X + "Key")] = Build(component, item);
                    }
                    else if (current is IList)
                    {
                        ((IList)current).Add(Build(component, item));
                    }
                    else
                    {
                        property.SetValue(target, Build(component, item));
                    }
                }
            }
        }

        private static object Build(object component, XElement element)
        {
            Type type = Resolve(component, element.Name);
            if (type == typeof(DataTemplate))
            {
                return new DataTemplate { Template = element.Elements().FirstOrDefault() };
            }
            object built = Activator.CreateInstance(type);
            Fill(component, built, element);
            return built;
        }

        /// <summary>
        /// The presentation namespace maps to the System.Windows namespaces; "clr-namespace:N;assembly=A" to N.
        /// </summary>
        private static Type Resolve(object component, XName name)
        {
            string xmlns = name.NamespaceName;
            string[] candidates = xmlns.StartsWith("clr-namespace:", StringComparison.Ordinal)
                ? new[] { xmlns.Substring("clr-namespace:".Length).Split(';')[0] }
                : PresentationNamespaces;
            foreach (string candidate in candidates)
            {
                Type type = typeof(XamlLoader).Assembly.GetType(candidate + "." + name.LocalName) ?? component.GetType().Assembly.GetType(candidate + "." + name.LocalName);
                if (type != null)
                {
                    return type;
                }
            }
            throw new InvalidOperationException("no type for XAML element " + name);
        }

        /// <summary>
        /// A {StaticResource} comes from the page's or the application's resources, and is skipped when
        /// neither holds it; other markup such as {Binding} is skipped.
        /// </summary>
        private static bool TryConvert(object component, string text, Type type, out object value)
        {
            value = text;
            if (text.StartsWith("{StaticResource ", StringComparison.Ordinal))
            {
                string key = text.Substring("{StaticResource ".Length).TrimEnd('}').Trim();
                FrameworkElement page = component as FrameworkElement;
                ResourceDictionary resources = page != null && page.Resources.ContainsKey(key) ? page.Resources : Application.Current.Resources;
                // A key found in neither dictionary leaves the property unset here, whereas
                // Silverlight fails the load with a parse error.
                return resources.TryGetValue(key, out value) && type.IsInstanceOfType(value);
            }
            if (text.StartsWith("{", StringComparison.Ordinal))
            {
                return false;
            }
            if (type.IsEnum)
            {
                value = Enum.Parse(type, text);
            }
            else if (type == typeof(Uri))
            {
                value = new Uri(text, UriKind.RelativeOrAbsolute);
            }
            else if (type != typeof(string) && type != typeof(object))
            {
                // Types without IConvertible, such as Brush or ImageSource, stay unset, where
                // Silverlight turns text such as a color name or an image path into them through
                // type converters.
                if (!typeof(IConvertible).IsAssignableFrom(type))
                {
                    return false;
                }
                value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            return true;
        }

        private static void AddContent(object parent, object child)
        {
            foreach (string name in new[] { "Children", "Items", "Buttons" })
            {
                PropertyInfo collection = parent.GetType().GetProperty(name);
                if (collection != null)
                {
                    ((IList)collection.GetValue(parent)).Add(child);
                    return;
                }
            }
            parent.GetType().GetProperty("Content").SetValue(parent, child);
        }
    }
}
