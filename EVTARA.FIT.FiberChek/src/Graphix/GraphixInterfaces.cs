using System.IO;

namespace EVTARA.FIT.FiberChek.Graphix
{
	/// <summary>
	/// Provides various image file formats.
	/// </summary>
	public enum ImageFormat
	{
		/// <summary>
		/// Specifies the bitmap image format.
		/// </summary>
		Bmp,
		/// <summary>
		/// Specifies the enhanced metafile format.
		/// </summary>
		Emf,
		/// <summary>
		/// Specifies the Exif format.
		/// </summary>
		Exif,
		/// <summary>
		/// Specifies the GIF image format.
		/// </summary>
		Gif,
		/// <summary>
		/// Specifies the Windows icon image format.
		/// </summary>
		Icon,
		/// <summary>
		/// Specifies the JPEG image format.
		/// </summary>
		Jpeg,
		/// <summary>
		/// Specifies the memory bitmap format.
		/// </summary>
		MemoryBmp,
		/// <summary>
		/// Specifies the W3C Portable Network Graphics (PNG) image format.
		/// </summary>
		Png,
		/// <summary>
		/// Specifies the tag image file format (TIFF).
		/// </summary>
		Tiff,
		/// <summary>
		/// Specifies the Windows metafile format, which includes both Windows metafile format (WMF) and Aldus placeable
		/// metafile format.
		/// </summary>
		Wmf,
	}

	/// <summary>
	/// Specifies the format of the color data for each pixel in the image.
	/// </summary>
	public enum PixelFormat
	{
		/// <summary>
		///  Reserved.
		/// </summary>
		Alpha = 262144,
		/// <summary>
		///  Specifies the maximum width of an indexed pixel index in bits.
		/// </summary>
		Max = 15,
		/// <summary>
		///  Specifies that the format is undefined.
		/// </summary>
		Undefined = 0,
		/// <summary>
		///  Reserved.
		/// </summary>
		DontCare = 0,
		/// <summary>
		///  Reserved.
		/// </summary>
		Indexed = 65536,
		/// <summary>
		///  Reserved.
		/// </summary>
		Gdi = 131072,
		/// <summary>
		///  Specifies 16 bits per pixel; 5 bits each for the red, green, and blue components.
		/// </summary>
		Format16bppRgb555 = 135173,
		/// <summary>
		///  Specifies 16 bits per pixel; 5 bits for red, 6 bits for green, and 5 bits for blue.
		/// </summary>
		Format16bppRgb565 = 135174,
		/// <summary>
		///  Specifies 24 bits per pixel; 8 bits each for the red, green, and blue components.
		/// </summary>
		Format24bppRgb = 137224,
		/// <summary>
		///  Specifies 32 bits per pixel; 8 bits each for the red, green, and blue components.
		/// </summary>
		Format32bppRgb = 139273,
		/// <summary>
		///  Specifies 1 bit per pixel with indexed color.
		/// </summary>
		Format1bppIndexed = 196865,
		/// <summary>
		///  Specifies 4 bits per pixel with indexed color.
		/// </summary>
		Format4bppIndexed = 197634,
		/// <summary>
		///  Specifies 8 bits per pixel with indexed color.
		/// </summary>
		Format8bppIndexed = 198659,
		/// <summary>
		///  Specifies 16 bits per pixel; 1 bit for alpha and 5 bits each for the red, green, and blue components.
		/// </summary>
		Format16bppArgb1555 = 397319,
		/// <summary>
		/// Specifies that the format is 16 bits per pixel of grayscale.
		/// The value of 16bppGrayScale is 1052676.
		/// </summary>
		Format16bppGrayScale = 1052676,
		/// <summary>
		///  Reserved.
		/// </summary>
		Extended = 1048576,
		/// <summary>
		///  Specifies that the format is 64 bits per pixel; 16 bits each are used for the alpha, red, green, 
		/// and blue components. The byte order is alpha, red, green, blue. The value of Format64bppArgb is 3424269.
		/// </summary>
		Format64bppArgb = 3424269,
		/// <summary>
		///  Specifies that the format is 64 bits per pixel; 16 bits each are used for the pre-multiplied alpha, 
		/// red, green, and blue components. The byte order is Alpha, red, green, blue. The value of Format64bppPArgb 
		/// is 1851406.
		/// </summary>
		Format64bppPArgb = 1851406,
		/// <summary>
		///  Reserved.
		/// </summary>
		PAlpha = 524288,
		/// <summary>
		///  Specifies that the format is 32 bits per pixel; 8 bits each are used for the alpha, red, green, and blue 
		/// components. The byte order is BGRA (blue, green, red, alpha). The value of Format32bppArgb is 2498570.
		/// </summary>
		Format32bppArgb = 2498570,
		/// <summary>
		///  Specifies that the format is 32 bits per pixel; 8 bits each are used for the pre-multiplied alpha, red, 
		/// green, and blue components.
		/// </summary>
		Format32bppPArgb = 925707,
		/// <summary>
		///  Specifies that the format is 48 bits per pixel; 16 bits each are used for the red, green, and blue components. 
		/// The value of the Format48bppRgb is 1060876.
		/// </summary>
		Format48bppRgb = 1060876,
		/// <summary>
		///  Reserved.
		/// </summary>
		Canonical = 2097152
	}

	/// <summary>
	/// Encapsulates a graphics engine.
	/// </summary>
	public interface IGraphicsEngine
	{
		/// <summary>
		/// Saves this Image to the specified stream in the specified format.
		/// </summary>
		/// <param name="image">
		/// The image to be saved.
		/// </param>
		/// <param name="stream">
		/// The stream where the Image will be saved.
		/// </param>
		/// <param name="format">
		/// The ImageFormat for this Image.
		/// </param>
		void Save(Image image, Stream stream, ImageFormat format);

