using System;
using System.Collections;
using System.Windows.Forms;
using Nemerle.Builtins;

namespace Stalker_Mod_Manager {
  internal class ListViewHeader<T0> {
    public ListViewHeader (ListView list_view, Nemerle.Builtins.Tuple<String, Function<T0, IComparable>>[] columns, Function<T0, Int32> indexer) {
      Function<T0, IComparable>[] converters = new Function<T0, IComparable>[columns.Length];
      for (Int32 i = 0; i != columns.Length; i = i + 1) {
        String text = columns[i].Field0;
        Function<T0, IComparable> converter = columns[i].Field1;
        converters[i] = converter;
        ColumnHeader column = new ColumnHeader();
        column.Text = text;
        list_view.Columns.Add(column);
      }
      _sorter = new Sorter(converters, indexer);
      list_view.ListViewItemSorter = _sorter;
      list_view.ColumnClick += HandleColumnClick;
    }

    private readonly Sorter _sorter;

    private void HandleColumnClick (Object sender, ColumnClickEventArgs args) {
      _sorter.Click(args.Column);
      ListView list_view = (ListView)sender;
      list_view.Sort();
    }

    private class Sorter : IComparer {
      public Sorter (Function<T0, IComparable>[] converters, Function<T0, Int32> indexer) {
        _converters = converters;
        _indexer = indexer;
      }

      private readonly Function<T0, IComparable>[] _converters;
      private readonly Function<T0, Int32> _indexer;
      private Order _order = Order.None;
      private Int32 _index = 0;

      public void Click (Int32 index) {
        Int32 k_index = index;
        if (k_index == _index) {
          _order = NextOrder(_order);
        }
        else {
          _index = index;
          _order = Order.Ascending;
        }
      }

      public Int32 Compare (Object o1, Object o2) {
        T0 item1 = (T0)((ListViewItem)o1).Tag;
        T0 item2 = (T0)((ListViewItem)o2).Tag;
        Function<T0, IComparable> converter = _converters[_index];
        Int32 ret_val;
        switch (_order) {
          case Order.None:
            ret_val = checked(_indexer.apply(item1) - _indexer.apply(item2));
            break;
          case Order.Ascending:
            ret_val = converter.apply(item1).CompareTo(converter.apply(item2));
            break;
          case Order.Descending:
            ret_val = converter.apply(item2).CompareTo(converter.apply(item1));
            break;
          default:
            throw new Nemerle.Core.MatchFailureException();
        }
        return ret_val;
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
