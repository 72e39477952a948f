using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO.Compression;

using System.Reflection;

namespace EVTARA.FIT.SST.MCOSST
{
    /// <summary>
    /// <see cref="IObjectMap"/> implementation used by <see cref="MCOSSTSerializer"/>. <see cref="ObjectMap"/>s 
    /// support reading and writing to an underlying <see cref="IPropertyMap"/>, objects implementing 
    /// <see cref="IObjectMappable"/>, and <see cref="IObjectMapper"/>s keyed by object type.
    /// <para><b>Object Mapper Creation</b></para>
    /// <para>
    ///     An <see cref="IObjectMapper"/> can be added to an <see cref="ObjectMap"/> by supplying a <c>Dictionary</c> mapping object types (<c>System.Type</c>)
    /// to <see cref="IObjectMapper"/>s, when calling the constructor for <see cref="ObjectMap"/>.
    /// <para>
    /// Example:
    /// <code>
    ///     IDictionary&lt;System.Type, IObjectMapper&gt; mappers = new Dictionary&lt;System.Type, IObjectMapper&gt;();
    ///     
    ///     mappers[typeof(MyClass)] = new MyClassMapper();
    ///
    ///     mappers[typeof(MyOtherClass)] = new MyOtherClassMapper();
    ///     IObjectMap map = new ObjectMap(mapData, mappers);
    /// </code>
    /// </para> 
    /// </para> 
    /// <para><b>Extra Notes</b></para>
    /// <para>
    /// This class has been designed for recursive access to properties and collections. <c>GetObject</c>,
    /// <c>GetCollection</c>, <c>SetObject</c>, and <c>SetCollection</c> may be used to access nested object graphs
    /// or complex objects. 
    /// <para>
    /// </para>
    /// Also, instances of this class are non-destructive when it comes to reading and writing to the underlying 
    /// <see cref="IPropertyMap"/> at any level of the object. This means that each instance of this class 
    /// does not keep track of what values have been set on the underlying <see cref="IPropertyMap"/>. It uses 
    /// the <c>SetPropertyXXXX</c> methods directly when the property is set, and the <c>GetPropertyXXXX</c> methods 
    /// directly when the property is gotten. 
    /// </para>
    /// </summary>
    /// <seealso cref="IObjectMappable"/>   
    /// <seealso cref="IObjectMapper"/>
    /// <seealso cref="MCOSSTException"/>    

    public class ObjectMap : IObjectMap 
    {
        protected IPropertyMap _data;
        protected IDictionary<System.Type, IObjectMapper> _mappers;

        /// <summary>
        /// Every nested ObjectMap points to the top-level one, so they all share a single
        /// _stackLevel counter.
        /// </summary>
        protected ObjectMap _root;
        /// <summary>
        /// Nesting depth of the public Get/Set calls in progress. Only depth 1 wraps exceptions, so
        /// a failure deep in a graph surfaces as one MCOSSTException naming the outermost property.
        /// </summary>
        private int _stackLevel;


        /// <summary>
        /// Constructs an <see cref="ObjectMap"/> with an empty <c>Dictionary</c> of <see cref="IObjectMapper"/>s.
        /// </summary>
        /// <param name="data">The underlying <see cref="IPropertyMap"/> to use.</param>
        public ObjectMap(IPropertyMap data) : this(data, null, false, null) { }

        /// <summary>
        /// Constructs an <see cref="ObjectMap"/>.
        /// </summary>
        /// <param name="data">The underlying <see cref="IPropertyMap"/> to use.</param>        
        /// <param name="mappers">A dictionary that maps object types (<see cref="System.Type"/>) to <see cref="IObjectMapper"/>s. The mappers are used 
        /// to perform reading and writing to the  underlying <see cref="IPropertyMap"/> of this object. This dictionary must contain
        /// an <see cref="IObjectMapper"/> keyed at any <see cref="System.Type"/> that cannot implement <see cref="IObjectMappable"/></param> 
        /// <exception cref="MCOSSTException">if a keyed <see cref="IObjectMapper"/> reports that it cannot
        /// map the type it is supposedly keyed for.</exception>
        public ObjectMap(IPropertyMap data, IDictionary<Type, IObjectMapper> mappers) : this(data, mappers, true, null) { }        

