using System.Windows;

// The app's controls (SearchTextBox) take their default style from Themes/Generic.xaml here.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
