// Stand-in for WPF's System.Windows.Media.SolidColorBrush (PresentationCore), which Mono does not have.
// The engine's SetInfoDto holds one as a property type, so the type must load for the set commands;
// nothing outside the WPF window draws with it.
namespace System.Windows.Media
{
    public sealed class SolidColorBrush
    {
    }
}
