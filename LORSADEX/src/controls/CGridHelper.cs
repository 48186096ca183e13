/*
 * Collapses star-sized Grid rows whose child elements are all Collapsed by switching those rows to
 * Auto height, and puts their star height back once any child on the row shows again. The first
 * adjustment pass records every row's height in gridRowCache. Later passes compare each row
 * against that record, so only rows that were star-sized when first recorded are ever changed.
 * InitGrid stores the grid that the parameterless overload works on and clears the record; both
 * overloads share the same cache.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Collections.Generic;

namespace lorsadex.controls
{
    public class CGridHelper
    {
        /////////////////////////////////////////////////////
        // if any rows are hidden , make them go to zero height, helper for WPF
         //   https://stackoverflow.com/questions/841017/alternative-of-row-height-width-0-in-wpf
        /////////////////////////////////////////////////////

        private static GridLength gridLengthAuto = new GridLength(1, GridUnitType.Auto);
        public Grid               grid { get; private set; }
        /// <summary>
        /// Row heights as they were on the first pass after InitGrid, and null until that pass. Its
        /// Star entries are the values restored when a row becomes visible again.
        /// </summary>
        public List<GridLength>   gridRowCache { get; private set; }

        public void InitGrid(Grid grid)
        {
            this.grid = grid;
            // Clearing the cache makes the next pass record heights again, now from the new grid.
            gridRowCache = null;
        }

        public void AutoAdjustForHiddenRows()
        {
            // Returns without doing anything if InitGrid was never called, because the null grid
            // is rejected below.
            AutoAdjustForHiddenRows(grid);
        }

        public void AutoAdjustForHiddenRows(Grid grid)
        {
            if (grid == null)
            {
                return;
            }

            int numRows = grid.RowDefinitions.Count();
            if (numRows <= 0)
            {
                return;
            }

            // figure out which rows will be displayed based on teh visibility flag of controls on this row
            int[] validRows = new int[numRows];

            // first time, cache the current gridheights
            if (gridRowCache == null)
            {
                // Recorded before this pass changes any height, so the cache holds the heights the
                // grid had before any adjustment.
                gridRowCache = new List<GridLength>(numRows);
                foreach (RowDefinition rd in grid.RowDefinitions)
                {
                    gridRowCache.Add(rd.Height);
                }
            }

            // Counts, per row, the children that are not Collapsed; Hidden children still count as
            // occupying their row.
            foreach (UIElement ctl in grid.Children)
            {
                if (ctl != null)
                {
                    int rowValue = Grid.GetRow(ctl);
                    // A child whose row index is past the last definition is counted on the last
                    // row; with 3 rows, a child at row 5 counts toward row 2.
                    if (rowValue >= numRows)
                    {
                        rowValue = numRows - 1;  // hack, some things are given weird R values
                    }
                    else if (rowValue < 0)
                    {
                        // Children with a negative row index are not counted on any row.
                        continue;
                    }
                    if (ctl.Visibility != Visibility.Collapsed)
                    {
                        validRows[rowValue]++;
                    }
                }
            }

            // set teh grid heights based on visibility
            for (int i=0; i<numRows; i++)
            {
                // Example: row 1 was recorded as 2* and its only child becomes Collapsed, so
                // validRows[1] is 0, desiredHeight is Auto and the row gets gridLengthAuto; when
                // the child shows again, desiredHeight is Star and the recorded 2* is put back.
                GridUnitType desiredHeight = validRows[i] <= 0 ? GridUnitType.Auto : GridUnitType.Star;
                RowDefinition rd = grid.RowDefinitions[i];
                // Rows that were Auto or Pixel when recorded are never changed.
                if(gridRowCache[i].GridUnitType == GridUnitType.Star)
                {
                    // The row is reassigned only when its unit differs from the wanted one.
                    if (rd.Height.GridUnitType != desiredHeight)
                    {
                        if (desiredHeight == GridUnitType.Star)
                        {
                            rd.Height = gridRowCache[i];
                        }
                        else
                        {
                            rd.Height = gridLengthAuto;
                        }
                    }
                }
            }
        }

    }
}
