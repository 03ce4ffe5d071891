/*
 * Presents one grid row as a read-only view over a shared item list. The row keeps the list it is
 * given and reads through it on each access. It starts at a fixed offset and spans at most a fixed
 * number of items, so no items are copied.
 */
using System;
using System.Collections.Generic;

namespace Jalteto.GridListController
{
    public class GridDataRow<T> : IList<T>
    {
        private IList<T> _items;
        private int _offset;
        private int _rowItemCount;

        /// <summary>
        /// offset is the index of the row's first item in itemsList, and rowItemCount is the row
        /// width; neither is checked against the list here.
        /// </summary>
        public GridDataRow(IList<T> itemsList, int offset, int rowItemCount)
        {
            this._items = itemsList;
            this._offset = offset;
            this._rowItemCount = rowItemCount;
        }

        #region IList<T> Members

        public void Add(T item)
        {
            throw new NotImplementedException();
        }

        public void Clear()
        {
            throw new NotImplementedException();
        }

        public bool Contains(T item)
        {
            throw new NotImplementedException();
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            throw new NotImplementedException();
        }

        public int Count
        {
            get {
                // Items left from the offset, capped at the row width: with 10 items, offset 8 and
                // width 3, Count is min(3, 2) = 2.
                int Count = _items.Count - _offset;
                return Math.Min(_rowItemCount, Count);
            }
        }

        public bool IsReadOnly
        {
            get {
                return true;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            throw new NotImplementedException();
        }

        public int IndexOf(T item)
        {
            throw new NotImplementedException();
        }

        public void Insert(int index, T item)
        {
            throw new NotImplementedException();
        }

        public bool Remove(T item)
        {
            throw new NotImplementedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotImplementedException();
        }

        public T this[int index]
        {
            get {
                // Row index 0 maps to list index _offset, so with offset 6, row[1] returns
                // itemsList[7].
                return this._items[this._offset + index];
            }
            set {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
