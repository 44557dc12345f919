/*
 * Declares two internal exceptions carrying fixed messages, plus three interfaces for handling
 * coder settings: property IDs given with an array of values, a raw byte array, or settings
 * written out to a stream.
 */
using System;
using System.IO;

namespace SevenZip
{
    internal class DataErrorException : ApplicationException
    {
        public DataErrorException() : base("Data Error") {}
    };

    internal class InvalidParamException : ApplicationException
    {
        public InvalidParamException() : base("Invalid Parameter") {}
    };


    [CLSCompliant(false)]
    public interface ISetCoderProperties
	{
		void SetCoderProperties(CoderPropID[] propIDs, object[] properties);
    }


    public interface IWriteCoderProperties
	{
		void WriteCoderProperties(System.IO.Stream outStream);
	}


    public interface ISetDecoderProperties
	{
		void SetDecoderProperties(byte[] properties);
    }
}