        /// <summary>
        /// checkMappers is false for internal child maps, because the dictionary was already
        /// checked when the root was built. The dictionary is copied, so later changes to the
        /// caller's dictionary have no effect.
        /// </summary>
        protected ObjectMap(IPropertyMap data, IDictionary<System.Type, IObjectMapper> mappers, bool checkMappers, ObjectMap root)
        {            
            _data = data;
            if (mappers == null)
            {
                _mappers = new Dictionary<System.Type, IObjectMapper>();
            }
            else
            {
                if (checkMappers) 
                {
                    foreach (var mapper in mappers)
                    {
                        if (!mapper.Value.CanMapType(mapper.Key))
                        {
                            throw new MCOSSTException(string.Format("The {0} keyed at type {1} says that it cannot map this type.", typeof(IObjectMapper).FullName, mapper.Key.FullName));
                        }
                    }
                }

                _mappers = new Dictionary<System.Type, IObjectMapper>(mappers);
            }

            _root = root == null ? this : root;
        }

        /// <summary>
        /// See documentation for <see cref="ObjectMap"/>.
        /// </summary>
        public T GetObject<T>(string name)
        {
            // Both the nested and the top-level path must reach the decrement. On an exception the
            // top-level call resets the counter to 0 so the next top-level call starts clean; a
            // nested call takes back its own step, since its caller may catch and carry on.
            StackLevel++;
            T res;

            if (StackLevel == 1) 
            {
                try
                {
                    res = DoGetObject<T>(name);
                }
                catch (MCOSSTException)
                {
                    StackLevel = 0;
                    throw;
                }
                catch (Exception e)
                {
                    StackLevel = 0;
                    throw new MCOSSTException(string.Format("Exception thrown while getting object named \"{0}\"", name), e);
                }
            }
            else
            {
                try
                {
                    res = DoGetObject<T>(name);
                }
                catch
                {
                    StackLevel--;
                    throw;
                }
            }

            StackLevel--;
            return res;
        }

        /// <summary>
        /// See documentation for <see cref="ObjectMap"/>.
        /// </summary>
        public void SetObject(string name, object obj) 
        {
            StackLevel++;
            if (StackLevel == 1) 
            {
                try
                {
                    DoSetObject(name, obj);
                }
                catch (Exception e)
                {
                    StackLevel = 0;
                    throw new MCOSSTException(string.Format("Exception throw while setting object named \"{0}\"", name), e);
                }
            }
            else 
            {
                try
                {
                    DoSetObject(name, obj);
                }
                catch
                {
                    StackLevel--;
                    throw;
                }
            }
            StackLevel--;
        }

        /// <summary>
        /// See documentation for <see cref="ObjectMap"/>.
        /// </summary>
        public IEnumerable<T> GetCollection<T>(string name) 
        {
            StackLevel++;
            IEnumerable<T> res;
            if (StackLevel == 1)
            {
                try
                {
                    res = DoGetCollection<T>(name);
                }
                catch (MCOSSTException)
                {
                    StackLevel = 0;
                    throw;
                }
                catch (Exception e)
                {
                    StackLevel = 0;
                    throw new MCOSSTException(string.Format("Exception thrown while getting collection named \"{0}\"", name), e);
                }
            }
            else 
            {
                try
                {
                    res = DoGetCollection<T>(name);
                }
                catch
                {
                    StackLevel--;
                    throw;
                }
            }

            StackLevel--;
            return res;
        }

        /// <summary>
        /// See documentation for <see cref="ObjectMap"/>.
        /// </summary>
        public void SetCollection<T>(string name, IEnumerable<T> collection)
        {
            StackLevel++;
            if (StackLevel == 1)
            {
                try
                {
                    DoSetCollection<T>(name, collection);
                }
                catch (Exception e)
                {
                    StackLevel = 0;                    
                    throw new MCOSSTException(string.Format("Exception thrown while setting collection named \"{0}\"", name), e);
                }
            }
            else 
            {
                try
                {
                    DoSetCollection<T>(name, collection);
                }
                catch
                {
                    StackLevel--;
                    throw;
                }
            }
            StackLevel--;
        }

