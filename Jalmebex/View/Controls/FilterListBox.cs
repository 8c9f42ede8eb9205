/*
 * List box that filters its FilterListBoxItem<T> entries by a case-insensitive substring match and
 * passes the search text to each item, which uses it to split its own text for highlighting.
 */
using Jalmebex.DomainExt;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalmebex.View.Controls
{
    public class FilterListBox : ListBox
    {
        public FilterListBox()
        {
        }

        public void SetSearchText<T>(string searchText)
        {
            Items.Filter = (p) => (p as FilterListBoxItem<T>).Text.ToLower().Contains(searchText.ToLower());
            foreach (FilterListBoxItem<T> item in Items)
            {
                item.Underlined = searchText;
            }
        }
    }
}
