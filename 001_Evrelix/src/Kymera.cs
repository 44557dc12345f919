#region Namespaces

using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

#endregion

namespace Evrelix
{
	public partial class IO
	{
		public partial class Storage
		{
			/// <summary>
			/// This class provides all utility methods for the Kymera resourse format
			/// </summary>
			public partial class Kymera
			{
				#region Methods

				/// <summary>
				/// This method converts a filename to a kiri.
				/// </summary>
				/// <param name="filename">Filename to convert</param>
				/// <returns>Kiri equivelant to filename</returns>
				public static string ConvertFilenameToKiri(string filename)
				{
					if(string.IsNullOrEmpty(filename))
					{
						throw new ArgumentException("filename is null or empty.");
					}

					// Backslashes become the kiri separator before doubled separators are
					// collapsed, so Windows-style input works too: "C:\dir\\file" becomes
					// "C:/dir//file" and then "C:/dir/file". Replace makes one left-to-right pass
					// over non-overlapping pairs.
					filename = filename.Replace('\\', '/').Replace("//", "/");

					// A name without a leading slash loses everything up to and including its
					// first slash, such as a drive prefix: "C:/dir/file" becomes "/dir/file". With
					// no slash at all IndexOf returns -1, so the whole name is kept and "file"
					// becomes "/file".
					if(!filename.StartsWith("/"))
					{
						filename = "/" + filename.Substring(filename.IndexOf('/') + 1);
					}

					StringBuilder builder = new StringBuilder();

					// Control characters (0 to 31) and DEL (127) are dropped. IsValidKiri and
					// IsValidAlias reject these same characters.
					foreach(char character in filename)
					{
						if(character > 31 && character != 127)
						{
							builder.Append(character);
						}
					}

					string kiri = builder.ToString();

					// This is the same set IsValidKiri treats as reserved at the start and end of
					// a segment.
					const string trimCharacters = "+-=&~,'().# ";

					if(trimCharacters.IndexOf(kiri[0]) >= 0)
					{
						kiri = kiri.Remove(0);
					}

					// Only one trailing character is removed, so "/dir/file.." becomes
					// "/dir/file.".
					if(trimCharacters.IndexOf(kiri[kiri.Length - 1]) >= 0)
					{
						kiri = kiri.Remove(kiri.Length - 1);
					}

					return kiri;
				}

				/// <summary>
				/// This method gets the current fodler for a kiri.
				/// </summary>
				/// <param name="kiri">Target kiri</param>
				/// <returns>Current folder for kiri</returns>
				public static string GetCurrentFolder(string kiri)
				{
					if(string.IsNullOrEmpty(kiri))
					{
						throw new ArgumentException("kiri null or empty.");
					}

					// The root is its own folder.
					if(kiri == "/")
					{
						return kiri;
					}

					// A trailing slash marks a folder kiri, and its last segment is returned. For
					// "/a/b/" the search starts before the trailing slash and finds index 2, so
					// the result is "b".
					if(kiri.EndsWith("/"))
					{
						int start = kiri.LastIndexOf('/', kiri.Length - 2);

						return kiri.Substring(start + 1, kiri.Length - start - 2);
					}

					// For a file kiri, the segment that holds the file is returned. In
					// "/a/b/c.txt" last is 4 and previous is 2, which gives "b".
					int last = kiri.LastIndexOf('/');

					if(last > 0)
					{
						int previous = kiri.LastIndexOf('/', last - 1);

						return kiri.Substring(previous + 1, last - previous - 1);
					}

					// last is 0 for a file directly under the root ("/c.txt") and -1 when there is
					// no slash. Both report the root.
					return "/";
				}

				/// <summary>
				/// This method gets the filename for a kiri.
				/// </summary>
				/// <param name="kiri">Target kiri</param>
				/// <returns>Filename portion of kiri</returns>
				public static string GetKiriFilename(string kiri)
				{
					if(string.IsNullOrEmpty(kiri))
					{
						throw new ArgumentException("kiri null or empty.");
					}

					// A folder kiri has no filename, so the result is empty.
					if(kiri.EndsWith("/"))
					{
						return string.Empty;
					}

					// "/a/b.txt" gives "b.txt". With no slash, LastIndexOf returns -1 and the
					// whole string comes back.
					return kiri.Substring(kiri.LastIndexOf('/') + 1);
				}

				/// <summary>
				/// This method gets the kiri path directory for a kiri.
				/// </summary>
				/// <param name="kiri">Target kiri</param>
				/// <returns>Kiri path directory</returns>
				public static string GetKiriPath(string kiri)
				{
					if(string.IsNullOrEmpty(kiri))
					{
						throw new ArgumentException("kiri null or empty.");
					}

					// A folder kiri is already its own path.
					if(kiri.EndsWith("/"))
					{
						return kiri;
					}

					// The trailing slash is kept, so "/a/b.txt" gives "/a/". A kiri with no slash
					// gives an empty string.
					return kiri.Substring(0, kiri.LastIndexOf('/') + 1);
				}

