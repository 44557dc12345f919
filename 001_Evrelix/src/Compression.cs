using SevenZip;

namespace Evrelix
{
	public partial class IO
	{
		public partial class Compression
		{
			#region Enumerations

			/// <summary>
			/// This enumeration represents the ratio used for compression
			/// </summary>
			public enum CompressionOption : byte
			{
				/// <summary>
				/// No compression is used
				/// </summary>
				NotCompressed = 0,

				/// <summary>
				/// Super low compression ratio, fastest compression
				/// </summary>
				SuperFast = 4,

				/// <summary>
				/// Low compression ratio, fast compression
				/// </summary>
				Fast = 1,

				/// <summary>
				/// Normal compression ratio, normal compression
				/// WARNING: This is the recomended norm
				/// </summary>
				Normal = 3,

				/// <summary>
				/// High compression ratio, slow compression
				/// </summary>
				Maximum = 2,
			}

			/// <summary>
			/// This enumeration represents the supported compression algorithims
			/// </summary>
			public enum CompressionScheme : byte
			{
				/// <summary>
				/// No compression algorithim is used
				/// </summary>
				None = 0,

				/// <summary>
				/// Lempel-Ziv-Markov chain algorithm
				/// </summary>
				Lzma = 1,
			}

			#endregion
		}
	}
}
