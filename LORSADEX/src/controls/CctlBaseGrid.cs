/*
 * Extends Grid with helpers for building layouts in code. RowDefinitionX and ColumnDefinitionX
 * each append one sized row or column, and AddSiteElement places a child at a row and column
 * index, so callers add definitions and then site elements by index. It also raises
 * PropertyChanged by name and builds bindings that read from an ancestor of a given type.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace lorsadex.controls
{
    public class CctlBaseGrid : Grid, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public static Binding CreateRelativeBinding(Object thisPtr, string path)
        {
            Binding data = new Binding(path);
            // FindAncestor with level 1 walks up the tree from the binding target to the nearest
            // element of thisPtr's runtime type, so the path resolves against that ancestor rather
            // than the DataContext.
            data.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, thisPtr.GetType(), 1);
            return data;
        }

        #region Grid Rows / Columns
        public void RowDefinitionX(GridUnitType gridUnitType, double gridUnitValue = 1)
        {
            RowDefinition definition = new RowDefinition();
            // For example, (Star, 2) gives a row twice as tall as a (Star, 1) row.
            definition.Height = new GridLength(gridUnitValue, gridUnitType);
            RowDefinitions.Add(definition);
        }
        public void ColumnDefinitionX(GridUnitType gridUnitType, double gridUnitValue = 1)
        {
            ColumnDefinition definition = new ColumnDefinition();
            definition.Width = new GridLength(gridUnitValue, gridUnitType);
            ColumnDefinitions.Add(definition);
        }
        #endregion

        #region Grid Elements
        public FrameworkElement AddSiteElement(FrameworkElement element, int row, int column)
        {
            // Row and column are attached properties, so they can be set after the element joins
            // Children; Grid clamps indexes beyond the defined rows or columns to the last one.
            Children.Add(element);
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            return element;
        }

        #endregion
    }
}
