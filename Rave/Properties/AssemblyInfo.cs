using System.Runtime.CompilerServices;
using System.Windows;

// The default looks of custom controls are in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

[assembly: InternalsVisibleTo("Tests")]