        /// <summary>
        /// See documentation for <see cref="ObjectMap"/>
        /// </summary>
        public T GetRootObject<T>()
        {            
            // GetObject<T>(ObjectMap) calls neither wrapper, so when called at the top level this
            // is the only frame that resets the counter.
            StackLevel++;
            T res;
            if (StackLevel == 1) 
            {
                try
                {
                    res = GetObject<T>(this);
                }
                catch (Exception e) 
                {
                    StackLevel = 0;
                    throw new MCOSSTException(string.Format("Exception thrown while getting root object"), e);
                }
            }
            else 
            {
                try
                {
                    res = GetObject<T>(this);
                }
                catch
                {
                    StackLevel--;
                    throw;
                }
            }
            StackLevel--;
            return res;
        }

        /// <summary>
        /// See documentation for <see cref="ObjectMap"/>
        /// </summary>
        public void SetRootObject(object obj)
        {
            // Removes every existing property first, so data from earlier roots is not mixed into
            // this one. This happens outside the try block, so a failure here does not reset
            // StackLevel.
            ClearAll();
            StackLevel++;

            if (StackLevel == 1)
            {
                try
                {
                    SetObject(obj, this);
                }
                catch (Exception e)
                {                    
                    StackLevel = 0;
                    throw new MCOSSTException(string.Format("Exception thrown while setting root object"), e);
                }
            }
            else 
            {
                try
                {
                    SetObject(obj, this);
                }
                catch
                {
                    StackLevel--;
                    throw;
                }
            }
            StackLevel--;
        }       

        /// <summary>
        /// A present property holding null gives default(T). A missing property, or one that is not
        /// a map, throws.
        /// </summary>
        private T DoGetObject<T>(String name)
        {
            var mp = _data.GetPropertyMap(name);
            if (mp == null)
            {
                if (_data.HasProperty(name) && _data.IsNull(name))
                    return default(T);

                throw new MCOSSTException(string.Format("Object named \"{0}\" not found.", name));
            }

            // The child shares the mapper set and the root, so depth tracking carries on across
            // nesting levels.
            return GetObject<T>(new ObjectMap(mp, _mappers, false, _root));
        }

        private void DoSetObject(String name, object obj)
        {
            if (obj == null)
            {
                _data.SetNull(name);
            }
            else
            {
                var propmap = _data.SetNewPropertyMap(name);
                SetObject(obj, new ObjectMap(propmap, _mappers, false, _root));
            }

        }

        /// <summary>
        /// Returns null for an explicit null. The result is an eagerly filled array, so mappers run
        /// now and not when the caller iterates.
        /// </summary>
        private IEnumerable<T> DoGetCollection<T>(String name)
        {
            IPropertyList list = _data.GetPropertyList(name);
            if (list == null)
            {
                if (_data.HasProperty(name) && _data.IsNull(name))
                    return null;

                throw new MCOSSTException(string.Format("Object named \"{0}\" not found.", name));
            }
            T[] res = new T[list.Count];
            // One ObjectMap is reused for every element by swapping _data. A mappable object that
            // keeps the IObjectMap it was given will see later elements' data.
            ObjectMap source = new ObjectMap(null, _mappers, false, _root);

            for (int i = 0; i < res.Length; i++)
            {
                var propmap = list.GetPropertyMap(i);
                if (propmap == null)
                {
                    if (list.IsNull(i))
                    {
                        res[i] = default(T);
                        continue;
                    }
                    else
                        throw new MCOSSTException(string.Format("Cannot get object at index {0}", i));
                }
                source._data = propmap;
                res[i] = GetObject<T>(source);
            }
            return res;
        }

