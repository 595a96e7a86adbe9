/*
 * Styled properties for a templated settings row with a title, a description, a button, a text
 * value, a checkbox state and a command. The class has no logic of its own, so how and where each
 * value appears depends entirely on its control template. Each CLR property below only forwards to
 * GetValue or SetValue on its registered property.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls.Primitives;

namespace SyleLin.Controls;

public class SettingsMenuOptionControl : TemplatedControl
{
    /// <summary>
    /// The last argument of each registration is the default used until something sets the
    /// property. For example, an unset Title returns the literal text "Title".
    /// </summary>
    public static readonly StyledProperty<string> TitleProperty = AvaloniaProperty
        .Register<SettingsMenuOptionControl, string>(nameof(Title), "Title");

    public static readonly StyledProperty<string> DescriptionProperty = AvaloniaProperty
         .Register<SettingsMenuOptionControl, string>(nameof(Description), "Description");

    public static readonly StyledProperty<string> ButtonTextProperty = AvaloniaProperty
        .Register<SettingsMenuOptionControl, string>(nameof(ButtonText), "ButtonText");

    /// <summary>
    /// The button starts enabled, because the default here is true.
    /// </summary>
    public static readonly StyledProperty<bool> ButtonEnabledProperty = AvaloniaProperty
        .Register<SettingsMenuOptionControl, bool>(nameof(ButtonEnabled), true);

    public static readonly StyledProperty<object> LoadingButtonContentProperty = AvaloniaProperty
        .Register<SettingsMenuOptionControl, object>(nameof(LoadingButtonContent), ButtonTextProperty);

    public static readonly StyledProperty<string> TextValueProperty = AvaloniaProperty
        .Register<SettingsMenuOptionControl, string>(nameof(TextValue), "TextValue");

    /// <summary>
    /// The checkbox state starts unchecked.
    /// </summary>
    public static readonly StyledProperty<bool> CheckedProperty = AvaloniaProperty
        .Register<SettingsMenuOptionControl, bool>(nameof(Checked), false);

    /// <summary>
    /// Command defaults to null, and its nullable type lets a binding clear it back to null.
    /// </summary>
    public static readonly StyledProperty<ICommand?> CommandProperty = AvaloniaProperty
        .Register<SettingsMenuOptionControl, ICommand?>(nameof(Command), null);

    public string Title
    {
        // The wrappers go through the styled-property system, so these getters return values from
        // styles, bindings or XAML as well as from direct sets.
        get => this.GetValue(TitleProperty);
        set => this.SetValue(TitleProperty, value);
    }

    public string Description
    {
        get => this.GetValue(DescriptionProperty);
        set => this.SetValue(DescriptionProperty, value);
    }

    public string ButtonText
    {
        get => this.GetValue(ButtonTextProperty);
        set => this.SetValue(ButtonTextProperty, value);
    }

    public bool ButtonEnabled
    {
        get => this.GetValue(ButtonEnabledProperty);
        set => this.SetValue(ButtonEnabledProperty, value);
    }

    /// <summary>
    ///     Content of the button when it is in the loading state
    /// </summary>
    public object LoadingButtonContent
    {
        get => this.GetValue(LoadingButtonContentProperty);
        set => this.SetValue(LoadingButtonContentProperty, value);
    }

    /// <summary>
    ///     Contents of the textbox
    /// </summary>
    public string TextValue
    {
        get => this.GetValue(TextValueProperty);
        set => this.SetValue(TextValueProperty, value);
    }

    /// <summary>
    ///     Value of the CheckBox
    /// </summary>
    public bool Checked
    {
        get => this.GetValue(CheckedProperty);
        set => this.SetValue(CheckedProperty, value);
    }

    /// <summary>
    ///     ICommand Binding
    /// </summary>
    public ICommand? Command
    {
        get => this.GetValue(CommandProperty);
        set => this.SetValue(CommandProperty, value);
    }
}