				/// <summary>
				/// This method gets the volume information for a file.
				/// </summary>
				/// <param name="filename">Kymera volume</param>
				/// <returns>Volume information</returns>
				public static VolumeInfo GetVolumeInfo(string filename)
				{
					if(string.IsNullOrEmpty(filename))
					{
						throw new ArgumentException("filename is null or empty.");
					}

					if(!File.Exists(filename))
					{
						throw new FileNotFoundException("'" + filename + "' not found.");
					}

					FileStream stream = null;
					// GetFileType opens and closes the file itself, so it runs before this method
					// opens its own stream. A file of unknown type gives null without being opened
					// here.
					FileTypeResult fileType = GetFileType(filename);

					if(fileType == FileTypeResult.Unknown)
					{
						return null;
					}

					VolumeInfo info = new VolumeInfo();

					try
					{
						stream = new FileStream(filename, FileMode.Open, FileAccess.Read);

						// The packed header is read in the order PackVolume writes it: magic
						// number, one length byte, the UTF-8 library name, four Int32 version
						// parts, one scheme byte, then the FSCID bytes.
						if(fileType == FileTypeResult.PackedVolume)
						{
							// GetFileType has already checked the magic number, so here it is only
							// skipped.
							for(int i = 0; i < _KymeraMagicNumber.Length; i++)
							{
								stream.ReadByte();
							}

							// The name length is a single byte, so a library name is at most 255
							// UTF-8 bytes. At end of file ReadByte returns -1, which
							// Convert.ToByte rejects; the catch turns that into a null result.
							byte libraryLength = Convert.ToByte(stream.ReadByte());
							byte[] buffer = new byte[libraryLength];
							stream.Read(buffer, 0, libraryLength);
							info.Library = Encoding.UTF8.GetString(buffer);

							buffer = new byte[4];
							stream.Read(buffer, 0, 4);
							// BitConverter uses the platform byte order, the same as
							// BitConverter.GetBytes in PackVolume. Version fields therefore read
							// back as written only on a machine of the same endianness.
							int major = BitConverter.ToInt32(buffer, 0);
							stream.Read(buffer, 0, 4);
							int minor = BitConverter.ToInt32(buffer, 0);
							stream.Read(buffer, 0, 4);
							int build = BitConverter.ToInt32(buffer, 0);
							stream.Read(buffer, 0, 4);
							int revision = BitConverter.ToInt32(buffer, 0);
							info.LibraryVersion = new Version(major, minor, build, revision);

							info.PackingScheme = (IO.Compression.CompressionScheme)Convert.ToByte(stream.ReadByte());

							buffer = new byte[Security.FSCID.Length];
							stream.Read(buffer, 0, Security.FSCID.Length);
							info.ID = new Security.FSCID(buffer);
						}

						if(fileType == FileTypeResult.XmlVolume)
						{
							stream.Seek(0, SeekOrigin.Begin);
							XmlReader reader = XmlReader.Create(stream);

							bool hasSchemes = false;
							bool hasID = false;
							bool hasLibrary = false;

							// Reading stops once ID, Library and Schemes have all been seen. Any
							// element that is missing leaves the matching VolumeInfo property at
							// its default.
							while(reader.Read())
							{
								if(reader.Name == "ID")
								{
									info.ID = new Security.FSCID(reader.ReadString());
									hasID = true;
								}

								if(reader.Name == "Library")
								{
									// The version attribute must be present and well formed.
									// Otherwise the Version constructor throws and the catch makes
									// the whole result null.
									info.LibraryVersion = new Version(reader.GetAttribute("version"));
									info.Library = reader.ReadString();
									hasLibrary = true;
								}

								if(reader.Name == "Schemes")
								{
									// Lzma is passed as the fallback for a missing or unrecognized
									// compression attribute.
									info.PackingScheme = (IO.Compression.CompressionScheme)Conversion.TryParseEnumeration(
										typeof(IO.Compression.CompressionScheme), reader.GetAttribute("compression"),
										true, IO.Compression.CompressionScheme.Lzma);
									hasSchemes = true;
								}

								if(hasSchemes && hasID && hasLibrary)
								{
									break;
								}
							}
						}
					}
					catch
					{
						// Any read or parse failure is reported as null, the same result as an
						// unknown file type. PackVolume treats null as failure.
						info = null;
					}
					finally
					{
						if(stream != null)
						{
							stream.Close();
							stream = null;
						}
					}

					return info;
				}

				/// <summary>
				/// This method gets the type of a file.
				/// </summary>
				/// <param name="filename">Target file</param>
				/// <returns>File type</returns>
				public static FileTypeResult GetFileType(string filename)
				{
					if(string.IsNullOrEmpty(filename))
					{
						throw new ArgumentException("filename is null or empty.");
					}

					if(!File.Exists(filename))
					{
						throw new FileNotFoundException("'" + filename + "' not found.");
					}

					FileStream stream = null;
					FileTypeResult fileType = FileTypeResult.Unknown;

					try
					{
						stream = new FileStream(filename, FileMode.Open, FileAccess.Read);

						byte[] magicNumber = new byte[_KymeraMagicNumber.Length];
						stream.Read(magicNumber, 0, _KymeraMagicNumber.Length);

						// A packed volume is recognized by its leading magic number alone; the
						// rest of the header is not checked here.
						if(Collections.Equals(magicNumber, _KymeraMagicNumber))
						{
							fileType = FileTypeResult.PackedVolume;
						}

						// Anything else is read as XML from the start. The first element named
						// KymeraVolume anywhere in the document marks it as an XML volume. A
						// document without one is read to the end and stays Unknown.
						if(fileType == FileTypeResult.Unknown)
						{
							stream.Seek(0, SeekOrigin.Begin);
							XmlReader reader = XmlReader.Create(stream);

							while(reader.Read())
							{
								if(reader.Name == "KymeraVolume")
								{
									fileType = FileTypeResult.XmlVolume;
									break;
								}
							}
						}
					}
					catch
					{
						// Malformed XML and read errors give Unknown instead of an exception. Only
						// a null or empty name or a missing file throws.
						fileType = FileTypeResult.Unknown;
					}
					finally
					{
						if(stream != null)
						{
							stream.Close();
							stream = null;
						}
					}

					return fileType;
				}

