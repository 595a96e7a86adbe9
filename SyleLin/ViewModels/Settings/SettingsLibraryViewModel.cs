/*
 * An empty view model for the library settings page; it adds nothing to ViewModelBase.
 */
namespace SyleLin.ViewModels.Settings;

public class SettingsLibraryViewModel : ViewModelBase
{
}
