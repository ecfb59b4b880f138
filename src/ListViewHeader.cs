/*
 * Makes ListView columns sortable by clicking, for items whose Tag holds a T. The constructor adds
 * one header per title and key function and installs a Sorter as the view's comparer; each header
 * click updates the Sorter and re-sorts. Repeated clicks on one column cycle through ascending,
 * descending, then the original order from the indexer. Clicking a different column starts again
 * at ascending.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Nemerle.Builtins;

namespace Stalker_Mod_Manager {
  internal class ListViewHeader<T> {
    public ListViewHeader (ListView list_view, Nemerle.Builtins.Tuple<String, Function<T, IComparable>>[] columns, Function<T, Int32> indexer) {
      Function<T, IComparable>[] converters = new Function<T, IComparable>[columns.Length];
      for (Int32 i = 0; i != columns.Length; i = i + 1) {
        converters[i] = columns[i].Field1;
        ColumnHeader column = new ColumnHeader();
        column.Text = columns[i].Field0;
        list_view.Columns.Add(column);
      }
      _sorter = new Sorter(converters, indexer);
      list_view.ListViewItemSorter = _sorter;
      list_view.ColumnClick += HandleColumnClick;
    }

    private readonly Sorter _sorter;

    private void HandleColumnClick (Object sender, ColumnClickEventArgs args) {
      // The state must change before Sort so the comparer sees the new column and order.
      _sorter.Click(args.Column);
      ListView list_view = (ListView)sender;
      list_view.Sort();
    }

    private class Sorter : IComparer {
      public Sorter (Function<T, IComparable>[] converters, Function<T, Int32> indexer) {
        _converters = converters;
        _indexer = indexer;
      }

      private readonly Function<T, IComparable>[] _converters;
      private readonly Function<T, Int32> _indexer;
      private Order _order = Order.None;
      private Int32 _index = 0;

      public void Click (Int32 index) {
        // Example: on column 0 in Ascending, clicking column 0 gives Descending, and clicking it
        // again gives None. Clicking column 2 instead gives Ascending on column 2.
        if (index == _index) {
          _order = NextOrder(_order);
        }
        else {
          _index = index;
          _order = Order.Ascending;
        }
      }

      public Int32 Compare (Object o1, Object o2) {
        T item1 = (T)((ListViewItem)o1).Tag;
        T item2 = (T)((ListViewItem)o2).Tag;
        Function<T, IComparable> converter = _converters[_index];
        switch (_order) {
          case Order.None:
            // The original order subtracts indexer values: 5 and 2 give 3, so item1 sorts after
            // item2. Checked arithmetic throws OverflowException instead of wrapping on extreme
            // values.
            return checked(_indexer.apply(item1) - _indexer.apply(item2));
          case Order.Ascending:
            return converter.apply(item1).CompareTo(converter.apply(item2));
          case Order.Descending:
            // Descending swaps the arguments rather than negating the result.
            return converter.apply(item2).CompareTo(converter.apply(item1));
          default:
            throw new Nemerle.Core.MatchFailureException();
        }
      }

      private static Order NextOrder (Order order) {
        switch (order) {
          case Order.None:
            return Order.Ascending;
          case Order.Ascending:
            return Order.Descending;
          case Order.Descending:
            return Order.None;
          default:
            throw new Nemerle.Core.MatchFailureException();
        }
      }
    }
  }
}
