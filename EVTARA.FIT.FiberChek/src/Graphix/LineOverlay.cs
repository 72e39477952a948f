using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.IO;
using EVTARA.FIT.SST;
using EVTARA.FIT.SST.MCOSST;
using EVTARA.FIT.SST.FFOS;
using System.Runtime.InteropServices;

namespace EVTARA.FIT.FiberChek.Graphix
{
	/// <summary>
	/// Implements an overlay that displays a line.
	/// </summary>
	[Serializable]
    [ComVisible(false)]
	public class LineOverlay : ISerializable, IObjectMappable, IFASTSerializable
	{
		private Version version = CurVersion;

		/// <summary>
		/// Instantiates a new <see cref="LineOverlay"/>.
		/// </summary>
		public LineOverlay()
		{
			// A new overlay draws with a one-pixel pen until told otherwise.
			PenWidthPx = 1;
		}

		/// <summary>
		/// Instantiates a new <see cref="LineOverlay"/> with the given end points, pen width and pen color.
		/// </summary>
		/// <param name="x1">The x coordinate of the first point.</param>
		/// <param name="x2">The x coordinate of the second point.</param>
		/// <param name="y1">The y coordinate of the first point.</param>
		/// <param name="y2">The y coordinate of the second point.</param>
		/// <param name="penWidthPx">The width of the pen.</param>
		/// <param name="color">The color of the pen.</param>
		public LineOverlay(double x1, double x2, double y1, double y2, int penWidthPx, Color color)
		{
			// The parameters come in the order x1, x2, y1, y2, which differs from the X1, Y1, X2,
			// Y2 order used when storing.
			X1 = x1;
			X2 = x2;
			Y1 = y1;
			Y2 = y2;
			PenWidthPx = penWidthPx;
			PenColor = color;
		}

		/// <summary>
		/// Gets or sets the x coordinate of the first point of the line. The x coordinate is a value between 0 and 1.
		/// where 0 represents the left edge of the image and 1 represents the right edge of the image.
		/// </summary>
		public virtual double X1 { get; set; }

		/// <summary>
		/// Gets or sets the y coordinate of the first point of the line. The y coordinate is a value between 0 and 1.
		/// where 0 represents the top edge of the image and 1 represents the bottom edge of the image.
		/// </summary>
		public virtual double Y1 { get; set; }

		/// <summary>
		/// Gets or sets the x coordinate of the second point of the line. The x coordinate is a value between 0 and 1.
		/// where 0 represents the left edge of the image and 1 represents the right edge of the image.
		/// </summary>
		public virtual double X2 { get; set; }

		/// <summary>
		/// Gets or sets the y coordinate of the second point of the line. The y coordinate is a value between 0 and 1.
		/// where 0 represents the top edge of the image and 1 represents the bottom edge of the image.
		/// </summary>
		public virtual double Y2 { get; set; }
		/// <summary>
		/// Gets or sets the width of the pen that is used to draw the line.
		/// </summary>
		public virtual int PenWidthPx { get; set; }
		/// <summary>
		/// Gets or sets the color of the pen that is used to draw the line.
		/// </summary>
		public virtual Color PenColor { get; set; }
		/// <summary>
		/// Gets or sets the description of the line.
		/// </summary>
		public virtual string Description { get; set; }

		#region ISerializable Members

		/// <summary>
		/// Instantiates a line overlay and populates its fields from a serialization information object.
		/// </summary>
		/// <param name="info">
		/// The serialization information object that contains the data from which to populate the line overlay.
		/// </param>
		/// <param name="context">
		/// The streaming context object that describes the source of the serialized data.
		/// </param>
		protected LineOverlay(SerializationInfo info, StreamingContext context)
			: this()
		{
			this.version = info.GetValue("Version", typeof(Version)) as Version;
			// Data from a newer format is rejected rather than read with fields this code does not
			// know about.
			if (this.version > CurVersion)
				throw new IncompatibleFormatVersionException(typeof(LineOverlay), LineOverlay.CurVersion, this.version);

			this.X1 = info.GetDouble("X1");
			this.Y1 = info.GetDouble("Y1");
			this.X2 = info.GetDouble("X2");
			this.Y2 = info.GetDouble("Y2");
			this.PenWidthPx = info.GetInt32("PenWidthPx");
            // Data older than 1.1 stored the pen color as a System.Drawing.Color. It is converted
            // through its ARGB value into this library's Color.
            if (version < new Version(1, 1))
            {
                System.Drawing.Color c = (System.Drawing.Color)info.GetValue("PenColor", typeof(System.Drawing.Color));
                this.PenColor = Color.FromArgb(c.ToArgb());
            }
            else
                this.PenColor = (Color)info.GetValue("PenColor", typeof(Color));
            
			this.Description = info.GetString("Description");
			// The version is reset after reading, so a later GetObjectData or MapTo writes the
			// current format, not the one the data was loaded from.
			this.version = CurVersion;
		}

