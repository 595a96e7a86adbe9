/*
 * A templated Avalonia control that exposes an item source, the selected item and a selection name
 * as styled properties, so styles and bindings can set them. Each CLR property reads and writes
 * its registered StyledProperty through GetValue and SetValue.
 */
using Avalonia;
using Avalonia.Controls.Primitives;
using System.Collections;

namespace SyleLin.Controls
{
    public class AsideNavItem : TemplatedControl
    {
        /// <summary>
        /// No default is given, so ItemSource reads null until something sets it.
        /// </summary>
        public static readonly StyledProperty<IEnumerable> ItemSourceProperty = AvaloniaProperty.Register<AsideNavItem, IEnumerable>(
            nameof(ItemSource));

        public static readonly StyledProperty<object?> SelectedItemProperty = AvaloniaProperty.Register<AsideNavItem, object?>(
            nameof(SelectedItem));

        /// <summary>
        /// Reads "Item Name" until a value is set.
        /// </summary>
        public static readonly StyledProperty<string> SelectedItemNameProperty = AvaloniaProperty.Register<AsideNavItem, string>(
            nameof(SelectedItemName), "Item Name");

        public IEnumerable ItemSource
        {
            get => GetValue(ItemSourceProperty);
            set => SetValue(ItemSourceProperty, value);
        }

        public object? SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public string SelectedItemName
        {
            get => GetValue(SelectedItemNameProperty);
            set => SetValue(SelectedItemNameProperty, value);
        }
    }
}
