// Replacement for the 7-Zip LZMA coder plug-in, as FSaveFile uses it: hands on to System.IO.Compression's
// Deflate. The bytes round-trip through Encoder and Decoder, but they are Deflate, not LZMA.
using System;
using System.IO;
using System.IO.Compression;

namespace SevenZip
{
	// Receives progress while coding (the game passes null).
	public interface ICodeProgress
	{
	}
}

namespace SevenZip.Compression.LZMA
{
	public class Encoder
	{
		// The 5 property bytes at the head of a coded stream: a format mark, then 4 reserved bytes.
		internal static readonly byte[] Properties = { (byte)'D', 0, 0, 0, 0 };

		public void WriteCoderProperties(Stream outStream)
		{
			outStream.Write(Properties, 0, Properties.Length);
		}

		// Compresses inStream from its position to its end (inSize and outSize: -1, unknown).
		public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
		{
			using (DeflateStream deflate = new DeflateStream(outStream, CompressionLevel.Optimal, true))
			{
				inStream.CopyTo(deflate);
			}
		}
	}

	public class Decoder
	{
		public void SetDecoderProperties(byte[] properties)
		{
			if (properties == null || properties.Length < 5 || properties[0] != Encoder.Properties[0])
				throw new ArgumentException("Not a stream written by this coder.");
		}

		// Writes outSize decompressed bytes to outStream; throws if the data ends before them or is corrupt.
		public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
		{
			using (DeflateStream inflate = new DeflateStream(inStream, CompressionMode.Decompress, true))
			{
				byte[] buffer = new byte[81920];
				long left = outSize;
				while (left > 0)
				{
					int n = inflate.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
					if (n <= 0) throw new InvalidDataException("The coded data ends early.");
					outStream.Write(buffer, 0, n);
					left -= n;
				}
			}
		}
	}
}