		/// <summary>
		/// Populates a serialization information object with the line overlay's serialized information.
		/// </summary>
		/// <param name="info">
		/// The serialization information object to populate.
		/// </param>
		/// <param name="context">
		/// The streaming context object that describes the source of the serialized data.
		/// </param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Version", this.version);

			info.AddValue("X1", this.X1);
			info.AddValue("Y1", this.Y1);
			info.AddValue("X2", this.X2);
			info.AddValue("Y2", this.Y2);
			info.AddValue("PenWidthPx", this.PenWidthPx);
			info.AddValue("PenColor", this.PenColor);
			info.AddValue("Description", this.Description);
		}

		#endregion

		#region IObjectMappable Members

		/// <summary>
		/// Initializes a new line overlay from an object map.
		/// </summary>
		/// <param name="data">
		/// The object map from which to initialize the new line overlay.
		/// </param>
		public LineOverlay(IObjectMap data)
		{
			// This map path has no conversion for pre-1.1 data. PenColor is always read as this
			// library's Color.
			this.version = data.GetObject<Version>("Version");
			if (this.version > CurVersion)
				throw new IncompatibleFormatVersionException(typeof(LineOverlay), LineOverlay.CurVersion, this.version);

			this.X1 = data.GetDouble("X1");
			this.Y1 = data.GetDouble("Y1");
			this.X2 = data.GetDouble("X2");
			this.Y2 = data.GetDouble("Y2");
			this.PenWidthPx = data.GetInt("PenWidthPx");
			this.PenColor = data.GetObject<Color>("PenColor");
			this.Description = data.GetString("Description");
			this.version = CurVersion;
		}

		/// <summary>
		/// Maps the line overlay's values to an object map.
		/// </summary>
		/// <param name="data">
		/// The object map to which to map the line overlay's values.
		/// </param>
		public void MapTo(IObjectMap data)
		{
			data.SetObject("Version", this.version);
			data.SetDouble("X1", this.X1);
			data.SetDouble("Y1", this.Y1);
			data.SetDouble("X2", this.X2);
			data.SetDouble("Y2", this.Y2);
			data.SetInt("PenWidthPx", this.PenWidthPx);
			data.SetObject("PenColor", this.PenColor);
			data.SetString("Description", this.Description);
		}

		#endregion

		/// <summary>
		/// The format version that is stored by this implementation.
		/// </summary>
		public static readonly Version CurVersion = new Version("1.1");

		#region IFASTSerializable Members

		/// <summary>
		/// Instantiates a new line overlay and populates its fields from a <see cref="BinaryReaderEx"/>.
		/// </summary>
		/// <param name="reader">
		/// The <see cref="BinaryReaderEx"/> from which to read the line overlay data.
		/// </param>
		public LineOverlay(BinaryReaderEx reader)
		{
			// This stream has no version marker. The read order must match FASTSerialize field for
			// field, or every later value is misread.
			this.X1 = reader.ReadDouble();
			this.Y1 = reader.ReadDouble();
			this.X2 = reader.ReadDouble();
			this.Y2 = reader.ReadDouble();
			this.PenWidthPx = reader.ReadInt32();
			// The color comes back from a 32-bit ARGB integer, so FASTSerialize must write
			// PenColor as exactly one Int32.
			this.PenColor = Color.FromArgb(reader.ReadInt32());
			this.Description = reader.ReadString();
		}

		/// <summary>
		/// Writes the line overlay's fields to a <see cref="BinaryWriterEx"/>.
		/// </summary>
		/// <param name="writer">
		/// The <see cref="BinaryWriterEx"/> to which to write the line overlay data.
		/// </param>
		public void FASTSerialize(BinaryWriterEx writer)
		{
			writer.Write(X1);
			writer.Write(Y1);
			writer.Write(X2);
			writer.Write(Y2);
			writer.Write(PenWidthPx);
			writer.Write(PenColor.ToArgb());
			writer.Write(Description);
		}

