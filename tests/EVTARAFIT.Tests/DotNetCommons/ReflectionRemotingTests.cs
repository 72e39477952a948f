/*
 * Exercises reflection helpers and cross-AppDomain remoting in one test. Named, ReadOnlyNamed and
 * LongSized give Reflector.VerifyInterfaceImpl one shape that matches INamed and shapes that
 * differ by a missing setter or a property type. Named's overloaded Add methods drive
 * ReflectiveWrapper's choice of overload. For remoting, the test creates a second AppDomain and
 * hands it a free loopback port through domain data. It starts the server there with DoCallBack,
 * calls RemoteCounter through a client proxy, then stops the server and unloads the domain in a
 * finally block.
 */
using System;
using System.Net;
using System.Net.Sockets;
using EVTARA.FIT.DotNetCommons;
using Xunit;

namespace EVTARAFIT.Tests.DotNetCommons
{
    /// <summary>
    /// Named never declares this interface, so VerifyInterfaceImpl is expected to match by member
    /// names, types and accessors rather than by declared implementation.
    /// </summary>
    public interface INamed
    {
        string Name { get; set; }
        int Size { get; }
    }

    public class Named
    {
        /// <summary>
        /// Read back only through GetPrivateField, which is expected to return 42.
        /// </summary>
        private int _secret = 42;
        public string Name { get; set; }
        /// <summary>
        /// Derived from Name, so "abc" gives 3 and, after SetProperty stores "xy", 2, the value the
        /// test asserts.
        /// </summary>
        public int Size { get { return Name == null ? 0 : Name.Length; } }
        /// <summary>
        /// Private, so it is reachable only through SetPrivateProperty and GetPrivateProperty.
        /// </summary>
        private string Hidden { get; set; }
        public string Describe() { return "named " + Name; }
        /// <summary>
        /// Depends on Size: with Name "hello", Add(10) returns 5 + 10 = 15.
        /// </summary>
        public int Add(int value) { return Size + value; }
        public string Add(string value) { return Name + value; }
        public int Add(int a, int b) { return a + b; }
        public string Add(string a, string b) { return a + b; }
    }

    /// <summary>
    /// Has Name without a setter, so it fails the INamed check even though both names and types
    /// match.
    /// </summary>
    public class ReadOnlyNamed
    {
        public string Name { get { return "fixed"; } }
        public int Size { get { return 5; } }
    }

    /// <summary>
    /// Size is long instead of int, so a matching name alone is not enough to pass the check.
    /// </summary>
    public class LongSized
    {
        public string Name { get; set; }
        public long Size { get { return 5; } }
    }

    /// <summary>
    /// Served from a second AppDomain through RemotingUtils.
    /// </summary>
    public class RemoteCounter : MarshalByRefObject
    {
        /// <summary>
        /// Lives in the server domain; two separately fetched proxies returning 1 and then 2 show
        /// that they share one server-side instance.
        /// </summary>
        private int _count;
        public int Increment() { return ++_count; }
        /// <summary>
        /// Evaluated where the object runs, so through the proxy it yields the server domain's
        /// name.
        /// </summary>
        public string DomainName { get { return AppDomain.CurrentDomain.FriendlyName; } }
        public bool Take(object value) { return value != null; }
    }

