// Stand-in for the WMI object model of System.Management (ManagementBaseObject, ManagementObject,
// PropertyData): instances carry named properties; an unknown property name throws as WMI does.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
    public class ManagementBaseObject
    {
        private readonly PropertyDataCollection _properties;

        internal ManagementBaseObject(IEnumerable<PropertyData> properties)
        {
            _properties = new PropertyDataCollection(properties);
        }

        public PropertyDataCollection Properties
        {
            get { return _properties; }
        }

        public object this[string propertyName]
        {
            get
            {
                PropertyData data = _properties.Find(propertyName);
                if (data == null)
                {
                    throw new ManagementException("Not found");
                }
                return data.Value;
            }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(IEnumerable<PropertyData> properties)
            : base(properties)
        {
        }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Name is internal in this stub; in System.Management it is public.
        /// </summary>
        internal string Name { get; private set; }

        public object Value { get; private set; }
    }

    public class PropertyDataCollection : IEnumerable
    {
        private readonly List<PropertyData> _items;

        internal PropertyDataCollection(IEnumerable<PropertyData> items)
        {
            _items = items.ToList();
        }

        internal PropertyData Find(string name)
        {
            return _items.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    /// <summary>
    /// This stub has no ErrorCode. The real ManagementException carries a ManagementStatus there,
    /// NotFound for an unknown property name.
    /// </summary>
    public class ManagementException : Exception
    {
        public ManagementException(string message)
            : base(message)
        {
        }
    }
}
