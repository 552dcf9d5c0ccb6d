using System.Collections;
using System.Collections.Generic;

namespace PritaRo
{
    /// <summary>
    /// The title objects of a project; Clear is virtual so the project can dispose them first.
    /// </summary>
    public class TitleObjectsCollection : IEnumerable<TitleObjectBase>
    {
        private readonly List<TitleObjectBase> _list = new List<TitleObjectBase>();

        public int Count
        {
            get { return _list.Count; }
        }

        public int Add(TitleObjectBase item)
        {
            _list.Add(item);
            return _list.Count - 1;
        }

        public virtual void Clear()
        {
            _list.Clear();
        }

        public IEnumerator<TitleObjectBase> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }
}
