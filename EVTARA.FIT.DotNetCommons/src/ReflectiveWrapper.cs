using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using System.Windows;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// A wrapper class that wraps an object and provides support
    /// for (via reflection) getting/setting properties and invoking
    /// its methods.
    /// 
    /// If the wrapped object is also a DispatcherObject, will
    /// get/set properties and invoke methods on the wrapped object's thread.
    /// 
    /// This class is a RemoteObject, meaning it supports cross-AppDomain
    /// messaging;  thus the object it wraps can be controlled from another app domain
    /// as long as all types are serializable
    /// </summary>
    public class ReflectiveWrapper : ObjectReference
    {
        protected Type _targetType;

        protected Dictionary<string, PropertyInfo> _propertyInfos =
            new Dictionary<string, PropertyInfo>();

        protected Dictionary<int, MethodInfo> _methodInfos =
            new Dictionary<int, MethodInfo>();

        public ReflectiveWrapper(object target)
            : base(target)
        {
            _targetType = target.GetType();
        }

        /// <summary>
        /// Shorthand for 'get' a property, otherwise returns default(T) if not found
        /// </summary>
        /// <typeparam name="T">Type of property value</typeparam>
        /// <param name="propertyName">Name of property</param>
        /// <returns>The 'results' of getting a property or default(T) if not found</returns>
        public T GetProperty<T>(string propertyName)
        {
            T value;
            this.GetProperty(propertyName, out value);
            return value;
        }

        /// <summary>
        /// Get a property of the wrapped object
        /// </summary>
        /// <typeparam name="T">Type of property value</typeparam>
        /// <param name="propertyName">Name of property to call</param>
        /// <param name="value">out parameter of property</param>
        /// <returns>true if the property exists with the right type</returns>
        public bool GetProperty<T>(string propertyName, out T value)
        {
            value = default(T);
            PropertyInfo pInfo = null;
            
            if (_propertyInfos.ContainsKey(propertyName))
            {
                pInfo = _propertyInfos[propertyName];
            }
            else
            {
                pInfo = _targetType.GetProperty(propertyName); //get the property
                _propertyInfos.Add(propertyName, pInfo);        //add even if null to indicate not-found
            }

            object result = null;
            if (pInfo != null)
            {
                //get value
                result = DoGetProperty(pInfo);
            }

            if (result != null && result is T)
            {
                value = (T)result;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Set a property
        /// </summary>
        /// <typeparam name="T">Type of property to set</typeparam>
        /// <param name="propertyName">Name of property to set</param>
        /// <param name="value">Value to set property to</param>
        /// <returns>true if the property exists on the wrapped object</returns>
        public bool SetProperty<T>(string propertyName, T value)
        {
            PropertyInfo pInfo = null;

            if (_propertyInfos.ContainsKey(propertyName))
            {
                pInfo = _propertyInfos[propertyName];
            }
            else
            {
                pInfo = _targetType.GetProperty(propertyName); //get the property
                _propertyInfos.Add(propertyName, pInfo);        //add even if null to indicate not-found
            }

            if (pInfo != null)
            {
                //set value
                DoSetProperty(pInfo, value);
                return true;
            }
            else
            {
                return false;
            }
        }

        protected object DoGetProperty(PropertyInfo pInfo)
        {
            DispatcherObject dobj = _target as DispatcherObject;
            if (dobj != null && !dobj.Dispatcher.CheckAccess())
            {
                return dobj.Dispatcher.Invoke(new Func<PropertyInfo, object>(DoGetProperty), pInfo);
            }
            else
            {
                return pInfo.GetValue(_target, null);
            }
        }


        protected void DoSetProperty(PropertyInfo pInfo, object value)
        {
            DependencyObject dobj = _target as DependencyObject;
            if (dobj != null && !dobj.Dispatcher.CheckAccess())
            {
                dobj.Dispatcher.Invoke(new Action<PropertyInfo, object>(DoSetProperty),
                    pInfo, value);
            }
            else
            {
                pInfo.SetValue(_target, value, null);
            }
        }

        /// <summary>
        /// Invoke a method on a wrapped target
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="paramTypes">Types of parameters; null parmTypes indicate any type accepted</param>
        /// <param name="args">Arguments to pass to method</param>
        /// <param name="result">result of method call</param>
        /// <returns>true if invocation was successful</returns>
        public bool Invoke(string methodName, Type[] paramTypes, object[] args, out object result)
        {
            result = null;
            MethodInfo mInfo = null;

            int hash = GetHashCode(methodName, paramTypes);
            if (_methodInfos.ContainsKey(hash))
            {
                mInfo = _methodInfos[hash];
            }
            else
            {
                mInfo = paramTypes != null ? _targetType.GetMethod(methodName, paramTypes) : _targetType.GetMethod(methodName);
                _methodInfos.Add(hash, mInfo);
            }

            if (mInfo != null)
            {
                //get value
                result = DoInvoke(mInfo, args);
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool Invoke(string methodName)
        {
            object result;
            return this.Invoke(methodName, null, new object[] { }, out result);
        }

        public bool Invoke<TResult>(string methodName, out TResult result)
        {
            result = default(TResult);
            object _result;
            if (this.Invoke(methodName, null, new object[] { }, out _result))
            {
                result = (TResult)_result;
                return true;
            }
            //else
            return false;
        }

        public bool Invoke<T, TResult>(string methodName, T arg, out TResult result)
        {
            result = default(TResult);
            object _result;
            if (this.Invoke(methodName, new Type[] { typeof(T) }, new object[]{ arg}, out _result))
            {
                result = (TResult)_result;
                return true;
            }
            //else
            return false;
        }
        
        static int GetHashCode(string name, Type[] types)
        {
            int hc = 0;
            if (name != null)
                hc = name.GetHashCode();
            if( types != null)
            {
                // Combined so that the types and their order both count: XOR would cancel a
                // type that appears twice.
                foreach (Type t in types)
                {
                    hc = hc * 31 + t.GetHashCode();
                }
            }
            return hc;
        }

        protected object DoInvoke(MethodInfo mInfo, object[] args)
        {
            DependencyObject dobj = _target as DependencyObject;
            if (dobj != null && !dobj.Dispatcher.CheckAccess())
            {
                return dobj.Dispatcher.Invoke(new Func<MethodInfo, object[], object>(DoInvoke),
                                              new object[] { mInfo, args });
            }
            else
            {
                return mInfo.Invoke(_target, args);
            }
        }
    }
}