				/// <summary>
				/// This method tests if an alias is valid.
				/// </summary>
				/// <param name="alias">Alias to test</param>
				/// <returns>Validity status</returns>
				public static bool IsValidAlias(string alias)
				{
					if(string.IsNullOrEmpty(alias))
					{
						throw new ArgumentException("alias is null or empty.");
					}

					// "@" alone is too short. The shortest valid alias is "@" plus one character,
					// such as "@a".
					if(alias.Length < 2)
					{
						return false;
					}

					foreach(char character in alias)
					{
						if(character <= 31 || character == 127)
						{
							return false;
						}
					}

					if(!alias.StartsWith("@"))
					{
						return false;
					}

					// The leading "@" must be the only one, so "@a@b" fails here.
					if(alias.LastIndexOf("@") != 0)
					{
						return false;
					}

					// A trailing space is rejected, but spaces elsewhere are allowed, so "@my
					// alias" passes.
					if(alias.EndsWith(" "))
					{
						return false;
					}

					return true;
				}

				/// <summary>
				/// This method tests if a kiri is valid.
				/// </summary>
				/// <param name="kiri">Kiri to test</param>
				/// <returns>Validity status</returns>
				public static bool IsValidKiri(string kiri)
				{
					// Valid examples: "/", "/a/b.txt", "/a/b/". Invalid: "a/b" (no leading slash),
					// "/a//b", "/a.b/c" (dot in a folder), "/a/b.c/" (dot in a trailing folder).
					if(string.IsNullOrEmpty(kiri))
					{
						throw new ArgumentException("kiri is null or empty.");
					}

					foreach(char character in kiri)
					{
						if(character <= 31 || character == 127)
						{
							return false;
						}
					}

					if(!kiri.StartsWith("/"))
					{
						return false;
					}

					if(kiri.Contains("//"))
					{
						return false;
					}

					// RemoveEmptyEntries drops the empty pieces before the leading slash and after
					// a trailing slash. So "/a/b/" splits into "a" and "b", and "/" gives no
					// segments at all. Empty pieces in between cannot occur because "//" was
					// rejected above.
					string[] segments = kiri.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

					const string reservedCharacters = "+-=&~,'().# ";

					for(int i = 0; i < segments.Length; i++)
					{
						string segment = segments[i];

						// Segments are never empty here, so indexing the first and last character
						// is safe. Because '.' is in the set, "/a/.cfg" and "/a/b." fail here.
						if(reservedCharacters.IndexOf(segment[0]) >= 0 ||
							reservedCharacters.IndexOf(segment[segment.Length - 1]) >= 0)
						{
							return false;
						}

						// Every segment but the last is a folder and may not contain a dot.
						if(segments.Length > 1 && i < segments.Length - 1 && segment.Contains("."))
						{
							return false;
						}

						// A trailing slash makes the last segment a folder too, so it may not
						// contain a dot either.
						if(kiri.EndsWith("/") && i == segments.Length - 1 && segment.Contains("."))
						{
							return false;
						}
					}

					return true;
				}

