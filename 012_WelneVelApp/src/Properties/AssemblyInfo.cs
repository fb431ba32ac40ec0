using System.Runtime.InteropServices;
using System.Windows;

// ApplicationExtensions.EnableSingleton keys its mutex on this GUID.
[assembly: Guid("6f1c1d2e-4b8a-4f0e-9b1d-3a5c7e2f9a41")]
// Default styles (MessageNotifier) live in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
