using System;
using System.Collections;
using System.Windows.Forms;

namespace PelriDor
{
    /// <summary>
    /// Orders list view items by the text of one column, ignoring case.
    /// </summary>
    class ListViewColumnSorter : IComparer
    {
        public int SortColumn;
        public SortOrder Order;

        public int Compare(object x, object y)
        {
            int result = string.Compare(
                ((ListViewItem)x).SubItems[SortColumn].Text,
                ((ListViewItem)y).SubItems[SortColumn].Text,
                StringComparison.OrdinalIgnoreCase);

            if (Order == SortOrder.Ascending)
            {
                return result;
            }
            if (Order == SortOrder.Descending)
            {
                return -result;
            }
            return 0;
        }
    }
}
