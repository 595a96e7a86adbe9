using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using SyleLin.ViewModels;

namespace SyleLin;

/// <summary>
/// Given a view model, returns the corresponding view if possible.
/// </summary>
public class ViewLocator : IDataTemplate
{
    public Control? Build(object? param)
    {
        if (param is null)
            return null;
        
        // Every "ViewModel" in the full name is replaced, so SyleLin.ViewModels.XViewModel
        // becomes SyleLin.Views.XView.
        var name = param.GetType().FullName!.Replace("ViewModel", "View", StringComparison.Ordinal);
        var type = Type.GetType(name);

        if (type != null)
        {
            return (Control)Activator.CreateInstance(type)!;
        }
        // An unmatched type shows its name instead of throwing.
        return new TextBlock { Text = "Not Found: " + name };
    }

    public bool Match(object? data)
    {
        return data is ViewModelBase;
    }
}
