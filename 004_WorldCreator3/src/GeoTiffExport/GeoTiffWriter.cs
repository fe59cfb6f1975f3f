/*
 * Writes a raster to a TIFF file one row strip at a time and adds GeoTIFF tags that place it on a
 * map. OpenForWrite installs the tag registration as the tag extender, opens the file, and sets
 * the image layout and geo tags. It then returns a delegate that copies each row from native
 * memory into a reused buffer and writes that buffer as an encoded strip. Only one file can be
 * open per instance, so Close2 must run before the next OpenForWrite.
 */
using System;
using BitMiracle.LibTiff.Classic;
using WorldCreator3.Generating.Export;
using WorldCreator3.Util;
using Logger = WorldCreator3.Util.Logger;

namespace GeoTiffExport;

internal class GeoTiffWriter
{
	private static short[] geokeys = new short[32]
	{
		1, 1, 0, 7, 1024, 0, 1, 2, 1025, 0,
		1, 2, 2048, 0, 1, 4326, 2049, -30799, 7, 0,
		2054, 0, 1, 9102, 2057, -30800, 1, 1, 2059, -30800,
		1, 0
	};

	private static byte[] geoascii = new byte[8] { 87, 71, 83, 32, 56, 52, 124, 0 };

	private static double[] geoparams = new double[2] { 298.257223563, 6378137.0 };

	private Tiff tiff;

	/// <summary>
	/// Registers the five GeoTIFF tag numbers with fixed counts equal to the array lengths
	/// WriteTiffGeoInfo stores, so SetField accepts them.
	/// </summary>
	public static void RegisterGeoTiffTags(Tiff tif)
	{
		TiffFieldInfo[] array = new TiffFieldInfo[5]
		{
			new TiffFieldInfo((TiffTag)33922, 6, 6, TiffType.DOUBLE, 65, false, true, "ModelTiepointTag"),
			new TiffFieldInfo((TiffTag)33550, 3, 3, TiffType.DOUBLE, 65, false, true, "ModelPixelScaleTag"),
			new TiffFieldInfo((TiffTag)34735, 32, 32, TiffType.SHORT, 65, false, true, "GeoKeyDirectoryTag"),
			new TiffFieldInfo((TiffTag)34736, 2, 2, TiffType.DOUBLE, 65, false, true, "GeoDoubleParamsTag"),
			new TiffFieldInfo((TiffTag)34737, 1, 1, TiffType.ASCII, 65, false, true, "GeoASCIIParamsTag")
		};
		tif.MergeFieldInfo(array, array.Length);
	}

	/// <summary>
	/// A failed SetField is only logged, and the later tags are still tried; an exception is logged
	/// and ends the method. The tiepoint ties raster point (0,0,0) to model point (offsetX,
	/// offsetZ, 0), and the scale gives worldSize model units per pixel in X and Y.
	/// </summary>
	private static void WriteTiffGeoInfo(Tiff tif, float worldSize, float offsetX, float offsetZ)
	{
		try
		{
			if (!tif.SetField((TiffTag)34735, 32, GeoTiffWriter.geokeys))
			{
				Logger.Log("Failed setting geokeys", LogType.Error);
			}
			if (!tif.SetField((TiffTag)34736, 2, GeoTiffWriter.geoparams))
			{
				Logger.Log("Failed setting geoparams", LogType.Error);
			}
			if (!tif.SetField((TiffTag)34737, 1, GeoTiffWriter.geoascii))
			{
				Logger.Log("Failed setting geoascii", LogType.Error);
			}
			double[] array = new double[3] { worldSize, worldSize, 0.0 };
			double[] array2 = new double[6] { 0.0, 0.0, 0.0, offsetX, offsetZ, 0.0 };
			if (!tif.SetField((TiffTag)33550, 3, array))
			{
				Logger.Log("Failed setting scale", LogType.Error);
			}
			if (!tif.SetField((TiffTag)33922, 6, array2))
			{
				Logger.Log("Failed setting matrix", LogType.Error);
			}
		}
		catch (Exception e)
		{
			Logger.Log("Failed writing tif geo infos", e, LogType.Error);
		}
	}

	public void OpenForWrite(string path, TiffExportFormat format, int width, int height, int channels, Compression compression, out Action<int, IntPtr, int> write)
	{
		if (tiff != null)
		{
			Logger.Log("intialized tif", LogType.Error);
			write = delegate
			{
			};
			return;
		}
		// This must come before Tiff.Open so the GeoTIFF tags are known when WriteTiffGeoInfo sets
		// them.
		Tiff.SetTagExtender(RegisterGeoTiffTags);
		tiff = Tiff.Open(path, "wb");
		if (tiff == null)
		{
			Logger.Log("Failed opening tif for writing: " + path, LogType.Error);
			write = delegate
			{
			};
			return;
		}
		tiff.SetField(TiffTag.IMAGEWIDTH, width);
		tiff.SetField(TiffTag.IMAGELENGTH, height);
		if (format == TiffExportFormat.Int8)
		{
			tiff.SetField(TiffTag.SAMPLEFORMAT, 1);
			tiff.SetField(TiffTag.SAMPLESPERPIXEL, channels);
			tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
		}
		else if (format == TiffExportFormat.Int16)
		{
			tiff.SetField(TiffTag.SAMPLEFORMAT, 1);
			tiff.SetField(TiffTag.SAMPLESPERPIXEL, channels);
			tiff.SetField(TiffTag.BITSPERSAMPLE, 16);
		}
		else if (format == TiffExportFormat.Float32)
		{
			tiff.SetField(TiffTag.SAMPLEFORMAT, 3);
			tiff.SetField(TiffTag.SAMPLESPERPIXEL, channels);
			tiff.SetField(TiffTag.BITSPERSAMPLE, 32);
		}
		// With one row per strip, strip index i is the row number, and StripSize below is one
		// row's byte count; for example, width 256 with 4 channels of Int16 gives 256*4*2 = 2048
		// bytes.
		tiff.SetField(TiffTag.ROWSPERSTRIP, 1);
		tiff.SetField(TiffTag.ORIENTATION, Orientation.TOPLEFT);
		tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
		// Three or four channels are written as RGB, and any other count as grayscale.
		if (channels == 3 || channels == 4)
		{
			tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
		}
		else
		{
			tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
		}
		tiff.SetField(TiffTag.COMPRESSION, compression);
		// Scale 1 with no offset makes pixel coordinates equal model coordinates.
		WriteTiffGeoInfo(tiff, 1f, 0f, 0f);
		byte[] buffer = null;
		int length = 0;
		// The lambda captures buffer and length, which are assigned below once StripSize reflects
		// all the fields set above. Each call copies one full strip from ptr, so ptr must hold at
		// least that many bytes.
		write = delegate(int i, IntPtr ptr, int compressedLength)
		{
			System.Runtime.InteropServices.Marshal.Copy(ptr, buffer, 0, buffer.Length);
			tiff.WriteEncodedStrip(i, buffer, length);
		};
		buffer = new byte[tiff.StripSize()];
		length = buffer.Length;
	}

	/// <summary>
	/// Setting tiff back to null lets OpenForWrite run again on this instance.
	/// </summary>
	public void Close2()
	{
		tiff?.Close();
		tiff?.Dispose();
		tiff = null;
	}
}
