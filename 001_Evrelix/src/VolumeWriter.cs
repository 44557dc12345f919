/*
 * Writes a Kymera volume as one XML document that is streamed to a file. The constructor opens the
 * file and writes the root element, the raw configuration and an open Resources element. Each
 * AddNextRawResource or AddNextResource call then appends one Resource element, recording the
 * content's file offset, hash and length on the ResourceInfo before that info is serialized after
 * the content. Close ends the open elements and releases the file, so every add must come before
 * it.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using static Evrelix.Conversion;
using Evrelix.Security;
using static Evrelix.Security.Encryption;
using static Evrelix.Security.Hashes;

namespace Evrelix
{
    partial class IO
    {
        partial class Storage
        {
            partial class Kymera
            {
                #region Classes (1)

                /// <summary>
                /// Constructs a Kymera volume that can be further embellished if necessary with additional resources, 
                /// Once the object is closed it cannot be added to again.
                /// </summary>
                public sealed partial class VolumeWriter
                {
                    #region Variables (2)

                    // Private Variables
                    private string _filename = string.Empty;
                    /// <summary>
                    /// These settings are filled in by the constructor before the XML writer is
                    /// created; Close sets the field to null.
                    /// </summary>
                    private XmlWriterSettings _writerSettings = new XmlWriterSettings();

                    // Public Variables

                    #endregion Variables

                    #region Constructors (2)

                    // Public Constructors

                    /// <summary>
                    /// Volume file writer constructor.
                    /// </summary>
                    /// <param name="filename">Filename</param>
                    /// <param name="config">Kymera configuration file</param>
                    /// <param name="schemes">File schemes</param>
                    /// <param name="id">Volume Id</param>
                    /// <param name="culture">Culture</param>
                    public VolumeWriter(string filename, string config, VolumeSchemes schemes, FSCID id, string culture)
                    {
                        // Arguments
                        if (string.IsNullOrEmpty(filename))
                            throw new ArgumentException("filename is null or empty.");
                        if (string.IsNullOrEmpty(config))
                            throw new ArgumentException("config is null or empty.");
                        if (schemes == null)
                            throw new ArgumentNullException("schemes");
                        if (id == null)
                            throw new ArgumentNullException("id");
                        if (string.IsNullOrEmpty(culture))
                            throw new ArgumentException("culture is null or empty.");

                        // The schemes object supplies the hash scheme for GetHash and the
                        // compression, encryption and binary-encoding schemes used by
                        // AddNextResource.
                        _schemes = schemes;
                        // A separate FSCID instance is built from the caller's id's string form.
                        // Its byte form and 128-bit hash later key the hashes and the encryption.
                        _id = new FSCID(id.ToString());
                        _filename = filename;

                        // An existing file is deleted before the try block, so a failure here
                        // reaches the caller as is and is not wrapped in the IOException below.
                        if (File.Exists(_filename))
                            File.Delete(_filename);

                        try
                        {
                            _fileStream = new System.IO.FileStream(_filename, FileMode.Create, FileAccess.ReadWrite);

                            // Document conformance allows only one root element, and the XML
                            // declaration is written in UTF-8.
                            _writerSettings.ConformanceLevel = ConformanceLevel.Document;
                            _writerSettings.Encoding = System.Text.Encoding.UTF8;
                            _writerSettings.OmitXmlDeclaration = false;

                            _writer = System.Xml.XmlWriter.Create(_fileStream, _writerSettings);
                            _writer.WriteStartDocument();

                            _writer.WriteStartElement("KymeraVolume", "http://www.vendor.example/Evrelix/KymeraVolume");
                            // The reserved xml prefix needs no namespace argument, so null is
                            // passed and the writer binds the standard one.
                            _writer.WriteAttributeString("xml", "lang", null, culture);

                            // WriteRaw does no escaping, so the config text must already be
                            // well-formed XML, or the volume file will not parse.
                            _writer.WriteRaw(config);

                            // Resources and KymeraVolume stay open while resources are added;
                            // Close writes both end tags.
                            _writer.WriteStartElement("Resources");
                        }
                        catch (Exception ex)
                        {
                            // Any failure while creating or starting the document is reported as
                            // an IOException naming the file, with the failure as its inner exception.
                            throw new IOException("Unable to create output file '" + _filename + "'.", ex);
                        }
                    }

                    // Private Constructors

                    #endregion Constructors

                    #region Destructors (1)

                    /// <summary>
                    /// Finalizer.
                    /// </summary>
                    ~VolumeWriter()
                    {
                        // Only the id and schemes references are dropped here; the file stream and
                        // XML writer are released by Close alone.
                        _id = null;
                        _schemes = null;
                    }

                    #endregion Destructors

                    #region Methods (3)

                    // Public Methods (3) 

                    /// <summary>
                    /// Adds a resource to the volume without compression or encryption.
                    /// </summary>
                    /// <param name="resource">Resource information</param>
                    /// <param name="content">Resource content</param>
                    public void AddNextRawResource(ResourceInfo resource, byte[] content)
                    {
                        if (resource == null)
                            throw new ArgumentNullException("resource");

                        if (content == null)
                            throw new ArgumentNullException("content");

                        // Each resource becomes a Resource element with a kiri attribute, then a
                        // Content element, then the serialized ResourceInfo.
                        _writer.WriteStartElement("Resource");

                        _writer.WriteAttributeString("kiri", resource.Kiri);

                        _writer.WriteStartElement("Content");
                        // Flushing pushes the buffered XML into the file stream so its Position
                        // covers everything written so far.
                        _writer.Flush();

                        // The start tag's closing '>' has not been written yet, because the writer
                        // adds it only when content follows. The +1 steps over that single byte so
                        // Offset points at the first content byte.
                        resource.Offset = _fileStream.Position + 1;

                        // The bytes are decoded as UTF-8 text and later written unescaped. They
                        // must therefore be valid UTF-8 and must not break the XML.
                        var binaryContent = Encoding.UTF8.GetString(content);

                        content = null;

                        // The hash is taken over the text re-encoded as UTF-8, not over the
                        // caller's original byte array.
                        resource.IntegrityHash = GetHash(binaryContent);
             
                        // ProcessedLength counts characters, so it matches the byte span in the
                        // file only for ASCII text. For example, "é" counts as 1 here but takes 2
                        // bytes in UTF-8.
                        resource.ProcessedLength = binaryContent.Length;

                        _writer.WriteRaw(binaryContent);

                        binaryContent = null;

                        _writer.WriteEndElement();

                        // Offset, IntegrityHash and ProcessedLength are all set above, so the
                        // serialized info written after Content carries them.
                        _writer.WriteRaw(resource.Serialize());

                        _writer.WriteEndElement();
                    }

                    /// <summary>
                    /// Adds (Compresses and/or Encrypts) a resource to the volume
                    /// </summary>
                    /// <param name="resource">Resource information</param>
                    /// <param name="content">Resource content</param>
                    public void AddNextResource(ResourceInfo resource, byte[] content)
                    {
                        if (resource == null)
                            throw new ArgumentNullException("resource");

                        if (content == null)
                            throw new ArgumentNullException("content");

                        _writer.WriteStartElement("Resource");

                        _writer.WriteAttributeString("kiri", resource.Kiri);

                        _writer.WriteStartElement("Content");
                        _writer.Flush();

                        resource.Offset = _fileStream.Position + 1;

                        // Unlike the raw path, empty content makes ProcessContent throw
                        // ArgumentException. Its output is Base16 or Base64 ASCII, so the length
                        // equals the byte count in the file.
                        var binaryContent = ProcessContent(resource, content, _id, _schemes.CompressionScheme, _schemes.EncryptionScheme, _schemes.BinaryEncoding);

                        content = null;

                        resource.IntegrityHash = GetHash(binaryContent);

                        resource.ProcessedLength = binaryContent.Length;

                        _writer.WriteRaw(binaryContent);

                        binaryContent = null;

                        _writer.WriteEndElement();

                        _writer.WriteRaw(resource.Serialize());

                        _writer.WriteEndElement();
                    }

                    /// <summary>
                    /// Hashes the text with the volume's hash scheme; the keyed schemes use the volume id's 128-bit hash.
                    /// </summary>
                    private byte[] GetHash(string text)
                    {
                        byte[] data = Encoding.UTF8.GetBytes(text);

                        // CRC32 is unkeyed, while MD5 and Sha512 are keyed with the id's 128-bit
                        // hash. Any other scheme value falls through to keyed Sha256.
                        switch (_schemes.HashScheme)
                        {
                            case HashScheme.CRC32: return CRC32.GetHash(data);
                            case HashScheme.MD5: return MD5.GetHash(data, _id.GetHash128());
                            case HashScheme.Sha512: return Sha512.GetHash(data, _id.GetHash128());
                            default: return Sha256.GetHash(data, _id.GetHash128());
                        }
                    }

                    /// <summary>
                    /// Closes the Kymera volume writer.
                    /// </summary>
                    public void Close()
                    {
                        // The first call closes Resources and the second closes KymeraVolume; this
                        // order matches the constructor's open elements.
                        _writer.WriteEndElement();
                        _writer.WriteEndElement();
                        _writer.Flush();
                        // With the writer set to null, any later add or a second Close throws
                        // NullReferenceException.
                        _writer = null;
                        _writerSettings = null;

                        // The XML writer is flushed first so its buffered output reaches the
                        // stream before the stream is flushed and closed.
                        _fileStream.Flush();

                        if (_fileStream != null)
                        {
                            _fileStream.Close();
                            _fileStream.Dispose();
                            _fileStream = null;
                        }                        
                    }

                    // Private Methods (1) 

                    private string ProcessContent(ResourceInfo resource
                                                , byte[] content
                                                , FSCID volumeID
                                                , Compression.CompressionScheme compressionScheme
                                                , EncryptionScheme encryptionScheme
                                                , ResourceBinaryEncoding binaryEncoding)
                    {
                        // Arguments
                        if (resource == null)
                            throw new ArgumentNullException("resource");

                        if (content == null)
                            throw new ArgumentNullException("content");

                        if (content.Length == 0)
                            throw new ArgumentException("content empty");

                        if (volumeID == null)
                            throw new ArgumentNullException("id");

                        // Local variables and streams
                        MemoryStream origin = new MemoryStream(content);
                        // The four branches below need different combinations of options, so at
                        // most one of them writes to result. If a requested compression or
                        // encryption scheme is not Lzma or Aes256, no branch runs and result stays
                        // empty.
                        MemoryStream result = new MemoryStream();
                        // AES calls use the id's bytes as the first key argument and its 128-bit
                        // hash as the second.
                        origin.Seek(0, SeekOrigin.Begin);

                        // Passthrough
                        if (resource.CompressionOption == Compression.CompressionOption.NotCompressed && resource.EncryptionOption == EncryptionOption.NotEncrypted)
                            origin.WriteTo(result);

                        // Compression
                        if (resource.CompressionOption != Compression.CompressionOption.NotCompressed && resource.EncryptionOption == EncryptionOption.NotEncrypted && compressionScheme == Compression.CompressionScheme.Lzma)
                            Compression.Lzma.CompressMemoryStream(origin, result, resource.CompressionOption);
                        
                        // Encryption
                        if (resource.CompressionOption == Compression.CompressionOption.NotCompressed && resource.EncryptionOption == EncryptionOption.Encrypted && encryptionScheme == EncryptionScheme.Aes256)                        
                            Aes256.EncryptMemoryStream(origin, result, volumeID.ToByteArray(), volumeID.GetHash128());
                        
                        // Compression and Encryption
                        if (resource.CompressionOption != Compression.CompressionOption.NotCompressed && resource.EncryptionOption == EncryptionOption.Encrypted && encryptionScheme == EncryptionScheme.Aes256 && compressionScheme == Compression.CompressionScheme.Lzma)
                            Aes256.CompressAndEncryptMemoryStream(origin, result, volumeID.ToByteArray(), volumeID.GetHash128(),Compression.CompressionScheme.Lzma,resource.CompressionOption);

                        // Destination stream is zero bytes in length because an error occured during the encryption, moving on regardless using raw source bytes
                        if (result.Length == 0)
                            origin.WriteTo(result);

                        // The empty-result fallback above stores the unprocessed source bytes.
                        // This happens on failure and also for an option and scheme combination
                        // that no branch handles, such as compression requested with a scheme
                        // other than Lzma.
                        origin.Close();
                        origin.Dispose();

                        result.Flush();
                        // ToArray copies the whole buffer whatever the position, so the seek does
                        // not affect the output below.
                        result.Seek(0, SeekOrigin.Begin);
                        string output = string.Empty;

                        // Only Base16 and Base64 produce text. For any other encoding value,
                        // output stays empty.
                        if (binaryEncoding == ResourceBinaryEncoding.Base16)
                            output = Evrelix.Conversion.Base16.BytesToString(result.ToArray());

                        if (binaryEncoding == ResourceBinaryEncoding.Base64)
                            output = Convert.ToBase64String(result.ToArray());

                        return output;
                    }

                    #endregion Methods
                }

                #endregion Classes
            }
        }
    }
}
