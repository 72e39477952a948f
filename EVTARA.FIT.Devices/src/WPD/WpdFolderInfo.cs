using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.DotNetCommons;

using PortableDeviceApiLib;
using System.IO;
using System.Runtime.InteropServices;

namespace EVTARA.FIT.Devices.WPD
{
	/// <summary>
	/// Wrappper around a WPD folder device object.
	/// </summary>
	public class WpdFolderInfo : WpdFileSystemInfo
	{
		public WpdFolderInfo( string id, string name, WpdFolderInfo parent, PortableDeviceClass device )
			: base( id, name, parent, device )
		{
		}


		/// <summary>
		/// Lazy: the device is queried only as the results are enumerated. If setup fails, the
		/// sequence is empty.
		/// </summary>
		public IEnumerable< WpdFileSystemInfo > GetChildren()
		{
			IPortableDeviceProperties properties;
			IEnumPortableDeviceObjectIDs objectIds;

			try
			{
				IPortableDeviceContent content;
				_device.Content( out content );

				content.Properties( out properties );

				content.EnumObjects( 0, Id, null, out objectIds );
			}
			catch ( COMException )
			{
				yield break;
			}

			uint numFetchedIds = 0;
			string objectId = null;

			WpdFileSystemInfo thisObject = null;

			while ( true )
			{
				try
				{
					// free the previous thisObject
					thisObject = null;

					// Fetches one ID at a time. numFetchedIds of 0 marks the end; it is cleared first so
					// that a Next that throws ends the loop too.
					numFetchedIds = 0;
					objectIds.Next( 1, out objectId, ref numFetchedIds );

					if ( numFetchedIds > 0 )
					{

						// If an object fails to wrap, it is skipped, and the loop goes on to the
						// next ID.
						thisObject = WrapObject( properties, objectId, this );
					}
				}
				catch ( COMException )
				{
					// This can happen in rare instances where a file is moved or deleted
					// while we're iterating over the device's file system.
				}

				if ( thisObject != null )
				{
					yield return thisObject;
				}

				// If only WrapObject throws, numFetchedIds is still 1, so the loop goes on to the next ID.
				if(numFetchedIds == 0)
					break;
			}
		}

		/// <summary>
		/// Gets the file system entity with the specified path, relative to this one.
		/// </summary>
		/// <param name="path">The path by which to descend the hierarchy.</param>
		/// <returns>The file system object specified by path, or null if it's not found.</returns>
		public WpdFolderInfo GetFolder( string path )
		{
			var folder = TryGetFolder( path );

			if ( folder == null )
			{
				throw new FileNotFoundException( "Folder not found", path );
			}

			return folder;
		}

		/// <summary>
		/// Gets the file system entity with the specified path, relative to this one.
		/// </summary>
		/// <param name="path">The path by which to descend the hierarchy.</param>
		/// <returns>The file system object specified by path, or null if it's not found.</returns>
		public WpdFolderInfo TryGetFolder( string path )
		{
			if ( path.IsNullOrWhiteSpace() )
			{
				throw new ArgumentException( "Path cannot be null or white space." );
			}

			var current = this;
			var parts = path.Split( new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries );

			foreach ( var folderName in parts )
			{
				if ( current == null )
				{
					break;
				}

				current = current.GetChildren().OfType< WpdFolderInfo >().FirstOrDefault( f => f.Name == folderName );
			}

			return current;
		}


		/// <summary>
		/// Gets the file system entity with the specified path, relative to this one.
		/// </summary>
		/// <param name="path">The path by which to descend the hierarchy.</param>
		/// <returns>The file system object specified by path, or null if it's not found.</returns>
		public WpdFileInfo GetFile( string path )
		{
			var file = TryGetFile( path );

			if ( file == null )
			{
				throw new FileNotFoundException( "File not found", path );
			}

			return file;
		}
		/// <summary>
		/// Gets the file system entity with the specified path, relative to this one.
		/// </summary>
		/// <param name="path">The path by which to descend the hierarchy.</param>
		/// <returns>The file system object specified by path, or null if it's not found.</returns>
		public WpdFileInfo TryGetFile( string path )
		{
			if ( path.IsNullOrWhiteSpace() )
			{
				throw new ArgumentException( "Path cannot be null or white space." );
			}

			var current = this;
			WpdFileInfo file = null;
			var parts = path.Split( new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries );

			for ( var i = 0; i < parts.Length - 1; i++ )
			{
				if ( current == null )
				{
					break;
				}

				var folderName = parts[i];
				current = current.GetChildren().OfType< WpdFolderInfo >().FirstOrDefault( f => f.Name == folderName );
			}

			if ( current != null )
			{
				var fileName = parts[parts.Length - 1];
				file = current.GetChildren().OfType< WpdFileInfo >().FirstOrDefault( f => f.Name == fileName );
			}

			return file;
		}

		#region Transfer

		/// <summary>
		/// Creates a new object in this folder. The stream is read from its current position and
		/// must support Length.
		/// </summary>
		public void WriteFromStream( Stream stream, string destFileName )
		{

			// Create the destination object on the device
			IPortableDeviceContent content;
			_device.Content( out content );

			IPortableDeviceValues requiredProperties = GetRequiredPropertiesForContentType( (ulong)stream.Length, destFileName, this.Id );

			// Get the Data stream to transfer the content to the device
			IStream tempStream;
			uint optimalTransferSizeBytes = 0;
			string cookie = null;
				content.CreateObjectWithPropertiesAndData( requiredProperties, out tempStream, ref optimalTransferSizeBytes, ref cookie);

			// Get a temp pointer to an IStream to assist with the write
			var writeStream = (System.Runtime.InteropServices.ComTypes.IStream)tempStream;
			try
			{
				// The buffer is sized to the transfer size the driver reported, so a value of 0
				// gives an empty buffer.
				var fileData = new byte[optimalTransferSizeBytes];
				int writeCount;
				do
				{
					// read some bytes from our file to transfer
					writeCount = stream.Read( fileData, 0, (int)optimalTransferSizeBytes );

					// Write the file to the device
					IntPtr bytesWritten = IntPtr.Zero;

					if( writeCount > 0 )
						writeStream.Write( fileData, writeCount, bytesWritten );

				} while( writeCount > 0 );

				// Commit the write to the device
				writeStream.Commit( 0 );
			}
			finally
			{
				if ( Marshal.IsComObject( tempStream ) )
				{
					Marshal.ReleaseComObject( tempStream );
				}
			}
		}

		#endregion
	}
}
