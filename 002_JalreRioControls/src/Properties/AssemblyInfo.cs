using System.Windows;

// DomainUpDown takes its default style from Themes/Generic.xaml here.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
