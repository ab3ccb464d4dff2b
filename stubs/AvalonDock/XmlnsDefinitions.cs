// A stand-in for Xceed AvalonDock's docking manager, with only the members this program uses.
using System.Windows.Markup;

// The XAML namespace AvalonDock's own assembly declares, mapped to both of its code namespaces.
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Layout")]