				/// <summary>
				/// This method packs a file.
				/// </summary>
				/// <param name="filename">File to pack</param>
				/// <param name="packingScheme">Pack scheme to use</param>
				/// <returns>Packing status</returns>
				public static bool PackVolume(string filename, IO.Compression.CompressionScheme packingScheme)
				{
					if(string.IsNullOrEmpty(filename))
					{
						throw new ArgumentException("filename is null or empty.");
					}

					FileTypeResult fileType = GetFileType(filename);

					if(fileType == FileTypeResult.Unknown)
					{
						return false;
					}

					// A volume that is already packed is left untouched and counts as success.
					// Asking for no compression also counts as success.
					if(fileType == FileTypeResult.PackedVolume)
					{
						return true;
					}

					if(packingScheme == IO.Compression.CompressionScheme.None)
					{
						return true;
					}

					// The volume ID is read from the XML before rewriting because the packed
					// header carries it.
					VolumeInfo info = GetVolumeInfo(filename);

					if(info == null)
					{
						return false;
					}

					bool result = false;
					FileStream outStream = null;
					FileStream inStream = null;

					try
					{
						inStream = new FileStream(filename, FileMode.Open, FileAccess.Read);
						// The packed copy is built in "<filename>.tmp", which is created or
						// truncated here. The finally block deletes that file whatever the
						// outcome.
						outStream = new FileStream(filename + ".tmp", FileMode.Create, FileAccess.Write);

						// This header must be written in exactly the order GetVolumeInfo and
						// UnpackVolume read it back.
						outStream.Write(_KymeraMagicNumber, 0, _KymeraMagicNumber.Length);

						byte[] buffer = Encoding.UTF8.GetBytes(_KymeraLibrary);
						// The library name length is stored in one byte, so Convert.ToByte throws
						// past 255 bytes and the method returns false. "Lib_Kymera" takes 10
						// bytes.
						outStream.WriteByte(Convert.ToByte(buffer.Length));
						outStream.Write(buffer, 0, buffer.Length);

						// The four Int32 parts make up the 16 bytes that UnpackVolume skips.
						buffer = BitConverter.GetBytes(_KymeraLibraryVersion.Major);
						outStream.Write(buffer, 0, buffer.Length);
						buffer = BitConverter.GetBytes(_KymeraLibraryVersion.Minor);
						outStream.Write(buffer, 0, buffer.Length);
						buffer = BitConverter.GetBytes(_KymeraLibraryVersion.Build);
						outStream.Write(buffer, 0, buffer.Length);
						buffer = BitConverter.GetBytes(_KymeraLibraryVersion.Revision);
						outStream.Write(buffer, 0, buffer.Length);

						outStream.WriteByte((byte)packingScheme);
						outStream.Write(info.ID.ToByteArray(), 0, Security.FSCID.Length);
						outStream.Flush();

						inStream.Seek(0, SeekOrigin.Begin);

						if(packingScheme == IO.Compression.CompressionScheme.Lzma)
						{
							// The XML data is always compressed with the Normal option.
							IO.Compression.Lzma.CompressFileStream(inStream, outStream, IO.Compression.CompressionOption.Normal);
						}

						// Both handles are released before the original is deleted and the packed
						// copy is renamed over it.
						inStream.Close();
						inStream = null;

						outStream.Flush();
						outStream.Close();
						outStream = null;

						File.Delete(filename);
						File.Move(filename + ".tmp", filename);

						result = true;
					}
					catch
					{
						result = false;
					}
					finally
					{
						if(inStream != null)
						{
							inStream.Close();
							inStream = null;
						}

						if(outStream != null)
						{
							outStream.Close();
							outStream = null;
						}

						// After a successful move the temporary file no longer exists. After a
						// failure it is removed here.
						if(File.Exists(filename + ".tmp"))
						{
							File.Delete(filename + ".tmp");
						}
					}

					return result;
				}

				/// <summary>
				/// This method unpacks a kymera volume.
				/// </summary>
				/// <param name="filename">Volume to unpack</param>
				/// <returns>Unpacking status</returns>
				public static bool UnpackVolume(string filename)
				{
					if(string.IsNullOrEmpty(filename))
					{
						throw new ArgumentException("filename is null or empty.");
					}

					FileTypeResult fileType = GetFileType(filename);

					if(fileType == FileTypeResult.Unknown)
					{
						return false;
					}

					// An XML volume is already unpacked and counts as success.
					if(fileType == FileTypeResult.XmlVolume)
					{
						return true;
					}

					bool result = false;
					FileStream stream = null;

					try
					{
						stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);

						// The stream starts at 0, so this skips the magic number.
						stream.Seek(_KymeraMagicNumber.Length, SeekOrigin.Current);

						byte libraryLength = Convert.ToByte(stream.ReadByte());
						stream.Seek(libraryLength, SeekOrigin.Current);

						// Skips the four Int32 version parts written by PackVolume.
						stream.Seek(16, SeekOrigin.Current);

						IO.Compression.CompressionScheme packingScheme =
							(IO.Compression.CompressionScheme)Convert.ToByte(stream.ReadByte());

						stream.Seek(Security.FSCID.Length, SeekOrigin.Current);

						// Compressed data starts right after the header. For a volume packed under
						// "Lib_Kymera" that is 6 + 1 + 10 + 16 + 1 = 34 bytes plus FSCID.Length.
						long offset = stream.Position;

						// The stream is closed first because DecompressFile works on the file by
						// name and writes "<filename>.tmp".
						stream.Close();
						stream = null;

						if(packingScheme == IO.Compression.CompressionScheme.Lzma)
						{
							IO.Compression.Lzma.DecompressFile(filename, filename + ".tmp", offset);
						}

						File.Delete(filename);
						File.Move(filename + ".tmp", filename);

						result = true;
					}
					catch
					{
						result = false;
					}
					finally
					{
						if(stream != null)
						{
							stream.Close();
							stream = null;
						}

						// Removes the temporary file if it is still there after a failure.
						if(File.Exists(filename + ".tmp"))
						{
							File.Delete(filename + ".tmp");
						}
					}

					return result;
				}

				#endregion

				#region Resource Aliases

				/// <summary>
				/// Resource aliases collection
				/// </summary>
				public sealed class ResourceAliases : Collections.AttributesList
				{
					#region Static Members

					/// <summary>
					/// Get/Set a resource alias value
					/// </summary>
					public override string this[string alias]
					{
						#region Get

						get
						{
							// A missing alias and an alias mapped to an empty string both read as
							// empty, rather than throwing.
							if(!base.Contains(alias) || base[alias] == string.Empty)
							{
								return string.Empty;
							}

							return base[alias];
						}

						#endregion

						#region Set

						set
						{
							// Assigning to an existing alias replaces its kiri; otherwise the
							// alias is added. Empty names and empty kiris are rejected in both
							// cases.
							if(string.IsNullOrEmpty(alias))
							{
								throw new ArgumentException("alias is required.");
							}

							if(string.IsNullOrEmpty(value))
							{
								throw new ArgumentException("resource kiri is required.");
							}

							if(this.Contains(alias))
							{
								base[alias] = value;
							}
							else
							{
								this.Add(alias, value);
							}
						}

						#endregion
					}

