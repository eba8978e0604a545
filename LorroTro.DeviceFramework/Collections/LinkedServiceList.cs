using System;
using System.Collections;
using System.Collections.Generic;

namespace LorroTro.DeviceFramework.Collections
{
    /// <summary>
    /// Represents a list of linked services.
    /// </summary>
    public class LinkedServiceList : IList<Service>
    {
        private List<Service> _list;
        private Service _service;

        /// <summary>
        /// Initializes a new instance of the <see cref="LinkedServiceList"/> class.
        /// </summary>
        /// <param name="parent"></param>
        public LinkedServiceList(Service parent)
        {
            _service = parent;
            _list = new List<Service>();
        }

        /// <summary>
        /// Gets or sets the <see cref="Service"/> at the specified index.
        /// </summary>
        /// <value>
        /// The <see cref="Service" />.
        /// </value>
        /// <param name="index">The index.</param>
        /// <returns>The service at the specified index.</returns>
        public Service this[int index]
        {
            get { return _list[index]; }
            set
            {
                // As with Add and Remove, the replaced service loses its back-link (unless it is
                // still listed elsewhere) and the new one gains one.
                var old = _list[index];
                _list[index] = value;
                if (!_list.Contains(old))
                    old.LinkedServices.Remove(_service);
                if (!value.LinkedServices.Contains(_service))
                    value.LinkedServices.Add(_service);
            }
        }

        /// <summary>
        /// Gets a count of items in this collection.
        /// </summary>
        public int Count => _list.Count;

        /// <summary>
        /// Gets whether this collection is read-only.
        /// </summary>
        public bool IsReadOnly => ((ICollection<Service>)_list).IsReadOnly;

        /// <summary>
        /// Adds the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Add(Service item)
        {
            // Links are kept symmetric: adding B to A's list also adds A to B's list. Each
            // Contains check stops the mutual Add calls once both sides hold the link.
            if (!_list.Contains(item))
                _list.Add(item);
            // The back-link is added even when the item was already present, so this call also
            // repairs a one-sided link.
            if (!item.LinkedServices.Contains(_service))
                item.LinkedServices.Add(_service);
        }

        /// <summary>
        /// Clears this collection.
        /// </summary>
        public void Clear()
        {
            // The list is swapped out before the loop, so the reverse Remove calls made on each
            // service do not change the list being enumerated.
            var old = _list;
            _list = new List<Service>();
            foreach (var service in old)
                service.LinkedServices.Remove(_service);
        }

        /// <summary>
        /// Determines whether the specified item exists.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>True of it exists, false otherwise.</returns>
        public bool Contains(Service item)
        {
            return _list.Contains(item);
        }

        /// <summary>
        /// Copies all items in this collection to a collection.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo(Service[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets an enumerator over this collection.
        /// </summary>
        /// <returns>The enumerator for this collection.</returns>
        public IEnumerator<Service> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        /// <summary>
        /// Finds the index of the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The index of the item.</returns>
        public int IndexOf(Service item)
        {
            return _list.IndexOf(item);
        }

        /// <summary>
        /// Inserts an item into this list at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item.</param>
        public void Insert(int index, Service item)
        {
            // As in Add, a service already listed is not inserted a second time.
            if (!_list.Contains(item))
                _list.Insert(index, item);
            if (!item.LinkedServices.Contains(_service))
                item.LinkedServices.Add(_service);
        }

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>True if the item was removed, false otherwise.</returns>
        public bool Remove(Service item)
        {
            if (_list.Remove(item))
            {
                // The reverse link is removed only after a successful removal here, which stops
                // the mutual Remove calls once one side no longer holds the link.
                item.LinkedServices.Remove(_service);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes an item at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        public void RemoveAt(int index)
        {
            var item = _list[index];
            _list.RemoveAt(index);
            // The item is read before removal so that its reverse link can still be dropped
            // afterwards.
            item.LinkedServices.Remove(_service);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }
}
