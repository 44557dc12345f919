// Stand-in for the 7-Zip LZMA SDK's CoderPropID, which no registry serves under this name.
// The LZMA work itself is handed to SharpCompress (see Encoder.cs and Decoder.cs beside this file).
namespace SevenZip
{
    /// <summary>
    /// The coder properties that IO.Compression names when it sets up an encoder.
    /// </summary>
    public enum CoderPropID
    {
        DictionarySize,
        PosStateBits,
        LitContextBits,
        LitPosBits,
        Algorithm,
        NumFastBytes,
        MatchFinder,
        EndMarker
    }
}
