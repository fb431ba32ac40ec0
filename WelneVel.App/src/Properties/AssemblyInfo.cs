using System.Runtime.InteropServices;
using System.Windows;

// ApplicationExtensions.EnableSingleton names its single-instance mutex after this GUID.
[assembly: Guid("42921b95-2d74-47eb-bf3e-ff2636365e66")]
// Default styles (MessageNotifier) live in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