    public class ReflectionRemotingTests
    {
        [Fact]
        public void ReflectionAndRemoting_ReflectorReflectiveWrapperRemotingServerOnLoopback()
        {
            var named = new Named { Name = "abc" };

            // Reflector
            Assert.True(Reflector.VerifyInterfaceImpl(named, typeof(INamed)));
            Assert.False(Reflector.VerifyInterfaceImpl(new ReadOnlyNamed(), typeof(INamed)));
            Assert.False(Reflector.VerifyInterfaceImpl(new LongSized(), typeof(INamed)));
            Assert.False(Reflector.VerifyInterfaceImpl(new object(), typeof(INamed)));
            Assert.Equal("abc", Reflector.GetProperty<string>(named, "Name"));
            // An unknown property gives the type's default value (null here) instead of throwing.
            Assert.Null(Reflector.GetProperty<string>(named, "Missing"));
            Assert.True(Reflector.SetProperty(named, "Name", "xy"));
            Assert.False(Reflector.SetProperty(named, "Missing", 1));
            bool ok;
            // The out flag reports whether the read worked; a null target gives false, as asserted
            // just below.
            Assert.Equal(2, Reflector.GetProperty<int>(named, "Size", out ok));
            Assert.True(ok);
            Reflector.GetProperty<int>(null, "Size", out ok);
            Assert.False(ok);
            Assert.Equal(42, Reflector.GetPrivateField<int>(named, "_secret"));
            Assert.True(Reflector.SetPrivateProperty(named, "Hidden", "h"));
            Assert.Equal("h", Reflector.GetPrivateProperty<string>(named, "Hidden"));

            // ReflectiveWrapper
            var wrapper = new ReflectiveWrapper(named);
            Assert.Equal(2, wrapper.GetProperty<int>("Size"));
            string text;
            // Size is an int, so asking for it as a string fails instead of converting.
            Assert.False(wrapper.GetProperty("Size", out text));
            Assert.False(wrapper.GetProperty("Nope", out text));
            Assert.True(wrapper.SetProperty("Name", "hello"));
            Assert.False(wrapper.SetProperty("Nope", 1));
            Assert.Equal("hello", named.Name);
            string description;
            Assert.True(wrapper.Invoke("Describe", out description));
            Assert.Equal("named hello", description);
            int sum;
            // The overload is picked from the argument's runtime type: an int selects Add(int),
            // giving 15, and a string selects Add(string).
            Assert.True(wrapper.Invoke("Add", 10, out sum));
            Assert.Equal(15, sum);
            string joined;
            Assert.True(wrapper.Invoke("Add", "!", out joined));
            Assert.Equal("hello!", joined);
            // overloads whose parameter types differ only as a set each get their own method
            object result;
            Assert.True(wrapper.Invoke("Add", new[] { typeof(int), typeof(int) }, new object[] { 2, 3 }, out result));
            Assert.Equal(5, result);
            Assert.True(wrapper.Invoke("Add", new[] { typeof(string), typeof(string) }, new object[] { "a", "b" }, out result));
            Assert.Equal("ab", result);
            // An unknown method name makes Invoke return false rather than throw.
            Assert.False(wrapper.Invoke("Nope"));

            // RemotableWrapper: equal values held by different objects each get their own wrapper
            var pair = Tuple.Create(new string('a', 2), new string('a', 2));
            var remotable = new RemotableWrapper(pair);
            Assert.Same(pair.Item1, remotable.GetPropertyAndWrap("Item1").GetTarget());
            Assert.Same(pair.Item2, remotable.GetPropertyAndWrap("Item2").GetTarget());

            // RemotingUtils: server in another AppDomain, client proxy here
            int port = FreePort();
            // The new domain resolves assemblies from the same base folder as this one, so it can
            // load this test assembly and the library.
            var domain = AppDomain.CreateDomain("RemotingServer", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                // DoCallBack takes only a parameterless static method, so the port is passed
                // through domain data.
                domain.SetData("port", port);
                domain.DoCallBack(StartServerInDomain);
                var proxy = RemotingUtils.GetRemoteInstance<RemoteCounter>(port);
                Assert.Equal(1, proxy.Increment());
                Assert.Equal(2, RemotingUtils.GetRemoteInstance<RemoteCounter>(port).Increment());
                Assert.Equal("RemotingServer", proxy.DomainName);
                // the server takes values, not references to objects living in the caller
                Assert.True(proxy.Take("text"));
                Assert.ThrowsAny<Exception>(() => proxy.Take(new RemoteCounter()));
                // The server is stopped inside its own domain before the domain is unloaded.
                domain.DoCallBack(StopServerInDomain);
            }
            finally
            {
                // Runs even when an assertion fails, so a failed run leaves no domain behind.
                AppDomain.Unload(domain);
            }
        }

        private static void StartServerInDomain()
        {
            int port = (int)AppDomain.CurrentDomain.GetData("port");
            // The calls are deliberately repeated; any exception would come back through
            // DoCallBack, so StartServer and RegisterType are expected to tolerate a second call.
            RemotingUtils.StartServer(port);
            RemotingUtils.StartServer(port);
            RemotingUtils.RegisterType(typeof(RemoteCounter));
            RemotingUtils.RegisterType(typeof(RemoteCounter));
        }

        private static void StopServerInDomain()
        {
            RemotingUtils.StopServer((int)AppDomain.CurrentDomain.GetData("port"));
        }

        /// <summary>
        /// Port 0 makes the OS choose an unused port; the listener is stopped again so the remoting
        /// server can bind that port.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
