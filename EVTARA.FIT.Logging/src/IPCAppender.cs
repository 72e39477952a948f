using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using InterProcCom;
using log4net.Appender;
using log4net.Core;

namespace EVTARA.FIT.Logging
{
	public class IPCAppender : IAppender, IOptionHandler
	{
		/// <summary>
		/// When ShouldCreateMessageLoopThread is set, this is assigned on the background thread, so
		/// DoAppend sends nothing until that form is shown.
		/// </summary>
		private ComNode _comNode;
		private bool _needsActivateOptions = true;
		private string _networkName;

		// Fields fixed on each event before it is sent to other processes
		private static FixFlags _MyFix = FixFlags.Message | FixFlags.ThreadName | FixFlags.LocationInfo |
				FixFlags.Exception | FixFlags.Properties;

		private Form _backgroundForm;
		private ApplicationContext _appContext;

		public void Close()
		{
			if (_comNode != null)
			{
				_comNode.Disconnect();
				_comNode.Dispose();
				_comNode = null;
			}
			// End the message loop thread and its hidden form
			if (_appContext != null)
			{
				_appContext.ExitThread();
				_appContext = null;
			}
			_needsActivateOptions = true;
		}

		public void DoAppend(LoggingEvent loggingEvent)
		{
			if (_comNode != null)
			{
				// Fixes the volatile fields so the event can be sent. This also changes the event
				// that later appenders see.
				loggingEvent.Fix = _MyFix;

				// A snapshot copy, so connections that change while sending do not break the loop.
				// The 500 is passed to SendMessage for each connection.
				foreach (ComNodeInfo cn in _comNode.Connections.ToArray())
				{
					_comNode.SendMessage(cn, loggingEvent, 500);
				}
			}
		}

		public string Name { get; set; }
		public string NetworkName 
		{
			get
			{
				return _networkName;
			}
			set
			{
				if (_networkName != value)
				{
					_networkName = value;
					_needsActivateOptions = true;
				}
			}
		}
		public bool ShouldCreateMessageLoopThread { get; set; }

		/// <summary>
		/// Creates the IPC node, if the options have changed since the last activation
		/// </summary>
		public void ActivateOptions()
		{
			// Repeated calls do nothing until Close runs or NetworkName changes.
			if (!_needsActivateOptions)
				return;
			
			_needsActivateOptions = false;

			// Clean up socket and thread allocations in case this is a second
			// call to ActivateOptions, since network name may have changed
			if (_comNode != null)
			{
				_comNode.Disconnect();
				_comNode.Dispose();
				_comNode = null;

				// Close a message loop thread
				if (_appContext != null)
				{
					_appContext.ExitThread();
				}
			}

			if (this.ShouldCreateMessageLoopThread)
			{
				// Create the IPC node on a separate thread with its own message loop
				Thread t = new Thread(winFormsThread);
				// An STA thread is what the Windows Forms message loop below needs.
				t.SetApartmentState(ApartmentState.STA);
				t.Start();
			}
			else
			{
				_comNode = new ComNode(this._networkName);
				_comNode.Connect();
			}
		}

		private void winFormsThread()
		{
			_backgroundForm = new Form();
			_backgroundForm.ShowInTaskbar = false;
			_backgroundForm.WindowState = FormWindowState.Minimized;
			// Shown fires once the message loop is running, so the node is created on this thread.
			// Hiding afterward keeps the form off screen.
			_backgroundForm.Shown += (o, e) => {
				_backgroundForm.Hide();

				// Must create IPC node on the thread with the message loop
				_comNode = new ComNode(this._networkName);
				_comNode.Connect();
			};

			_appContext = new ApplicationContext();
			_appContext.MainForm = _backgroundForm;
			Application.Run(_appContext);
		}
	}
}
