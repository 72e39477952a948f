/*
 * Turns an object graph into a property map and then into JSON or gzip-compressed Base64 JSON, and
 * rebuilds objects from either form. Two flags enforce call order: Serialize enables the JSON
 * getters, while SetRawJSON, SetData and SetCompressedBase64JSON enable Deserialize, and each
 * switches the other off. All forms share the one _data map. ObjectMap, with the optional
 * type-keyed mappers, does the object-to-map work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;
using System.IO.Compression;



namespace EVTARA.FIT.SST.MCOSST
{
    /// <summary>
    /// MCOSST Serializer.
    /// </summary>    
    /// <seealso cref="IObjectMappable"/>   
    /// <seealso cref="IObjectMapper"/>
    /// <seealso cref="MCOSSTException"/> 
    public class MCOSSTSerializer
    {
        private bool _serializationReady = false;
        private bool _deserializationReady = false;

        private IPropertyMap _data;        

        public void Serialize(object obj)
        {
            Serialize(obj, null);            
        }

        /// <summary>
        /// Every call replaces _data with a fresh PropertyMap. ObjectMap throws MCOSSTException if
        /// a mapper cannot map its key type, and the flags change only after SetRootObject returns.
        /// </summary>
        public void Serialize (object obj, IDictionary<Type, IObjectMapper> mappers)
        {
            if (obj == null)
                throw new System.ArgumentNullException("obj");

            
            _data = new PropertyMap();

            ObjectMap map = new ObjectMap(_data, mappers);
            map.SetRootObject(obj);

            _serializationReady = true;
            _deserializationReady = false;
        }

        /// <summary>
        /// Does no flag check: returns the map last serialized or set, or null before any such
        /// call.
        /// </summary>
        public IPropertyMap GetData()
        {
            return _data;
        }   

        public string GetRawJSON(bool readableFormat)
        {

            if (!_serializationReady)
                throw new System.InvalidOperationException("Object not serialized. Must first call Serialize().");

            StringBuilder json = new StringBuilder();
            SSTUtils.WriteJSON(_data, json, readableFormat);
            return json.ToString();
        }

        public string GetCompressedBase64JSON()
        {
            if (!_serializationReady)
                throw new System.InvalidOperationException("Object not serialized. Must first call Serialize().");
           
            // Compact JSON is UTF-8 encoded, gzipped, then Base64 encoded; SetCompressedBase64JSON
            // reverses these steps.
            string json = GetRawJSON(false);
            byte[] data;
            data = Encoding.UTF8.GetBytes(json);

            MemoryStream ms = new MemoryStream();
            // leaveOpen is true so the MemoryStream survives disposal of the GZipStream, and that
            // disposal writes the final compressed block before ToArray reads the bytes.
            using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress, true))
            {
                gz.Write(data, 0, data.Length);
            }
            return Convert.ToBase64String(ms.ToArray());
        }

        public void SetRawJSON(string json)
        {                  
            // Read into a new map first, so malformed JSON leaves the current data and flags as
            // they were.
            IPropertyMap data = new PropertyMap();

            SSTUtils.ReadJSONString(json, data);           
            _data = data;

            _deserializationReady = true;
            _serializationReady = false;
        }

        public void SetData(IPropertyMap data)
        {            
            // The map is kept by reference, not copied, so later changes to it show up in the next
            // Deserialize.
            _data = data;
            
            _deserializationReady = true;
            _serializationReady = false;
        }

        public void SetCompressedBase64JSON(String base64)
        {
            // Invalid Base64 throws here, before any state changes; the flags are set only by
            // SetRawJSON at the end.
            MemoryStream compressedStream = new MemoryStream(Convert.FromBase64String(base64));
            MemoryStream uncompressedStream = new MemoryStream();
            
            using (GZipStream gz = new GZipStream(compressedStream, CompressionMode.Decompress))
            {
                byte[] buffer = new byte[4096];
                int numBytes = 0;
                do 
                {
                    // Read returns 0 only at the end of the decompressed data, which ends the
                    // loop; each chunk holds at most 4096 bytes.
                    numBytes = gz.Read(buffer, 0, 4096);
                    if (numBytes > 0) 
                    {
                       uncompressedStream.Write(buffer, 0, numBytes);
                    }
                }while (numBytes > 0);
            }
            
            SetRawJSON(Encoding.UTF8.GetString(uncompressedStream.ToArray()));
        }

        /// <summary>
        /// Deserializes the JSON string into an instance of the object of the type
        /// <typeparamref name="T"/> specified.
        /// </summary>
        public T Deserialize<T>()
        {
            return Deserialize<T>(null);
        }

        /// <summary>
        /// Deserializes the JSON string into an instance of the object of the type
        /// <typeparamref name="T"/> specifed, using the specified <see cref="IObjectMapper"/>s 
        /// to deserialize any object types that are not map-able (do not implement 
        /// <see cref="IObjectMappable"/>).
        /// </summary>
        public T Deserialize<T>(IDictionary<Type, IObjectMapper> mappers)
        {
            if (!_deserializationReady)
                throw new System.InvalidOperationException("Source not set. Must first call SetRawJSON() or SetCompressedBase64().");

            // Each call builds a new ObjectMap, so Deserialize can run again on the same data with
            // a different T or different mappers.
            ObjectMap map = new ObjectMap(_data, mappers);
            return map.GetRootObject<T>();
        }
    }
}
