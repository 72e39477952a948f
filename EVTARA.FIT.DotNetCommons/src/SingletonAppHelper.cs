/*
 * Detects whether another instance of the application is already running and exchanges short text
 * commands with it over a ComNode named after the application. Initialize must run first: it
 * connects, treats the first existing connection as the other instance, and asks that instance for
 * its version, then waits on the shared wait handle for the reply. Incoming strings are parsed in
 * the message handler, where activation and open-file requests are raised as events, version
 * requests are answered, and a version reply sets the wait handle. Dispose clears the state so
 * Initialize can run again.
 */
using System;
using System.Linq;
using System.Threading;
using EVTARA.FIT.DotNetCommons.Threading;

using InterProcCom;

namespace EVTARA.FIT.DotNetCommons
{
	public static class SingletonAppHelper
	{
		static ComNode _comNode;
		static ComNodeInfo _otherAppsNode;
		static Version _myAppVersion;
		static Version _otherAppVersion;
		static PseudoWaitHandle _waitHandle;
		static Mutex _mutex;

		public static void Initialize(string appName)
		{
			Initialize(appName, new Version("0.0"));
		}

		public static void Initialize(string appName, Version myAppVersion)
		{
			// A repeated call does nothing until Dispose has cleared _comNode.
			if(_comNode != null)
				return;

			//Create a named mutex for this application, in case two instances happen to be
			//launched at exactly the same time.
			try
			{
				_mutex = new Mutex(false, appName);
			}
			catch { }

			// Created before connecting, because the VERSION reply that GetOtherAppVersion waits
			// for sets this handle from the message handler.
			_waitHandle = new PseudoWaitHandle();

			//Start ComNode
			_comNode = new ComNode(appName);
			_comNode.Connect();
			_comNode.MessageReceived += comNode_MessageReceived;

			//Check if another instance of the application is already running
			_otherAppsNode = _comNode.Connections.FirstOrDefault();
			// Only the connections present right after Connect count; an instance that starts
			// later does not change this flag.
			AppAlreadyRunning = (_otherAppsNode != null);

			_myAppVersion = myAppVersion;
			GetOtherAppVersion();
		}

		private static void comNode_MessageReceived(object message)
		{
			string str = message as string;
			if(str != null)
			{
				//Activate message
				if(str == "ACTIVATE")
				{
					if(ActivateAppRequested != null)
						ActivateAppRequested();
				}
				//Open file request
				else if(str.StartsWith("OPEN_FILE:"))
				{
					if(OpenFileRequested == null)
						return;

					// Skips the 10-character prefix; the sender adds a space that Trim removes, so
					// "OPEN_FILE: a.txt" yields "a.txt".
					string file = str.Substring(10).Trim();
					OpenFileRequested(file);
				}

				//App version request
				else if(str == "GET_VERSION")
				{
					SendMyAppVersion();
				}

				//App version response
				else if(str.StartsWith("VERSION:"))
				{
					// "VERSION: 1.2" gives " 1.2" after the 8-character prefix, then "1.2". Text
					// that Version cannot parse leaves the previous value, yet the handle is still
					// set.
					string fileVersion = str.Substring(8).Trim();

					try
					{
						_otherAppVersion = new Version(fileVersion);
					}
					catch
					{
					}

					_waitHandle.Set();
				}
			}
		}

		public static void Dispose()
		{
			if(_comNode != null)
			{
				_comNode.Dispose();
				_comNode = null;
			}

			_otherAppsNode = null;
			_myAppVersion = null;
			_otherAppVersion = null;
			_waitHandle = null;
			AppAlreadyRunning = false;
		}

		public static bool AppAlreadyRunning { get; private set; }

		public static Version OtherAppVersion
		{
			get 
			{
				return _otherAppVersion;
			}
		}

		public static event Action ActivateAppRequested;
		public static event Action<string> OpenFileRequested;



		/// <summary>
		/// Returns false without sending when Initialize has not run or no other instance was
		/// found.
		/// </summary>
		public static bool RequestActivateApp(int timeOutMS)
		{
			bool sendOK = false;
			if((_comNode != null) && (_otherAppsNode != null))
				sendOK = _comNode.SendMessage(_otherAppsNode, "ACTIVATE", timeOutMS);

			return sendOK;
		}

		public static bool RequestOpenFile(string path, int timeOutMS)
		{
			bool sendOK = false;
			if((_comNode != null) && (_otherAppsNode != null))
				sendOK = _comNode.SendMessage(_otherAppsNode, "OPEN_FILE: " + path, timeOutMS);

			return sendOK;
		}

		public static void GetOtherAppVersion()
		{
			if((_comNode != null) && (_otherAppsNode != null))
			{
				// The send result is ignored; OtherAppVersion is filled only if a VERSION reply
				// reaches the message handler.
				_comNode.SendMessage(_otherAppsNode, "GET_VERSION", 1000);

				//Give enough time for the other app to respond
				_waitHandle.WaitOne(1000);
			}
		}

		/// <summary>
		/// The connections are looked up again because the instance answering here found no other
		/// node at its own Initialize; the requester connected later. This also points later
		/// requests from this instance at the requester.
		/// </summary>
		private static void SendMyAppVersion()
		{
			if(_comNode != null)
			{
				_otherAppsNode = _comNode.Connections.FirstOrDefault();

				if(_otherAppsNode != null)
					_comNode.SendMessage(_otherAppsNode, "VERSION: " + _myAppVersion.ToString(), 1000);
			}
		}
	}
}
