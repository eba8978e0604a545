using System;
using System.Collections;
using System.Collections.Generic;

namespace LorroTro.DeviceFramework.Collections
{
    /// <summary>
    /// Represents a list of characteristics.
    /// </summary>
    public class ServiceCharacteristicList : IList<Characteristic>
    {
        private List<Characteristic> _list;
        private Service _service;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceCharacteristicList"/> class.
        /// </summary>
        /// <param name="parent"></param>
        public ServiceCharacteristicList(Service parent)
        {
            _service = parent;
            _list = new List<Characteristic>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceCharacteristicList"/> class.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="characteristics"></param>
        public ServiceCharacteristicList(Service parent, IEnumerable<Characteristic> characteristics)
        {
            _service = parent;
            // The items are copied into a new list, and each one is reparented to this service.
            _list = new List<Characteristic>(characteristics);
            foreach (var characteristic in _list)
                characteristic.Service = parent;
        }

        /// <summary>
        /// Gets or sets the <see cref="Characteristic"/> at the specified index.
        /// </summary>
        /// <value>
        /// The <see cref="Characteristic" />.
        /// </value>
        /// <param name="index">The index.</param>
        /// <returns>The characteristic at the specified index.</returns>
        public Characteristic this[int index]
        {
            get { return _list[index]; }
            // The indexer setter replaces the item without updating the parent link of either the
            // old or the new characteristic.
            set { _list[index] = value; }
        }

        /// <summary>
        /// Gets a count of items in this collection.
        /// </summary>
        public int Count => _list.Count;

        /// <summary>
        /// Gets whether this collection is read-only.
        /// </summary>
        public bool IsReadOnly => ((ICollection<Characteristic>)_list).IsReadOnly;

        /// <summary>
        /// Adds the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Add(Characteristic item)
        {
            _list.Add(item);
            // Adding reparents the characteristic but does not remove it from any list it was
            // already in.
            item.Service = _service;
        }

        /// <summary>
        /// Clears this collection.
        /// </summary>
        public void Clear()
        {
            // Parent links are cleared before the list is emptied, while the items can still be
            // enumerated.
            foreach (var characteristic in _list)
                characteristic.Service = null;
            _list.Clear();
        }

        /// <summary>
        /// Determines whether the specified item exists.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>True of it exists, false otherwise.</returns>
        public bool Contains(Characteristic item)
        {
            return _list.Contains(item);
        }

        /// <summary>
        /// Copies all items in this collection to a collection.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo(Characteristic[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets an enumerator over this collection.
        /// </summary>
        /// <returns>The enumerator for this collection.</returns>
        public IEnumerator<Characteristic> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        /// <summary>
        /// Finds the index of the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The index of the item.</returns>
        public int IndexOf(Characteristic item)
        {
            return _list.IndexOf(item);
        }

        /// <summary>
        /// Inserts an item into this list at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item.</param>
        public void Insert(int index, Characteristic item)
        {
            _list.Insert(index, item);
            item.Service = _service;
        }

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>True if the item was removed, false otherwise.</returns>
        public bool Remove(Characteristic item)
        {
            if (_list.Remove(item))
            {
                // The parent link is cleared only when the item was actually in this list.
                item.Service = null;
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
            item.Service = null;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }
}