					#endregion

					#region Methods

					/// <summary>
					/// This method adds a new alias to the collection.
					/// </summary>
					/// <param name="alias">Resourse alias</param>
					/// <param name="kiri">Resourse kiri</param>
					public override void Add(string alias, string kiri)
					{
						if(string.IsNullOrEmpty(alias))
						{
							throw new ArgumentException("alias is null or empty.");
						}

						if(string.IsNullOrEmpty(kiri))
						{
							throw new ArgumentException("kiri is null or empty.");
						}

						base.Add(alias, kiri);
					}

					/// <summary>
					/// This method determines if the collection contains the specificed alias.
					/// </summary>
					/// <param name="alias">Target alias</param>
					/// <returns>Value of contains test</returns>
					public override bool Contains(string alias)
					{
						if(string.IsNullOrEmpty(alias))
						{
							throw new ArgumentException("alias is null or empty.");
						}

						return base.Contains(alias);
					}

					/// <summary>
					/// This method determeines if the collectio contains the specified kiri.
					/// </summary>
					/// <param name="kiri">Target kiri</param>
					/// <returns>Value of contains test</returns>
					public bool ContainsKiri(string kiri)
					{
						if(string.IsNullOrEmpty(kiri))
						{
							throw new ArgumentException("kiri is null or empty.");
						}

						// This looks up by value, so it tests whether any alias points at this
						// kiri.
						return this.ContainsValue(kiri);
					}

					/// <summary>
					/// This method deserializes XML data into the collection.
					/// </summary>
					/// <param name="xmlData">XML data to deserialize</param>
					public void Deserialize(string xmlData)
					{
						if(string.IsNullOrEmpty(xmlData))
						{
							throw new ArgumentException("xmlData is null or empty.");
						}

						using(StringReader stringReader = new StringReader(xmlData))
						{
							XmlReader reader = XmlReader.Create(stringReader);

							// It uses the same element and attribute names as Serialize, so output
							// from one is accepted by the other.
							this.Deserialize(reader, "Aliases", "Alias", "name");
						}
					}

					/// <summary>
					/// This method gets a string array of all alaises in the collection.
					/// </summary>
					/// <returns>String array of all alaises in the collection</returns>
					public string[] GetAliases()
					{
						return this.GetKeys(true);
					}

					/// <summary>
					/// This method removes an item from the collection.
					/// </summary>
					/// <param name="alias">Target alias</param>
					/// <returns>Removal status</returns>
					public override bool Remove(string alias)
					{
						if(string.IsNullOrEmpty(alias))
						{
							throw new ArgumentException("alias is null or empty.");
						}

						return base.Remove(alias);
					}

					/// <summary>
					/// This method removes a kiri from the collection.
					/// </summary>
					/// <param name="kiri">Target kiri</param>
					/// <returns>Removal status</returns>
					public bool RemoveKiri(string kiri)
					{
						if(string.IsNullOrEmpty(kiri))
						{
							throw new ArgumentException("kiri is null or empty.");
						}

						return base.RemoveValue(kiri);
					}

					/// <summary>
					/// This method serializes the collection into a XML fragment.
					/// </summary>
					/// <returns>Serialized XML</returns>
					public string Serialize()
					{
						XmlWriterSettings settings = new XmlWriterSettings();
						// Fragment conformance lets the writer produce a fragment with no XML
						// declaration.
						settings.ConformanceLevel = ConformanceLevel.Fragment;
						StringBuilder builder = new StringBuilder();
						XmlWriter writer = XmlWriter.Create(builder, settings);

						base.Serialize(writer, "Aliases", "Alias", "name");

						// The writer buffers output, so it must be flushed before the builder is
						// read.
						writer.Flush();

						return builder.ToString();
					}

					/// <summary>
					/// This method serializes the collection into a XML fragment.
					/// </summary>
					/// <param name="writer">XML writer</param>
					/// <param name="parentName">Parent element name</param>
					/// <param name="elementName">Array element name</param>
					/// <param name="attributeName">Array element attribute name</param>
					public override void Serialize(XmlWriter writer, string parentName, string elementName, string attributeName)
					{
						base.Serialize(writer, parentName, elementName, attributeName);
					}

					/// <summary>
					/// This method gets a string array of all the key/value pairs in the collection.
					/// </summary>
					/// <param name="seperator">Seperator to use between key/value pairs</param>
					/// <returns>String array of all the key/value pairs in the collection</returns>
					public override string[] ToStrings(string seperator)
					{
						return base.ToStrings(seperator);
					}

					/// <summary>
					/// This method attempts to return an alias for the specified kiri.
					/// </summary>
					/// <param name="kiri">Target kiri</param>
					/// <returns>Alias for kiri</returns>
					public string TryGetAlias(string kiri)
					{
						return this.TryGetKey(kiri);
					}

					#endregion
				}

				#endregion

				#region Resource Information

				/// <summary>
				/// This class represents the information uniquely to a resource in a resource volume.
				/// </summary>
                public sealed class ResourceInfo
                {
                    #region Public Members

                    /// <summary>
                    /// Indicates the type of compression used on a resource
                    /// </summary>
                    public IO.Compression.CompressionOption CompressionOption
                    {
                        get { return this._compressionOption; }
                        set { this._compressionOption = value; }
                    }

