/*
 * An empty view model for the network settings page; it adds nothing to ViewModelBase.
 */
namespace SyleLin.ViewModels.Settings;

public class SettingsNetworkViewModel : ViewModelBase
{
}
