// Stand-in for the third-party WpfPropertyGrid control (not served): a DataGrid listing the browsable
// properties of SelectedObjects (category, name, value as text), with the selected row as
// SelectedProperty and its description raised through OnSelectedPropertyChanged.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Data;

namespace System.Windows.Controls.WpfPropertyGrid
{
    public class PropertyGrid : ContentControl
    {
        private readonly DataGrid grid = new DataGrid
        {
            AutoGenerateColumns = false,
            CanUserAddRows = false,
            CanUserDeleteRows = false,
            SelectionMode = DataGridSelectionMode.Single
        };

        private object[] selectedObjects;

        public PropertyGrid()
        {
            this.grid.Columns.Add(new DataGridTextColumn { Header = "Category", Binding = new Binding(nameof(PropertyItem.Category)), IsReadOnly = true });
            this.grid.Columns.Add(new DataGridTextColumn { Header = "Name", Binding = new Binding(nameof(PropertyItem.Name)), IsReadOnly = true });
            this.grid.Columns.Add(new DataGridTextColumn { Header = "Value", Binding = new Binding(nameof(PropertyItem.Value)) { ValidatesOnExceptions = true }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            this.grid.SelectionChanged += (s, e) => this.OnSelectedPropertyChanged?.Invoke(this.SelectedProperty?.Description ?? string.Empty);
            this.Content = this.grid;
        }

        /// <summary>Raised with the description of the newly selected property.</summary>
        public event Action<string> OnSelectedPropertyChanged;

        public object[] SelectedObjects
        {
            get => this.selectedObjects;
            set
            {
                this.selectedObjects = value;
                this.grid.ItemsSource = value?.Where(o => o != null).SelectMany(PropertyItem.Of).ToList();
            }
        }

        public PropertyItem SelectedProperty => this.grid.SelectedItem as PropertyItem;
    }

    public class PropertyItem
    {
        public PropertyItem(object component, PropertyInfo info)
        {
            this.Component = component;
            this.Info = info;
        }

        public object Component { get; }

        public PropertyInfo Info { get; }

        public string Category => this.Info.GetCustomAttribute<CategoryAttribute>()?.Category ?? this.Component.GetType().Name;

        public string Name => this.Info.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? this.Info.Name;

        public string Description => this.Info.GetCustomAttribute<DescriptionAttribute>()?.Description ?? string.Empty;

        public string Value
        {
            get => TypeDescriptor.GetConverter(this.Info.PropertyType).ConvertToInvariantString(this.Info.GetValue(this.Component));
            set
            {
                if (this.Info.CanWrite)
                {
                    this.Info.SetValue(this.Component, TypeDescriptor.GetConverter(this.Info.PropertyType).ConvertFromInvariantString(value));
                }
            }
        }

        internal static IEnumerable<PropertyItem> Of(object component)
        {
            return component.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && (p.GetCustomAttribute<BrowsableAttribute>()?.Browsable ?? true))
                .Select(p => new PropertyItem(component, p));
        }
    }
}
