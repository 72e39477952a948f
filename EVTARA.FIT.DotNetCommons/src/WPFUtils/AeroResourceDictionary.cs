/*
 * On NT platforms whose version is below 6.1, fills itself with every entry of the Aero theme
 * dictionary loaded from PresentationFramework.Aero. On other platforms it stays empty, and any
 * exception thrown while loading or copying is swallowed.
 */
using System;
using System.Windows;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
	public class AeroResourceDictionary : ResourceDictionary
	{
		public AeroResourceDictionary()
		{
			try
			{
				if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version < new Version("6.1"))
				{
					var rd = Application.LoadComponent(new Uri("/PresentationFramework.Aero, Version=3.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35, ProcessorArchitecture=MSIL;component/themes/Aero.NormalColor.xaml", UriKind.Relative)) as ResourceDictionary;
					if (rd != null)
					{
						foreach (var key in rd.Keys)
						{
							this[key] = rd[key];
						}
					}
				}
			}
			catch (Exception) { }
		}
	}
}