                    /// <summary>
                    /// Indicates the time the resource was created
                    /// </summary>
                    public DateTime CreationTime
                    {
                        get { return this._creationTime; }
                        internal set { this._creationTime = value; }
                    }

                    /// <summary>
                    /// Indicates the culture settings for a resource
                    /// </summary>
                    public string Culture
                    {
                        get { return this._culture; }
                        set { this._culture = value; }
                    }

                    /// <summary>
                    /// Indicates the type of encryption used on a resource
                    /// </summary>
                    public Security.Encryption.EncryptionOption EncryptionOption
                    {
                        get { return this._encryptionOption; }
                        set { this._encryptionOption = value; }
                    }

                    /// <summary>
                    /// Indicates the integrity hash of a resource
                    /// </summary>
                    public byte[] IntegrityHash
                    {
                        get { return this._integrityHash; }
                        internal set { this._integrityHash = value; }
                    }

                    /// <summary>
                    /// Indicates if the resource is hidden
                    /// </summary>
                    public bool IsHidden
                    {
                        get { return this._isHidden; }
                        set { this._isHidden = value; }
                    }

                    /// <summary>
                    /// Indicates the kiri of a resource
                    /// </summary>
                    public string Kiri
                    {
                        get { return this._kiri; }
                        set
                        {
                            // Every kiri assigned here goes through IsValidKiri, which throws on
                            // null or empty.
                            if (!IO.Storage.Kymera.IsValidKiri(value))
                            {
                                throw new ArgumentException("Kiri is invalid");
                            }

                            this._kiri = value;
                        }
                    }

                    /// <summary>
                    /// Indicates when the resource was last modified
                    /// </summary>
                    public DateTime LastWriteTime
                    {
                        get { return this._lastWriteTime; }
                        internal set { this._lastWriteTime = value; }
                    }

                    /// <summary>
                    /// Indicates the media type of the resource
                    /// </summary>
                    public string MediaType
                    {
                        get { return this._mediaType; }
                        set { this._mediaType = value; }
                    }

                    /// <summary>
                    /// Indicates the metadata associated with the resource
                    /// </summary>
                    public string Metadata
                    {
                        get { return this._metadata; }
                        set { this._metadata = value; }
                    }

                    /// <summary>
                    /// Indicates the offset of the resource in the volume
                    /// </summary>
                    public long Offset
                    {
                        get { return this._offset; }
                        internal set { this._offset = value; }
                    }

                    /// <summary>
                    /// Indicates the original length of the resource
                    /// </summary>
                    public int OriginalLength
                    {
                        get { return this._originalLength; }
                        internal set { this._originalLength = value; }
                    }

                    /// <summary>
                    /// Indicates the processed length of the resource
                    /// </summary>
                    public int ProcessedLength
                    {
                        get { return this._processedLength; }
                        internal set { this._processedLength = value; }
                    }

                    #endregion

                    #region Private Members

                    #region Fields

                    /// <summary>
                    /// These defaults survive only in the kiri and hash constructor. The XML
                    /// constructor calls Clear, which resets them to NotCompressed and empty
                    /// strings before reading.
                    /// </summary>
                    private IO.Compression.CompressionOption _compressionOption = IO.Compression.CompressionOption.Normal;
                    private DateTime _creationTime = DateTime.Now;
                    private string _culture = "en-US";
                    private Security.Encryption.EncryptionOption _encryptionOption;
                    private byte[] _integrityHash;
                    private string _mediaType = "binary/x-unknown";
                    private bool _isHidden;
                    private string _kiri = string.Empty;
                    private DateTime _lastWriteTime = DateTime.Now;
                    private string _metadata = string.Empty;
                    private long _offset;
                    private int _originalLength;
                    private int _processedLength;

                    #endregion

                    #endregion

                    #region Construction

                    /// <summary>
                    /// This constructor instntiates and initializes a new instance of the FileInfo class.
                    /// </summary>
                    /// <param name="kiri">File kiri</param>
                    /// <param name="hashScheme">Hash scheme</param>
                    public ResourceInfo(string kiri, Security.Hashes.HashScheme hashScheme)
                    {
                        if (string.IsNullOrEmpty(kiri))
                        {
                            throw new ArgumentException("kiri is null or empty.");
                        }

                        if (!IO.Storage.Kymera.IsValidKiri(kiri))
                        {
                            throw new ArgumentException("kiri is invalid.");
                        }

                        this._kiri = kiri;
                        // The hash array is sized for the scheme and stays zero-filled until a
                        // hash is stored.
                        this._integrityHash = new byte[Security.Hashes.GetHashSchemeByteLength(hashScheme)];
                    }