		/// <summary>
		/// Saves this Image to the specified stream in the specified format with the specified size.
		/// </summary>
		/// <param name="image">
		/// The image to be saved.
		/// </param>
		/// <param name="stream">
		/// The stream where the Image will be saved.
		/// </param>
		/// <param name="format">
		/// The ImageFormat for this Image.
		/// </param>
		/// <param name="width">
		/// Specifies the width of the saved image.
		/// </param>
		/// <param name="height">
		/// Specifies the height of the saved image.
		/// </param>
		void Save(Image image, Stream stream, ImageFormat format, int width, int height);

		/// <summary>
		/// Saves this Image to the specified file or stream in the specified format.
		/// </summary>
		/// <param name="image">
		/// The image to be saved.
		/// </param>
		/// <param name="path">
		/// A string that contains the name of the file to which to save this Image.
		/// </param>
		/// <param name="format">
		/// The ImageFormat for this Image.
		/// </param>
		void Save(Image image, string path, ImageFormat format);

		/// <summary>
		/// Saves this Image to the specified file or stream in the specified format.
		/// </summary>
		/// <param name="image">
		/// The image to be saved.
		/// </param>
		/// <param name="path">
		/// A string that contains the name of the file to which to save this Image.
		/// </param>
		/// <param name="format">
		/// The ImageFormat for this Image.
		/// </param>
		/// <param name="width">
		/// Specifies the width of the saved image.
		/// </param>
		/// <param name="height">
		/// Specifies the height of the saved image.
		/// </param>
		void Save(Image image, string path, ImageFormat format, int width, int height);

		/// <summary>
		/// Creates an Image from the specified data stream.
		/// </summary>
		/// <param name="stream">
		/// The data stream used to load the image.
		/// </param>
		Image FromStream(Stream stream);

		/// <summary>
		/// Creates an Image from the specified file.
		/// </summary>
		/// <param name="path">
		/// A string that contains the name of the file from which to create the Image.
		/// </param>
		Image FromFile(string path);

		/// <summary>
		/// Combines two images.
		/// </summary>
		/// <param name="img1">The first image to add to the second.</param>
		/// <param name="img2">The second image, which is superimposed on the first image.</param>
		/// <param name="img2X">X-coordinate.</param>
		/// <param name="img2Y">Y-coordinate.</param>
		/// <param name="img2Width">Width.</param>
		/// <param name="img2Height">Height.</param>
		/// <returns>The combined images.</returns>
		Image Combine(Image img1, Image img2, float img2X, float img2Y, float img2Width, float img2Height);

		/// <summary>
		/// Creates a 8-bit grayscale image from a 32-bit color image.
		/// </summary>
		/// <param name="colorImage">The image to convert.</param>
		/// <returns>An 8-bit grayscale image.</returns>
		Image8BitGrayscale ToGrayscale(Image32BitColor colorImage);

		/// <summary>
		/// Writes an image combined with a graphic overlay to the specified stream in the specified format.
		/// </summary>
		/// <param name="image">The image to flatten.</param>
		/// <param name="overlay">
		/// The graphic overlay to flatten. The graphic overlay position and size are relative to the unscaled image.
		/// </param>
		/// <param name="stream">A stream where the flattened image will be saved.</param>
		/// <param name="format">The format for the flattened image.</param>
		/// <param name="width">Specifies the width of the flattened image.</param>
		/// <param name="height">Specifies the height of the flattened image.</param>
		void Flatten(Image image, GraphicOverlay overlay, Stream stream, ImageFormat format, int width, int height);

		/// <summary>
		/// Writes an image combined with a graphic overlay to the specified stream in the specified format.
		/// </summary>
		/// <param name="image">The image to flatten.</param>
		/// <param name="overlay">
		/// The graphic overlay to flatten. The graphic overlay position and size are relative to the unscaled image.
		/// </param>
		/// <param name="path">The file receiving the flattened image.</param>
		/// <param name="format">The format for the flattened image.</param>
		/// <param name="width">Specifies the width of the flattened image.</param>
		/// <param name="height">Specifies the height of the flattened image.</param>
		void Flatten(Image image, GraphicOverlay overlay, string path, ImageFormat format, int width, int height);

		/// <summary>
		/// Returns a copy of the image cropped.
		/// </summary>
		/// <param name="image">The image to be cropped.</param>
		/// <param name="x">Upper-left corner of the cropping.</param>
		/// <param name="y">Upper-left corner of the cropping.</param>
		/// <param name="width">Width of the cropping.</param>
		/// <param name="height">Height of the cropping.</param>
		/// <returns>The cropped image.</returns>
		Image Crop(Image image, int x, int y, int width, int height);

		/// <summary>
		/// Returns a copy of the graphic overlay cropped.
		/// </summary>
		/// <param name="overlay">The graphic overlay to be cropped.</param>
		/// <param name="x">Upper-left corner of the cropping. The x and y coordinates are relative to the upper-left corner of the overlay.</param>
		/// <param name="y">Upper-left corner of the cropping. The x and y coordinates are relative to the upper-left corner of the overlay.</param>
		/// <param name="width">Width of the cropping.</param>
		/// <param name="height">Height of the cropping.</param>
		/// <returns>The cropped graphic overlay.</returns>
		GraphicOverlay Crop(GraphicOverlay overlay, int x, int y, int width, int height);
	}
}