        private void DoSetCollection<T>(String name, IEnumerable<T> collection)
        {            
            if (collection == null)
            {
                _data.SetNull(name);
            }
            else
            {
                IPropertyList list = _data.SetNewPropertyList(name);
                // The same reuse happens here. Each element is written into a fresh map added to
                // the list, but through one shared ObjectMap instance.
                ObjectMap dest = new ObjectMap(null, _mappers, false, _root);
                foreach (T o in collection)
                {
                    // A null element is kept as a null slot, which DoGetCollection reads back as null.
                    if (o == null)
                    {
                        list.AddString(null);
                        continue;
                    }
                    IPropertyMap propMap = list.AddNewPropertyMap();
                    dest._data = propMap;
                    SetObject(o, dest);
                }
            }
        }

        private int StackLevel 
        {
            get { return _root._stackLevel; }
            set { _root._stackLevel = value; }
        }

        /// <summary>
        /// Will attempt to get a new object of the specified type from the source.
        /// The object data is taken from the supplied <see cref="IObjectMap"/>
        /// by calls to the getter methods.
        /// If the type <typeparamref name="T"/> is implements <see cref="IObjectMappable"/>
        /// then an object of that type will be created by calling its constructor, whose 
        /// single argument is <see cref="IObjectMap"/>. Else, if the type does not implement 
        /// <see cref="IObjectMappable"/>, and <see cref="ObjectMap"/> has an <see cref="IObjectMapper"/>
        /// that is keyed for that type, then that mapper will be used to create the object.
        /// </summary>
        /// <exception cref="MCOSSTException">if type <typeparamref name="T"/> is neither a subclass of <see cref="IObjectMappable"/>
        /// nor is there an <see cref="IObjectMapper"/> keyed for that type.</exception>
        protected virtual T GetObject<T>(ObjectMap source)
        {         
            Type type = typeof(T);            

            // IObjectMappable types take priority over any mapper keyed for the same type. Such
            // types need a public constructor taking exactly one IObjectMap.
            if (typeof(IObjectMappable).IsAssignableFrom(type))
            {                
                ConstructorInfo con = type.GetConstructor(new Type[] { typeof(IObjectMap) });
                if (con == null)
                    throw new MCOSSTException(string.Format(
                        "The type {0} implements {1} but does not have a public constructor with exactly one parameter of type {2}",
                        typeof(T).FullName, typeof(IObjectMappable).FullName, typeof(IObjectMap).FullName)
                    );

                return (T)con.Invoke(new object[] { source });
            }
            else
            {
                // Reading needs an exact type key. Unlike writing, base-type keys are never
                // matched, so an object written through a base-type mapper can only be read back
                // as that base type.
                if (!_mappers.ContainsKey(type))
                {
                    throw new MCOSSTException(string.Format(
                        "The type {0} does not implement {1} and no suitable {2} for this type was found.",
                        type.FullName, typeof(IObjectMappable).FullName, typeof(IObjectMapper).FullName)
                    );
                }

                return _mappers[type].GetObject<T>(source);
            }
        }

        /// <summary>
        /// Will attempt to set an object of the indicated source by either calling its <see cref="IObjectMappable.MapTo"/>
        /// method if it implements <see cref="IObjectMappable"/>, or by calling the appropriate <see cref="IObjectMapper"/>'s 
        /// <see cref="IObjectMapper.PutObject"/> method.
        /// </summary>
        /// <param name="source">The source object, whose data will be used.</param>
        /// <param name="dest">The destination, where the object data needs to be put.</param>
        /// <exception cref="MCOSSTException">if source does not implement <see cref="IObjectMappable"/> and
        /// there is no <see cref="IObjectMapper"/> that can process the source. </exception>
        protected virtual void SetObject(object source, ObjectMap dest) 
        {
            if (source == null)
                return;

            Type srcType = source.GetType();            

            IObjectMappable objMappable = source as IObjectMappable;
            if (objMappable != null)
            {
                objMappable.MapTo (dest);
            }
            else
            {
                IObjectMapper mapper = null;                

                if (_mappers.ContainsKey(srcType))
                {
                    mapper = _mappers[srcType];
                }
                else
                {
                    /*
                     * This is the time when we have to find which mapper can handle this type of object.
                     */ 

                    Type key = _mappers.Keys.FirstOrDefault(t => t.IsAssignableFrom(srcType));
                    if (key != null)
                    {
                        mapper = _mappers[key];
                    }
                }
                
                if (mapper == null)
                {
                    throw new MCOSSTException(string.Format(
                        "The object does not implement {0} and no suitable {1} for this type was found.",
                        typeof(IObjectMappable).FullName, typeof(IObjectMapper).FullName)
                    );
                }

                mapper.PutObject(source, dest); 
            }
        }

