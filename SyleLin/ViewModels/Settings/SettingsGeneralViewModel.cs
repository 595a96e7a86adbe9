/*
 * An empty view model for the general settings page; it adds nothing to ViewModelBase.
 */
namespace SyleLin.ViewModels.Settings;

public class SettingsGeneralViewModel : ViewModelBase
{
}