                    /// <summary>
                    /// This constructor instantiates and deserialized a new instance of the FileInfo class.
                    /// </summary>
                    /// <param name="reader">XML reader</param>
                    /// <param name="kiri">File kiri</param>
                    public ResourceInfo(XmlReader reader, string kiri)
                    {
                        if (reader == null)
                        {
                            throw new ArgumentNullException("reader null");
                        }

                        if (string.IsNullOrEmpty(kiri))
                        {
                            throw new ArgumentException("kiri is null or empty.");
                        }

                        // Clear runs first so values missing from the XML end up empty or zero
                        // instead of keeping the field defaults. The kiri is set afterwards
                        // because Clear empties it too.
                        this.Clear();
                        this._kiri = kiri;

                        while (reader.Read())
                        {
                            // The reader must be inside a Resource element. The loop ends at its
                            // end tag, or at the end of the document if none comes.
                            if (reader.Name == "Resource" && !reader.IsStartElement())
                            {
                                break;
                            }
                            else
                            {
                                if (reader.Name == "IntegrityHash")
                                {
                                    this._integrityHash = Conversion.Base16.StringToBytes(reader.ReadString());
                                }
                                else if (reader.Name == "Metadata")
                                {
                                    this._metadata = reader.ReadString();
                                }
                                else if (reader.Name == "Properties")
                                {
                                    // NotCompressed is the fallback for a missing or unrecognized
                                    // attribute.
                                    this._compressionOption = (IO.Compression.CompressionOption)Conversion.TryParseEnumeration(
                                        typeof(IO.Compression.CompressionOption), reader.GetAttribute("compressionOption"),
                                        true, IO.Compression.CompressionOption.NotCompressed);

                                    // Times are read as UTC, the form Serialize writes.
                                    this._creationTime = XmlConvert.ToDateTime(
                                        reader.GetAttribute("creationTime"), XmlDateTimeSerializationMode.Utc);

                                    this._culture = reader.GetAttribute("culture");

                                    this._encryptionOption = (Security.Encryption.EncryptionOption) Conversion.TryParseEnumeration(
                                        typeof(Security.Encryption.EncryptionOption), reader.GetAttribute("encryptionOption"), 
                                        true, Security.Encryption.EncryptionOption.NotEncrypted);

                                    this._mediaType = reader.GetAttribute("mediaType");

                                    // A missing or unparseable value leaves IsHidden false,
                                    // because TryParse sets its output to false on failure.
                                    bool.TryParse(reader.GetAttribute("isHidden"), out this._isHidden);

                                    this._lastWriteTime = XmlConvert.ToDateTime(
                                        reader.GetAttribute("lastWriteTime"), XmlDateTimeSerializationMode.Utc);

                                    // Numbers are plain hex without a prefix, as Serialize writes
                                    // them. A value that fails to parse becomes 0.
                                    long.TryParse(reader.GetAttribute("offset"), 
                                        NumberStyles.HexNumber, null, out this._offset);

                                    int.TryParse(reader.GetAttribute("originalLength"), 
                                        NumberStyles.HexNumber, null, out this._originalLength);

                                    int.TryParse(reader.GetAttribute("processedLength"),
                                        NumberStyles.HexNumber, null, out this._processedLength);
                                }
                            }
                        }
                    }

                    /// <summary>
                    /// This constructor instantiates and copies a new instance of the FileInfo class.
                    /// </summary>
                    /// <param name="source">File info object to copy from</param>
                    public ResourceInfo(ResourceInfo source)
                    {
                        if (source == null)
                        {
                            throw new ArgumentNullException("source");
                        }

                        // IsValidKiri throws when the source kiri is null or empty.
                        if (!IsValidKiri(source.Kiri))
                        {
                            throw new ArgumentException("kiri is invalid.");
                        }

                        this._compressionOption = source.CompressionOption;

                        // source.IntegrityHash must not be null. The array is copied so the two
                        // objects never share it.
                        this._integrityHash = new byte[source.IntegrityHash.Length];
                        source.IntegrityHash.CopyTo(this._integrityHash, 0);

                        this._culture = source.Culture;
                        this._creationTime = source.CreationTime;
                        this._lastWriteTime = source.LastWriteTime;
                        this._encryptionOption = source.EncryptionOption;
                        this._mediaType = source.MediaType;
                        this._isHidden = source.IsHidden;
                        this._kiri = source.Kiri;
                        this._metadata = source.Metadata;
                        this._originalLength = source.OriginalLength;
                        this._offset = source.Offset;
                        this._processedLength = source.ProcessedLength;
                    }

                    /// <summary>
                    /// This destructor destroys the instance of the FileInfo class.
                    /// </summary>
                    ~ResourceInfo()
                    {
                        this._integrityHash = null;
                    }

                    #endregion

                    #region Methods

                    /// <summary>
                    /// This method clears all variables.
                    /// </summary>
                    public void Clear()
                    {
                        _compressionOption = IO.Compression.CompressionOption.NotCompressed;
                        _culture = string.Empty;
                        _creationTime = DateTime.Now;
                        _lastWriteTime = DateTime.Now;
                        _encryptionOption = Security.Encryption.EncryptionOption.NotEncrypted;
                        _integrityHash = null;
                        _mediaType = string.Empty;
                        _isHidden = false;
                        _kiri = string.Empty;
                        _metadata = string.Empty;
                        _originalLength = 0;
                        _offset = 0;
                        _processedLength = 0;
                    }