		#endregion
	}

    public class PngImageBase : IDisposable
    {
        /// <summary>
        /// See: http://www.libpng.org/pub/png/spec/1.2/PNG-Chunks.html
        /// </summary>
        protected IDictionary<string, string> TextTags
        {
            get
            {
                // The dictionary is created on first use. Save checks the field instead of this
                // property, so it skips tag writing when no tag was ever set.
                if (_textTags == null)
                {
                    _textTags = new Dictionary<string, string>();
                }
                return _textTags;
            }
        }
        private Hjg.Pngcs.Chunks.PngMetadata _metadata;
        private IDictionary<string, string> _textTags;

        public string GetTextTag(string key)
        {
            if (_metadata != null)
            {
                // Tags read from a loaded file take precedence over tags set in memory for the
                // same key. Several values for one key are joined with CRLF, e.g. "a" and "b"
                // become "a\r\nb".
                var texts = _metadata.GetTxtsForKey(key);
                if (texts.Count > 0)
                    return string.Join("\r\n", texts.Select(text => text.GetVal()));
            }
            string value;
            // TryGetValue leaves value null when the key is absent.
            TextTags.TryGetValue(key, out value);
            return value; // null if not found
        }

        public void SetTextTag(string key, string value)
        {
            TextTags[key] = value;
        }
        public Image Image { get; set; }

        public virtual void Save(string filePath)
        {
            var directory = Path.GetDirectoryName(filePath);
            // A bare file name has no directory part, so directory creation is skipped for it.
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            using (var mstream = new MemoryStream())
            using (var stream = File.Create(filePath))
            {
                // The image is first encoded to PNG in memory so its chunks and rows can be copied
                // while text tags are added.
                GraphicsEngine.Current.Save(Image, mstream, ImageFormat.Png);
                mstream.Seek(0, SeekOrigin.Begin);
                // copy bits
                var reader = new Hjg.Pngcs.PngReader(mstream);
                Hjg.Pngcs.PngWriter pngw = new Hjg.Pngcs.PngWriter(stream, reader.ImgInfo);
                // Chunks are copied from the freshly encoded PNG, not from the file last loaded.
                // Only tags in the in-memory dictionary are added to it.
                pngw.CopyChunksFirst(reader, Hjg.Pngcs.Chunks.ChunkCopyBehaviour.COPY_ALL);

                Hjg.Pngcs.Chunks.PngMetadata metadata = pngw.GetMetadata();
                // write changes to text tags from original
                if (_textTags != null)
                {
                    foreach (var tag in _textTags)
                    {
                        // SetText replaces any existing text for the same key, so each key is
                        // written once.
                        metadata.SetText(tag.Key, tag.Value, false, false);
                    }
                }
                // Rows must be written in order from 0 to Rows - 1, because the writer streams
                // them sequentially.
                for (int row = 0; row < reader.ImgInfo.Rows; row++)
                {
                    Hjg.Pngcs.ImageLine line = reader.ReadRow(row);
                    pngw.WriteRow(line, row);
                }
                // Both ends are called inside the using block, so the writer flushes its trailing
                // chunks before the file stream closes.
                reader.End();
                pngw.End();
            }
        }
        public virtual void Load(string filePath)
        {
            // Clears the previous image and metadata first. Tags set through SetTextTag are kept
            // and will override the new file's tags on the next Save.
            Dispose();
            // The file is opened for reading and shared with readers only, so no other handle can
            // change it between the two reads.
            using (var fs = System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                this.Image = GraphicsEngine.Current.FromStream(fs);

                // read the tags now
                fs.Seek(0, SeekOrigin.Begin);
                // read the metadata
                var reader = new Hjg.Pngcs.PngReader(fs);
                // The rows are skipped but still passed over, so text chunks stored after the
                // image data are also collected.
                reader.ReadSkippingAllRows();
                _metadata = reader.GetMetadata();
            }
        }
        public void Dispose()
        {
            // Only the references are dropped. The in-memory text tags stay.
            this.Image = null;
            _metadata = null;
        }
    }
}