        #region Forwarding IPropertyMap methods
        public bool GetBool(string name)
        {
            return _data.GetBool(name);
        }

        public void SetBool(string name, bool value)
        {
            _data.SetBool(name, value);
        }

        public bool CanGetBool(string name)
        {
            return _data.CanGetBool(name);
        }

        public int GetInt(string name)
        {
            return _data.GetInt(name);
        }

        public void SetInt(string name, int value)
        {
            _data.SetInt(name, value);
        }

        public bool CanGetInt(string name)
        {
            return _data.CanGetInt(name);
        }

        public double GetDouble(string name)
        {
            return _data.GetDouble(name);
        }

        public void SetDouble(string name, double value)
        {
            _data.SetDouble(name, value);
        }

        public bool CanGetDouble(string name)
        {
            return _data.CanGetDouble(name);
        }

        public long GetLong(string name)
        {
            return _data.GetLong(name);
        }

        public void SetLong(string name, long value)
        {
            _data.SetLong(name, value);
        }

        public bool CanGetLong(string name)
        {
            return _data.CanGetLong(name);
        }

        public string GetString(string name)
        {
            return _data.GetString(name);
        }

        public void SetString(string name, string value)
        {
            _data.SetString(name, value);
        }

        public bool CanGetString(string name)
        {
            return _data.CanGetString(name);
        }

        public DateTimeOffset GetDate(string name)
        {
            return _data.GetDate(name);
        }

        public void SetDate(string name, DateTimeOffset value)
        {
            _data.SetDate(name, value);
        }

        public bool CanGetDate(string name)
        {
            return _data.CanGetDate(name);
        }

        public byte[] GetBinary(string name)
        {
            return _data.GetBinary(name);
        }

        public void SetBinary(string name, byte[] value)
        {
            _data.SetBinary(name, value);
        }

        public bool CanGetBinary(string name)
        {
            return _data.CanGetBinary(name);
        }

        public IPropertyMap GetPropertyMap(string name)
        {
            return _data.GetPropertyMap(name);
        }

        public IPropertyMap SetNewPropertyMap(string name)
        {
            return _data.SetNewPropertyMap(name);
        }

        public bool CanGetPropertyMap(string name)
        {
            return _data.CanGetPropertyMap(name);
        }

        public IPropertyList GetPropertyList(string name)
        {
            return _data.GetPropertyList(name);
        }

        public IPropertyList SetNewPropertyList(string name)
        {
            return _data.SetNewPropertyList(name);
        }

        public bool CanGetPropertyList(string name)
        {
            return _data.CanGetPropertyList(name);
        }

        public bool HasProperty(string name)
        {
            return _data.HasProperty(name);
        }

        public void ClearProperty(string name)
        {
            _data.ClearProperty(name);
        }

        public IEnumerable<string> PropertyNames
        {
            get { return _data.PropertyNames; }
        }

        public int PropertyCount
        {
            get { return _data.PropertyCount; }
        }

        public SSTType GetPropertyType(string name)
        {
            return _data.GetPropertyType(name);
        }

        public void ClearAll()
        {
            _data.ClearAll();
        }

        public bool IsNull(string name)
        {
            return _data.IsNull(name);
        }

        public void SetNull(string name)
        {
            _data.SetNull(name);
        }

        public bool IsReadOnly
        {
            get { return _data.IsReadOnly; }
        }

        public IEnumerator<PropertyMapEntry> GetEnumerator()
        {
            return _data.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion 
    }
}
