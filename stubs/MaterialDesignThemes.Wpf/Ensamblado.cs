// Stand-in for MaterialDesignThemes.Wpf, which no registry here serves: a small working replacement written
// as ordinary WPF controls, with only the types and members the program's XAML and code use. The controls'
// looks are in Themes/Generic.xaml; Themes/Estilos.xaml holds the five named styles the XAML asks for and is
// merged in the program's App.xaml.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
[assembly: XmlnsPrefix("http://materialdesigninxaml.net/winfx/xaml/themes", "materialDesign")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
