using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LorroTro.DeviceFramework.Collections
{
    /// <summary>
    /// Represents a list of services.
    /// </summary>
    public class ServiceList : IList<Service>
    {
        private List<Service> _list;
        private Device _device;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceList"/> class.
        /// </summary>
        /// <param name="parent"></param>
        public ServiceList(Device parent)
        {
            _device = parent;
            _list = new List<Service>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceList"/> class.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="services"></param>
        public ServiceList(Device parent, IEnumerable<Service> services)
        {
            _device = parent;
            _list = new List<Service>(services);
            foreach (var service in _list)
                service.Device = parent;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceList"/> class. This performs a deep-copy on the service list.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="serviceList">The service list.</param>
        public ServiceList(Device parent, ServiceList serviceList)
        {
            _device = parent;
            // Services are deep-copied, so the new list shares no Service or Characteristic
            // instances with the source.
            _list = serviceList._list.Select(s => new Service(s)).ToList();

            // Fix linked services
            foreach (var oldService in serviceList._list)
            {
                // Copies are matched to originals by UUID, so service UUIDs must be unique within
                // the list; duplicates or a missing match make Single throw.
                var newService = _list.Single(s => s.UUID == oldService.UUID);
                // Each link is resolved to the copied service with the same UUID, so the copies
                // link only to each other. A linked service outside the source list makes Single
                // throw.
                foreach (var linkedService in oldService.LinkedServices)
                    newService.LinkedServices.Add(_list.Single(s => s.UUID == linkedService.UUID));
            }

            // The device is set last, replacing the source device that each copy kept from the
            // Service copy constructor.
            foreach (var service in _list)
                service.Device = parent;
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
            // The indexer setter replaces the service without updating the Device of either the
            // old or the new service.
            set { _list[index] = value; }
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
            _list.Add(item);
            // Adding reparents the service but does not remove it from any list it was already in.
            item.Device = _device;
        }

        /// <summary>
        /// Clears this collection.
        /// </summary>
        public void Clear()
        {
            // Device links are cleared before the list is emptied, while the items can still be
            // enumerated.
            foreach (var service in _list)
                service.Device = null;
            _list.Clear();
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
            _list.Insert(index, item);
            item.Device = _device;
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
                // The device link is cleared only when the item was actually in this list.
                item.Device = null;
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
            item.Device = null;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }
}
