using System.Collections;
using System.Collections.Generic;

namespace PritaRo
{
    /// <summary>
    /// The regions of a title object, in z-order. Add, Insert, RemoveAt, AddRange and Clear are
    /// virtual so the title object can keep its script items and chief in step; AddRange and
    /// Insert do not go through Add.
    /// </summary>
    public class TitleRegionsCollection : IEnumerable<TitleRegionBase>
    {
        private readonly List<TitleRegionBase> _list = new List<TitleRegionBase>();

        public TitleRegionsCollection()
        {
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public TitleRegionBase this[int index]
        {
            get { return _list[index]; }
        }

        public int IndexOf(TitleRegionBase item)
        {
            return _list.IndexOf(item);
        }

        /// <summary>
        /// Gives the index of the added region.
        /// </summary>
        public virtual int Add(TitleRegionBase item)
        {
            _list.Add(item);
            return _list.Count - 1;
        }

        public virtual void Insert(int index, TitleRegionBase item)
        {
            _list.Insert(index, item);
        }

        public virtual void RemoveAt(int index)
        {
            _list.RemoveAt(index);
        }

        /// <summary>
        /// Gives the index of the first added region.
        /// </summary>
        public virtual int AddRange(TitleRegionBase[] items)
        {
            int first = _list.Count;
            _list.AddRange(items);
            return first;
        }

        public virtual int AddRange(TitleRegionsCollection items)
        {
            int first = _list.Count;
            _list.AddRange(items._list);
            return first;
        }

        public virtual void Clear()
        {
            _list.Clear();
        }

        public IEnumerator<TitleRegionBase> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }
}
