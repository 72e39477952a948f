using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting;

namespace EVTARA.FIT.DotNetCommons
{
    public static class RemotingUtils
    {
        private static Dictionary<int, IChannel> _ServerChannels =
            new Dictionary<int, IChannel>();

        private static TcpChannel _ClientChannel = null;

        private static Dictionary<Type, object> _RegisteredTypes =
            new Dictionary<Type, object>();

        /// <summary>
        /// Start an app wide remoting channel server
        /// </summary>
        /// <param name="port">port to use for schema: tcp://localhost:port/[remote instance]</param>
        public static void StartServer(int port)
        {
            if (!_ServerChannels.ContainsKey(port))
            {
                //create a channel
                Hashtable propertyBag = new Hashtable();
                propertyBag["port"] = port;
                propertyBag["rejectRemoteRequests"] = true;
                propertyBag["typeFilterLevel"] = TypeFilterLevel.Low;

                // Low: calls carry values; objects passed by reference, delegates and sponsors are refused
                BinaryServerFormatterSinkProvider serverSinkProvider = new BinaryServerFormatterSinkProvider();
                serverSinkProvider.TypeFilterLevel = TypeFilterLevel.Low;

                IChannel channel = new TcpServerChannel(propertyBag, serverSinkProvider);
                // secured wherever the channel supports it; Mono's tcp channels are not securable
                ChannelServices.RegisterChannel(channel, channel is ISecurableChannel); //register it!

                _ServerChannels.Add(port, channel);
            }
        }

        /// <summary>
        /// Stop an app-wide remoting channel server
        /// </summary>
        /// <param name="port">port that server was started with</param>
        public static void StopServer(int port)
        {
            IChannel channel;
            if (_ServerChannels.TryGetValue(port, out channel))
            {
                ChannelServices.UnregisterChannel(channel);
                _ServerChannels.Remove(port);
            }
        }

        /// <summary>
        /// Register a well-known (server provided) type
        /// with the remoting infrastructure for cross AppDomain access
        /// </summary>
        /// <param name="type">Type to register</param>
        public static void RegisterType(Type type)
        {
            if (!_RegisteredTypes.ContainsKey(type))
            {
                RemotingConfiguration.RegisterWellKnownServiceType(
                    type, type.Name, WellKnownObjectMode.Singleton);

                _RegisteredTypes.Add(type, type);
            }
        }

        /// <summary>
        /// Get an instance of a given server provided type, wrapped to accessible
        /// from the client access app domain
        /// </summary>
        /// <typeparam name="T">Type of server provided instance; with type name like "Foo"</typeparam>
        /// <param name="port">port server was started on</param>
        /// <returns>A client side proxy to the remote server object</returns>
        public static T GetRemoteInstance<T>(int port)
        {
            if (_ClientChannel == null)
            {
                _ClientChannel = new TcpChannel();
                ChannelServices.RegisterChannel(_ClientChannel, (object)_ClientChannel is ISecurableChannel);
            }

            return (T)Activator.GetObject(typeof(T),
                "tcp://localhost:" + port.ToString() + "/" + typeof(T).Name);        
        }
    }
}
