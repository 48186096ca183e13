// Stand-in for the Xceed Extended WPF Toolkit IntegerUpDown control (namespace Xceed.Wpf.Toolkit,
// XAML namespace http://schemas.xceed.com/wpf/xaml/toolkit), which no registry here serves.
// The callers only place it and give it focus, so a plain text box stands in for it.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : TextBox
    {
    }
}
