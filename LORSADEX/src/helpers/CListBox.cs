/*
 * Keeps a list box selection in range, scrolled into view and focused, including after the
 * selected item is deleted from the bound collection.
 */
using System.Windows.Controls;

namespace lorsadex.helpers
{
    class CListBox
    {
        internal static void SetIndexAfterLoad(ListBox lv)
        {
            SetIndex(lv, 0);
            SetFocusListView(lv);
        }

        /// <summary>
        /// Clamps the index to 0..Count-1, e.g. 5 with 3 items becomes 2; an empty list clamps to
        /// -1 and leaves the selection untouched.
        /// </summary>
        internal static void SetIndex(ListBox lv, int SelectedIndex)
        {
            //---------------------------------------
            // Range check the selection
            //
            if (SelectedIndex < 0)
            {
                SelectedIndex = 0;
            }
            if (SelectedIndex >= lv.Items.Count)
            {
                SelectedIndex = lv.Items.Count - 1;
            }
            if (SelectedIndex >= 0)
            {
                //---------------------------------------
                // Set the selection
                //
                lv.SelectedIndex = SelectedIndex;
                lv.ScrollIntoView(lv.SelectedItem);
            }
        }

        internal static void SetFocusListView(ListBox lv)
        {
            if (lv == null)
            {
                return;
            }

            lv.ItemContainerGenerator.ContainerFromIndex(lv.SelectedIndex);
            // The item container can be null when it has not been generated yet, so focus falls
            // back to the list box itself.
            System.Windows.Controls.ListBoxItem lbi = lv.ItemContainerGenerator.ContainerFromIndex(lv.SelectedIndex) as System.Windows.Controls.ListBoxItem;
            if (lbi != null)
            {
                lbi.Focus();
            }
            else
            {
                lv.Focus();
            }
        }

        internal static void ListBox_Delete_SelectedIndex(ListBox lb)
        {
            if (lb != null)
            {
                int index = lb.SelectedIndex;
                if (index >= 0)
                {
                    var view = lb.ItemsSource as System.Collections.IList;
                    if (view != null)
                    {
                        // Reselecting the same index after removal moves the selection to the
                        // following item, or to the new last item when the last one was deleted.
                        view.RemoveAt(index);
                        CListBox.SetIndex(lb, index);
                    }
                }
            }
        }

    }
}