                    /// <summary>
                    /// This method serializes the FileInfo data.
                    /// </summary>
                    /// <returns>Serialized data</returns>
                    public string Serialize()
                    {
                        XmlWriterSettings settings = new XmlWriterSettings();
                        settings.ConformanceLevel = ConformanceLevel.Fragment;
                        StringBuilder builder = new StringBuilder();
                        XmlWriter writer = XmlWriter.Create(builder, settings);

                        // Elements are written in this order, but the XML constructor matches them
                        // by name in any order.
                        writer.WriteElementString("IntegrityHash", Conversion.Base16.BytesToString(this._integrityHash));
                        writer.WriteElementString("Metadata", this._metadata);

                        writer.WriteStartElement("Properties");

                        // Enum names such as "Normal" are written, and the reader parses them back
                        // by name.
                        writer.WriteAttributeString("compressionOption", this._compressionOption.ToString());
                        writer.WriteAttributeString("creationTime",
                            XmlConvert.ToString(this._creationTime, XmlDateTimeSerializationMode.Utc));
                        writer.WriteAttributeString("culture", this._culture);
                        writer.WriteAttributeString("encryptionOption", this._encryptionOption.ToString());
                        writer.WriteAttributeString("mediaType", this._mediaType);
                        // bool.ToString writes "True" or "False", which bool.TryParse accepts.
                        writer.WriteAttributeString("isHidden", this._isHidden.ToString());
                        writer.WriteAttributeString("lastWriteTime",
                            XmlConvert.ToString(this._lastWriteTime, XmlDateTimeSerializationMode.Utc));
                        // Values are written as fixed-width lowercase hex: 16 digits for the long
                        // offset and 8 for each int length. An original length of 300 is written
                        // "0000012c".
                        writer.WriteAttributeString("offset", this._offset.ToString("x16"));
                        writer.WriteAttributeString("originalLength", this._originalLength.ToString("x8"));
                        writer.WriteAttributeString("processedLength", this._processedLength.ToString("x8"));

                        writer.WriteEndElement();

                        writer.Flush();

                        writer = null;
                        settings = null;

                        return builder.ToString();
                    }

                    #endregion
                }

				#endregion

				#region Folder Information

				public sealed partial class FolderInfo
				{
					#region Fields

					private DateTime _dateCreated = DateTime.Now;
					private DateTime _dateLastWrite = DateTime.Now;
					private bool _isHidden;
					private string _kiri = String.Empty;

					#endregion

					#region Constructors

					/// <summary>
					/// This contructor initializes a new instance of the FolderInfo class.
					/// </summary>
					/// <param name="kiri">Folder kiri</param>
					/// <param name="isHidden">Bool stating if folder is hidden</param>
					public FolderInfo(string kiri, bool isHidden)
					{
						if(string.IsNullOrEmpty(kiri))
						{
							throw new ArgumentException("kiri is null or empty.");
						}

						if(!Kymera.IsValidKiri(kiri))
						{
							throw new ArgumentException("kiri is invalid.");
						}

						// Creation and last-write times keep their DateTime.Now initializers,
						// taken when the object is built.
						this._isHidden = isHidden;
						this._kiri = kiri;
					}

					/// <summary>
					/// This contructor initializes a new instance of the FolderInfo class.
					/// </summary>
					/// <param name="kiri">Folder kiri</param>
					/// <param name="isHidden">Bool stating if folder is hidden</param>
					/// <param name="creationTime">Date/Time of when folder was created</param>
					/// <param name="lastWriteTime">Date/Time of when folder was created</param>
					public FolderInfo(string kiri, bool isHidden, DateTime creationTime, DateTime lastWriteTime)
					{
						if(string.IsNullOrEmpty(kiri)) 
						{
							throw new ArgumentException("kiri is null or empty.");
						}

						if(!Kymera.IsValidKiri(kiri))
						{
							throw new ArgumentException("kiri is invalid.");
						}

						this._dateCreated = creationTime;
						this._dateLastWrite = lastWriteTime;
						this._isHidden = isHidden;
						this._kiri = kiri;
					}

					#endregion

					#region Properties

					/// <summary>
					/// Indicates the date and time the folder was created
					/// </summary>
					public DateTime CreationTime
					{
						get {return this._dateCreated;}
						internal set {this._dateCreated = value;}
					}

					/// <summary>
					/// Indicates if the folder is hidden
					/// </summary>
					public bool IsHidden
					{
						get {return this._isHidden;}
						set {this._isHidden = value;}
					}

					/// <summary>
					/// Indicates the kiri of the folder
					/// </summary>
					public string Kiri
					{
						get {return this._kiri;}
						set 
						{
							// The setter validates like the constructors, so a folder kiri can
							// only be replaced by another valid kiri.
							if(!IsValidKiri(value))
							{
								throw new ArgumentException("Kiri is invalid.");
							}

							this._kiri = value;
						}
					}

					/// <summary>
					/// Indicates the date and time the folder was last modified
					/// </summary>
					public DateTime LastWriteTime
					{
						get {return this._dateLastWrite;}
						internal set {this._dateLastWrite = value;}
					}

					#endregion
				}

				#endregion

				#region Constants

				/// <summary>
				/// Library type constant
				/// </summary>
				public const string _KymeraLibrary = "Lib_Kymera";

				/// <summary>
				/// Media type constant
				/// </summary>
				public const string _KymeraMediaType = "application/x-kymera-volume+xml";

				/// <summary>
				/// Packed media type constant
				/// </summary>
				public const string _KymeraPackedMediaType = "application/x-kymera-volume";

				/// <summary>
				/// File format type constant
				/// </summary>
				public const string _KymeraFormatType = "Container.Multimedia";

				#endregion

				#region Variables

				/// <summary>
				/// Kymera library version
				/// </summary>
				public static Version _KymeraLibraryVersion = Assembly.GetExecutingAssembly().GetName().Version;

				/// <summary>
				/// Kymera magic number
				/// </summary>
				public static byte[] _KymeraMagicNumber = new byte[]
				{
					0x46, 0x53, 0x4B, 0x58, 0x52, 0x41 // FSKXRA
				};

				#endregion
			}
		}
	}
}
