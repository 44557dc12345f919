using System;
using System.Collections.Generic;
using System.IO;

namespace Evrelix {
	public partial class IO {
		public partial class Storage {
			public partial class Kymera {
				/// <summary>Represents a resource folder.</summary>
				public sealed partial class FolderInfo {
					/// <summary>
					/// Initialize an instance of the volume folder class by copying the specified one.
					/// </summary>
					/// <param name="source">Source folder being copied.</param>
					public FolderInfo(FolderInfo source) {
						if (source == null) {
							throw new ArgumentNullException("source");
						} else if (!Storage.Kymera.IsValidKiri(source.Kiri)) {
							throw new ArgumentException("kiri is invalid.");
						} else {
							this._dateCreated = source.CreationTime;
							this._dateLastWrite = source.LastWriteTime;
							this._isHidden = source.IsHidden;
							this._kiri = source.Kiri;
						}
					}

					/// <summary>Sets all fields to their default value.</summary>
					public void Clear() {
						this._dateCreated = DateTime.Now;
						this._dateLastWrite = DateTime.Now;
						this._isHidden = false;
						this._kiri = string.Empty;
					}
				}


				public sealed class ResourcePasswords : Collections.AttributesList {
					/// <summary>
					/// Gets or sets the value associated with the specified resource.
					/// <para>Returns <see cref="string.Empty"/> when the specified resource does not exist.</para>
					/// </summary>
					/// <param name="resource">Resource to retrieve password for.</param>
					/// <exception cref="ArgumentException">Thrown when resource is is null or empty.</exception>
					public override string this[string resource] {
						get {
							// A missing resource and a resource stored with an empty password both
							// read as empty, so the getter never throws for an unknown key.
							if (!base.Contains(resource) || base[resource] == string.Empty) { return string.Empty; } else { return base[resource]; }
						}

						set {
							// Empty passwords are refused, so an empty result from the getter
							// always means no password is stored.
							if (string.IsNullOrEmpty(resource)) { throw new ArgumentException("resource is required."); } else if (string.IsNullOrEmpty(value)) { throw new ArgumentException("password is required."); } else {
								if (base.Contains(resource)) {
									base[resource] = value;
								} else {
									base.Add(resource, value);
								}
							}
						}
					}

					/// <summary>
					/// Adds a password for the specified resource, if the resource does not already exist in the collection; otherwise, this methed does nothing.
					/// </summary>
					/// <param name="resource">Resource to associate password with.</param>
					/// <param name="password">Password associated with the resource.</param>
					/// <exception cref="ArgumentException">Thrown when resource or password are null or empty.</exception>
					public override void Add(string resource, string password) {
						if (string.IsNullOrEmpty(resource)) {
							throw new ArgumentException("resource is null or empty.");
						} else if (string.IsNullOrEmpty(password)) {
							throw new ArgumentException("password is null or empty.");
						} else {
							base.Add(resource, password);
						}
					}

					/// <summary>
					/// Returns { True } if the list contains the specified resource..
					/// <para>Otherwise, returns { False }.</para>
					/// </summary>
					/// <param name="resource">Resource where password exists.</param>
					/// <exception cref="ArgumentException">Thrown when resource is is null or empty.</exception>
					public override bool Contains(string resource) {
						if (string.IsNullOrEmpty(resource)) {
							throw new ArgumentException("resource is null or empty.");
						} else {
							return base.Contains(resource);
						}
					}

					/// <summary>
					/// Returns { True } if the list contains the specified password.
					/// <para>Otherwise, returns { False }.</para>
					/// </summary>
					/// <param name="password">Password to search for.</param>
					/// <exception cref="ArgumentException">Thrown when password is null or empty.</exception>
					public bool ContainsPassword(string password) {
						if (string.IsNullOrEmpty(password)) {
							throw new ArgumentException("password is null or empty.");
						} else {
							return base.ContainsValue(password);
						}
					}

					/// <summary>
					/// Returns { True } if the password for the specified resource is removed, if it exists; otherwise, returns { False }  if the resource does not exist.
					/// </summary>
					/// <param name="resource">Resource to associate password with.</param>
					/// <exception cref="ArgumentException">Thrown when resource is null or empty.</exception>
					public override bool Remove(string resource) {
						if (string.IsNullOrEmpty(resource)) {
							throw new ArgumentException("v is null or empty.");
						} else {
							return base.Remove(resource);
						}
					}

					/// <summary>
					/// Returns an array of strings which represent all of the highest-level resource identifiers which have a password.
					/// </summary>
					/// <param name="seperator">Character that delimits the resource strings.</param>
					public override string[] ToStrings(string seperator) {
						return base.ToStrings(seperator);
					}
				}

				/// <summary>Provides high level volume file management.</summary>
				public sealed partial class VolumeManager {
					private bool _isClosed = false;
					private FileStream _fileStream;
					private Compression.CompressionScheme _packingScheme;
					private int _progress;
					private long _resourcesBytes;
					private long _resourcesProcessedBytes;
					private long _volumeBytes;
					private long _volumePackedBytes;
					private ProgressEventHandler _progressEventHandler;


					private ResourceAliases _aliases = new ResourceAliases();
					private string _comment = string.Empty;
					private string _culture = string.Empty;
					private DateTime _dateLastWrite = DateTime.Now;
					private DependencyGroupsInfo _dependencyGroups = new DependencyGroupsInfo();
					private EncapsulatedFormatInfo _encapsulatedFormat = new EncapsulatedFormatInfo();
					private string _filename = string.Empty;
					private string _filenameTemp = string.Empty;
					internal Dictionary<string, FolderInfo> _folders = new Dictionary<string, FolderInfo>();
					private string _generator = _KymeraLibrary;
					private Version _generatorVersion = _KymeraLibraryVersion;
					private Security.FSCID _id = new Security.FSCID();
					private string _library = _KymeraLibrary;
					private Version _libraryVersion = _KymeraLibraryVersion;
					private MethodStatusInfo _methodStatus = new MethodStatusInfo();
					private ResourcePasswords _passwords = new ResourcePasswords();
					internal Dictionary<string, ResourceInfo> _resources = new Dictionary<string, ResourceInfo>();
					private Security.CompactRolesManager _roles = new Security.CompactRolesManager();
					private VolumeSchemes _schemes = new VolumeSchemes();


					#region Properties

					/// <summary>Gets or sets a collection of resource strings and their associated aliases.</summary>
					public ResourceAliases Aliases { get { return _aliases; } set { _aliases = value; } }
					/// <summary>Gets or sets an arbitrary user provided comment.</summary>
					public string Comment { get { return _comment; } set { _comment = value; } }
					/// <summary>Returns the creation date of the volume.</summary>
					public DateTime CreationTime { get { return _id.CreationTime; } }
					/// <summary>Gets or sets the culture code.</summary>
					public string Culture { get { return _culture; } set { _culture = value; } }
					/// <summary>Gets or sets the resource dependencies.</summary>
					public DependencyGroupsInfo DependencyGroups {
						get { return _dependencyGroups; }

						set {
							if (value == null) {
								throw new Exception("Dependencies cannot be null.");
							} else {
								_dependencyGroups = value;
							}
						}
					}
					/// <summary>Provides userland information about the volume formatting.</summary>
					public EncapsulatedFormatInfo EncapsulatedFormat { get { return _encapsulatedFormat; } }
					/// <summary>Gets the file name.</summary>
					public string Filename { get { return _filename; } }
					/// <summary>Gets the number of resource folders stored in the volume.</summary>
					public int FoldersCount { get { return _folders.Count; } }
					/// <summary>Gets or sets the name of the generating application.</summary>
					public string Generator { get { return _generator; } set { _generator = value; } }
					/// <summary>Gets or sets the version number of the generating application.</summary>
					public Version GeneratorVersion { get { return _generatorVersion; } set { _generatorVersion = value; } }
					/// <summary>Gets the volume ID.</summary>
					public Security.FSCID ID { get { return _id; } }
					/// <summary>Returns the last write time of the volume.</summary>
					public DateTime LastWriteTime { get { return _dateLastWrite; } }
					/// <summary>Returns the name of the library.</summary>
					public string Library { get { return _library; } }
					/// <summary>Returns the version number of the library.</summary>
					public Version LibraryVersion { get { return _libraryVersion; } }
					/// <summary>Returns information about the last method call, including any error conditions, depending on method.</summary>
					public MethodStatusInfo MethodStatus { get { return _methodStatus; } }
					/// <summary>Gets or sets the volume packing scheme.</summary>
					public Compression.CompressionScheme PackingScheme {
						get { return _packingScheme; }
						set {
							_packingScheme = value;
						}
					}
					/// <summary>Gets or sets a collection of resource level passwords.</summary>
					public ResourcePasswords Passwords { get { return _passwords; } set { _passwords = value; } }
					/// <summary>Returns the resource processing progress.</summary>
					public int Progress { get { return _progress; } }
					/// <summary>Gets the number of resources stored in the volume.</summary>
					public int ResourcesCount { get { return _resources.Count; } }
					/// <summary>Gets the size of the resources in unprocessed format.</summary>
					public long ResourcesBytes { get { return _resourcesBytes; } }
					/// <summary>Gets the size of the resources in processed format.</summary>
					public long ResourcesProcessedBytes { get { return _resourcesProcessedBytes; } }
					/// <summary>Returns the compression ratio of the resources.</summary>
					public decimal ResourcesCompressionRatio { get { return Compression.CalculateCompressionRatio(_resourcesBytes, _resourcesProcessedBytes); } }
					/// <summary>Gets or sets the volume roles.</summary>
					public Security.CompactRolesManager Roles { get { return _roles; } set { _roles = value; } }
					/// <summary>Gets the volume scheme collection.</summary>
					public VolumeSchemes Schemes { get { return _schemes; } }
					/// <summary>Gets the total length of the volume.</summary>
					public long VolumeBytes { get { return _volumeBytes; } }
					/// <summary>Gets the length of the packed volume.</summary>
					public long VolumePackedBytes { get { return _volumePackedBytes; } }
					/// <summary>Returns the packing ratio used to create the volume.</summary>
					public decimal VolumePackingRatio { get { return Compression.CalculateCompressionRatio(_volumeBytes, _volumePackedBytes); } }
					/// <summary>Returns the size of the volume payload.</summary>
					public decimal VolumePayloadBytes { get { return _volumeBytes - _resourcesProcessedBytes + _resourcesBytes; } }
					/// <summary>Returns the compression ratio of the payload.</summary>
					public decimal VolumePayloadPackingRatio { get { return Compression.CalculateCompressionRatio(_volumeBytes - _resourcesProcessedBytes + _resourcesBytes, _volumePackedBytes); } }
					/// <summary>Returns the size of the volume skeleton.</summary>
					public decimal VolumeSkeletonBytes { get { return _volumeBytes - _resourcesProcessedBytes; } }
					#endregion


					/// <summary>
					/// Initialize an instance of the volume file manger class by copying the specified volume in memory.
					/// </summary>
					/// <param name="filename">Name of the volume file to load.</param>
					/// <exception cref="ArgumentException">Thrown when filename is null or empty.</exception>
					public VolumeManager(string filename) {
						if (string.IsNullOrEmpty(filename)) {
							throw new ArgumentException("filename is null or empty.");
						} else {
							// The status starts as a generic open failure, so every early return
							// below leaves a failure status and only a complete read sets it to
							// success.
							this._methodStatus.Source = "VolumeManger(filename)";
							this._methodStatus.Status = MethodStatusResult.OpenFailure;

							if (!System.IO.File.Exists(filename)) {
								this._methodStatus.Status = MethodStatusResult.OpenFailureFileNotFound;
								return;
							} else {
								FileTypeResult fileType = GetFileType(filename);
								if (fileType == FileTypeResult.Unknown) {
									// Wrong type of file
									this._methodStatus.Status = MethodStatusResult.OpenFailureWrongFileType;
									return;
								} else {
									// Assume filename points to an unpacked volume
									this._packingScheme = Compression.CompressionScheme.None;

									if (fileType == FileTypeResult.PackedVolume) {
										// Obtain the volume packing scheme
										VolumeInfo packedVolumeInfo = GetVolumeInfo(filename);
										this._packingScheme = packedVolumeInfo.PackingScheme;

										System.IO.FileInfo packedFileInfo = new System.IO.FileInfo(filename);
										// The packed size is read before unpacking, while the file
										// still holds the packed form; for an unpacked volume it
										// is set equal to the volume size further down.
										this._volumePackedBytes = packedFileInfo.Length;
										packedFileInfo = null;

										// A packed volume is unpacked before it is read, and the
										// rest of this constructor reads from the filename as
										// given, so the unpacked content is expected to be there
										// once this call succeeds.
										if (!UnpackVolume(filename)) {
											this._methodStatus.Status = MethodStatusResult.OpenFailureUnpack;
											return;
										}
									}
									// Set a volume filename variable
									this._filename = filename;
									// Create a temporary filename 
									this._filenameTemp = System.IO.Path.GetTempPath() + System.IO.Path.GetFileName(this._filename) + ".Tmp";
									// The temporary file name is derived only from the volume file
									// name, so two volumes with the same name in different folders
									// share one temporary path, and any earlier copy is removed
									// here.
									if (System.IO.File.Exists(_filenameTemp)) {
										System.IO.File.Delete(_filenameTemp);
									}

									System.Xml.XmlReader xml = null;
									Security.FSCID id = new Security.FSCID();
									id.Clear();
									try {
										// Load volume head
										this._fileStream = new FileStream(this._filename, FileMode.Open, FileAccess.Read, FileShare.Read);
										// Grab resource data
										this._volumeBytes = _fileStream.Length;
										if (this._packingScheme == Compression.CompressionScheme.None) { this._volumePackedBytes = this._volumeBytes; }

										xml = System.Xml.XmlReader.Create(_fileStream);
										while (xml.Read()) {
											// Only the first xml:lang seen sets the culture; later
											// language attributes are ignored.
											if (xml.XmlLang != string.Empty && this._culture == string.Empty) { this._culture = xml.XmlLang; }

											if (xml.Name == "Configuration") {
												// Parse the configuration of the volume
												if (!Deserialize(xml.ReadOuterXml())) {
													this._methodStatus.Status = MethodStatusResult.OpenFailureConfiguration;
													throw new FileLoadException("Unable to load volume file. Configuration failure.");
												}
											} else if (xml.Name == "Resource") {
												// Resource sizes are totalled while reading, so the
												// byte counters reflect exactly the resources listed
												// in the file; a repeated kiri makes Add throw,
												// which ends the load.
												ResourceInfo info = new ResourceInfo(xml, xml.GetAttribute("kiri"));
												this._resourcesBytes += info.OriginalLength;
												this._resourcesProcessedBytes += info.ProcessedLength;
												this._resources.Add(info.Kiri, info);
											}
										}
										this._methodStatus.Source = string.Empty;
										this._methodStatus.Status = MethodStatusResult.Success;
									} catch {
										if (_fileStream != null) {
											_fileStream.Close();
											_fileStream.Dispose();
											_fileStream = null;
										}
										return;
									} finally {
										xml = null;
									}
								}
							}
						}
					}

					/// <summary>
					/// Initialize an instance of the volume file manger class, with the specified settings.
					/// </summary>
					/// <param name="filename">Name of the volume file to create or overwrite.</param>
					/// <param name="overWrite">Specify whether to overwrite an existing file.</param>
					/// <param name="packingScheme">The desired packing scheme.</param>
					/// <param name="format">The desired format to use.</param>
					/// <param name="schemes">A set of user specified volume schemes to use.</param>
					/// <param name="culture">Culture code to use.</param>
					/// <exception cref="ArgumentException">Thrown when either filename or culture is null or empty.</exception>
					/// <exception cref="ArgumentNullException">Thrown when either format or schemes are null.</exception>
					/// <exception cref="IOException">Thrown when file already exists and overwrite is not true.</exception>
					public VolumeManager(string filename, bool overWrite, Compression.CompressionScheme packingScheme, EncapsulatedFormatInfo format, VolumeSchemes schemes, string culture) {
						if (string.IsNullOrEmpty(filename)) {
							throw new ArgumentException("filename is null or empty.");
						} else if (format == null) {
							throw new ArgumentNullException("format");
						} else if (schemes == null) {
							throw new ArgumentNullException("schemes");
						} else if (string.IsNullOrEmpty(culture)) {
							throw new ArgumentException("culture is null or empty.");
						} else {
							// An existing file stops creation unless overwriting is allowed; with
							// overwrite it is deleted below before the new volume is written.
							if (System.IO.File.Exists(filename) && !overWrite) {
								_methodStatus.Status = MethodStatusResult.CreateFailureFileExists;
								throw new IOException("The volume could not be created because the output file already exists.");
							} else {
								this._culture = culture;
								// The format is copied by round-tripping it through serialization,
								// so later changes to the caller's object do not affect this
								// volume.
								this._encapsulatedFormat.Deserialize(format.Serialize());
								this._filename = filename;
								this._filenameTemp = System.IO.Path.GetTempPath() + System.IO.Path.GetFileName(this._filename) + ".Tmp";
								this._packingScheme = packingScheme;
								this._schemes = schemes;
								// Every new volume starts with the root folder "/", which
								// CreateFolderPath builds all other paths from.
								FolderInfo rootFolder = new FolderInfo("/", false, DateTime.Now, DateTime.Now);
								this._folders.Add(rootFolder.Kiri, rootFolder);

								if (System.IO.File.Exists(this._filename)) {
									System.IO.File.Delete(this._filename);
								}
								if (System.IO.File.Exists(this._filenameTemp)) {
									System.IO.File.Delete(this._filenameTemp);
								}

								WriteNewVolume();
							}
						}
					}

					/// <summary>Clean up the volume file manger instance.</summary>
					~VolumeManager() {
						this._aliases = null;
						this._dependencyGroups = null;
						this._encapsulatedFormat = null;
						this._folders = null;
						this._id = null;
						this._methodStatus = null;
						this._passwords = null;
						this._resources = null;
						this._roles = null;
					}


					#region Methods

					/// <summary>
					/// Returns { True } if the resources are successfully added to the volume.
					/// <para>Otherwise, returns { False }.</para>
					/// </summary>
					/// <param name="resources">Collection of resource information.</param>
					/// <param name="files">Collection of files representing resources.</param>
					/// <exception cref="ArgumentNullException">Thrown when resources or files are null.</exception>
					/// <exception cref="ArgumentException">Thrown when resources or files are empty.</exception>
					public bool AddResources(ResourceInfo[] resources, string[] files) {
						if (this._isClosed) {
							throw new InvalidOperationException("Volume is closed.");
						} else if (resources == null) {
							throw new ArgumentNullException("resources");
						} else if (files == null) {
							throw new ArgumentNullException("files");
						} else if (resources.Length == 0) {
							throw new ArgumentException("Resources contains no resources.");
						} else if (files.Length == 0) {
							throw new ArgumentException("Files contains no files.");
						} else {
							Boolean result = false;

							// Check for possible collisions
							for (int i = 0; i < resources.Length; i++) {
								if (!IsValidKiri(resources[i].Kiri)) {
									this._methodStatus.Source = resources[i].Kiri;
									this._methodStatus.Status = MethodStatusResult.InvalidKiri;
									return result;
								} else if (this._resources.ContainsKey(resources[i].Kiri)) {
									this._methodStatus.Source = resources[i].Kiri;
									this._methodStatus.Status = MethodStatusResult.ResourceExists;
									return result;
								}
							}

							// Check to make sure all files exist
							for (int i = 0; i < files.Length; i++) {
								if (!System.IO.File.Exists(files[i])) {
									this._methodStatus.Source = files[i];
									this._methodStatus.Status = MethodStatusResult.ResourceFileNotFound;
									return result;
								} else if (new System.IO.FileInfo(files[i]).Length == 0) {
									// Empty content is refused before any folder or entry is added.
									this._methodStatus.Source = files[i];
									this._methodStatus.Status = MethodStatusResult.ResourceStreamLength;
									return result;
								}
							}

							// Create folder structure as necessary
							for (int i = 0; i < resources.Length; i++) { CreateFolderPath(resources[i].Kiri, false); }

							// Add the resources to the volume and write the volume to disk
							return WriteVolume(resources, files);
						}
					}

					/// <summary>
					/// Returns { True } if the resources are successfully added to the volume.
					/// <para>Otherwise, returns { False }.</para>
					/// </summary>
					/// <param name="resources">Collection of resource information.</param>
					/// <param name="streams">Collection of memory streams representing resources.</param>
					/// <exception cref="ArgumentNullException">Thrown when resources or streams are null.</exception>
					/// <exception cref="ArgumentException">Thrown when resources or streams are empty.</exception>
					public bool AddResources(ResourceInfo[] resources, System.IO.MemoryStream[] streams) {
						if (this._isClosed) {
							throw new InvalidOperationException("Volume is closed.");
						} else if (resources == null) {
							throw new ArgumentNullException("resources");
						} else if (streams == null) {
							throw new ArgumentNullException("streams");
						} else if (resources.Length == 0) {
							throw new ArgumentException("Resources contains no resources");
						} else if (streams.Length == 0) {
							throw new ArgumentException("Streams contains no streams.");
						} else {
							Boolean result = false;

							// Check for possible collisions
							for (int i = 0; i < resources.Length; i++) {
								if (!IsValidKiri(resources[i].Kiri)) {
									this._methodStatus.Source = resources[i].Kiri;
									this._methodStatus.Status = MethodStatusResult.InvalidKiri;
									return result;
								} else if (this._resources.ContainsKey(resources[i].Kiri)) {
									this._methodStatus.Source = resources[i].Kiri;     
									this._methodStatus.Status = MethodStatusResult.ResourceExists;
									return result;
								}
							}

							// Check for invalid streams
							for (int i = 0; i < streams.Length; i++) {
								// Null and empty streams are reported by their index, since a
								// stream has no name.
								if (streams[i] == null ) {
									this._methodStatus.Source = i.ToString();
									this._methodStatus.Status = MethodStatusResult.ResourceStreamNull;
									return result;
								} else if (streams[i].Length == 0) {
									this._methodStatus.Source = i.ToString();
									this._methodStatus.Status = MethodStatusResult.ResourceStreamLength;
									return result;
								}
							}

							// Create folder structure as necessary
							for (int i = 0; i < resources.Length; i++) { CreateFolderPath(resources[i].Kiri, false); }

							// Add the resources to the volume and write the volume to disk
							return WriteVolume(resources, streams);
						}
					}

					/// <summary>Clears all resources from the volume.</summary>
					public void Clear() {
						this._aliases.Clear();
						this._dependencyGroups.Clear();
						this._folders.Clear();
						// The root folder "/" is made anew, as a new volume starts with it.
						FolderInfo rootFolder = new FolderInfo("/", false, DateTime.Now, DateTime.Now);
						this._folders.Add(rootFolder.Kiri, rootFolder);
						this._resources.Clear();
						WriteVolume();
					}

					/// <summary>
					/// Close the resource stream, pack the volume when a packing scheme is set, and remove temporary files.
					/// <para>Any attempts to manipulate the volume after calling Close() will thrown an exception.</para>
					/// </summary>
					public void Close() {
						if (this._isClosed) {
							// volume was already closed
							return;
						} else {
							// The closed flag is set first, so a second Close, or a failure during
							// packing, never repeats this work.
							this._isClosed = true;

							// Release the volume file
							if (_fileStream != null) {
								_fileStream.Close();
								_fileStream.Dispose();
								_fileStream = null;
							}

							// Pack the volume, if called for
							if (_packingScheme != Compression.CompressionScheme.None) {
								// Packing runs only after the file stream is released, since the
								// volume file is rewritten in place.
								PackVolume(_filename, _packingScheme);
							}
							if (System.IO.File.Exists(this._filenameTemp)) {
								System.IO.File.Delete(this._filenameTemp);
							}
						}
					}

					/// <summary>
					/// Returns { True } if the volume contains the specified resource.
					/// <para>Otherwise, returns { False }.</para>
					/// </summary>
					/// <param name="kiri">resource to search for.</param>
					/// <exception cref="ArgumentException">Thrown when kiri is null or empty.</exception>
					public bool Contains(string kiri) {
						if (this._isClosed) {
							throw new InvalidOperationException("Volume is closed.");
						} else if (string.IsNullOrEmpty(kiri)) {
							throw new ArgumentException("kiri null or empty.");
						} else {
							// A kiri starting with "@" is an alias and is resolved first; an
							// unknown alias gives an empty string and counts as not contained.
							if (kiri.StartsWith("@")) {
								kiri = this._aliases[kiri];
								if (kiri == string.Empty) {
									return false;
								}
							}

							if (!IsValidKiri(kiri)) {
								return false;
							} else {
								return this._resources.ContainsKey(kiri);
							}
						}
					}

					/// <summary>
					/// Returns { True } if the folder is successfully added to the volume.
					/// <para>Otherwise, returns { False }.</para>
					/// </summary>
					/// <param name="kiri">Path to the new folder. When path does not already exist, each sub folder is added.</param>
					/// <param name="isHidden">Specify whether to hide the folder.</param>
					public bool CreateFolder(string kiri, bool isHidden) {
						if (_isClosed) {
							throw new InvalidOperationException("Volume is closed.");
						} else if (string.IsNullOrEmpty(kiri)) {
							throw new ArgumentException("kiri is null or empty.");
						} else if (!IsValidKiri(kiri)) {
							return false;
						} else {
							CreateFolderPath(kiri, isHidden);
							WriteVolume();
							return true;
						}
					}

					/// <summary>
					/// Makes every missing ancestor folder from the root down. For example,
					/// "/a/b/c.txt" reduces to "/a/b/", which adds "/a/" and "/b/" under it in
					/// turn; a folder that already exists keeps its own hidden flag.
					/// </summary>
					private void CreateFolderPath(string kiri, bool isHidden) {
						if (_isClosed) {
							throw new InvalidOperationException("Volume is closed.");
						} else if (string.IsNullOrEmpty(kiri)) {
							throw new ArgumentException("kiri is null or empty.");
						} else {
							// A kiri without a trailing slash is taken as a resource, so only its
							// containing path is created.
							if (!kiri.EndsWith("/")) { kiri = GetKiriPath(kiri); }
							if (!this._folders.ContainsKey(kiri)) {
								// Path doesn't exist
								string[] folders = kiri.Split(new Char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
								string folder = "/";
								foreach (string part in folders) {
									folder += part + "/";
									if (!this._folders.ContainsKey(folder)) {
										this._folders.Add(folder, new FolderInfo(folder, isHidden));
									}
								}
							}
						}
					}

					/// <summary>
					/// Returns { True } if the folder and any contents are successfully removed from the volume.
					/// <para>Otherwise, returns { False }.</para>
					/// </summary>
					/// <param name="kiri">Folder to be deleted.</param>
					public bool DeleteFolder(string kiri) {
						if (this._isClosed) {
							throw new InvalidOperationException("Volume is closed.");
						} else if (string.IsNullOrEmpty(kiri)) {
							throw new ArgumentException("kiri is null or empty.");
						} else {
							if (!IsValidKiri(kiri)) {
								return false;
							} else if (!this._folders.ContainsKey(kiri)) {
								return false;
							} else {
								List<string> removeThese = new List<string>();

								// Remove any folders under this folder path
								foreach (KeyValuePair<string, FolderInfo> keyPair in this._folders) {
									// The match is a plain prefix, so a folder kiri without a
									// trailing slash such as "/a" would also match "/ab/".
									if (keyPair.Key == kiri || keyPair.Key.StartsWith(kiri)) {
										removeThese.Add(keyPair.Key);
									}
								}
								foreach (string key in removeThese) {
									this._folders.Remove(key);
								}

								// Remove any resources registered under this folder path
								removeThese.Clear();
								// Resources are removed through RemoveResourceFromLists, not
								// directly, so the related lists are updated along with the
								// resource table.
								foreach (KeyValuePair<string, ResourceInfo> keyPair in this._resources) {
									if (keyPair.Key == kiri || keyPair.Key.StartsWith(kiri)) {
										removeThese.Add(keyPair.Key);
									}
								}
								foreach (string key in removeThese) {
									this.RemoveResourceFromLists(key);
								}

								removeThese = null;

								WriteVolume();
								return true;
							}
						}
					}

					private bool Deserialize(string xmlData) {
						if (string.IsNullOrEmpty(xmlData)) {
							throw new ArgumentException("xmlData is null or empty.");
						} else {
							System.IO.StringReader xmlStringReader = new System.IO.StringReader(xmlData);
							System.Xml.XmlReader xml = System.Xml.XmlReader.Create(xmlStringReader);
							byte[] rolesIntegrityHash = null;

							try {
								while (xml.Read()) {
									// These wrapper elements have no data of their own; their
									// children are read on later passes.
									if (xml.Name == "Configuration" || xml.Name == "Folders") { continue; }

									/* Volume Information
									 * 
									 * When 'Aliases' found in node, pass inner xml data
									 * to ResourceAliases.Deserialize() method.
									 * 
									 * Comment returns users comment.
									 * 
									 * DependencyGroups returns inner xml data to 'DependencyGroupsInfo.Deserialize()'.
									 * 
									 * EncapsulatedFormat returns inner xml data to 'EncapsulatedFormatInfo.Deserialize()'.
									 * 
									 * Folders fires with every 'Folder' node where we store its information in a 'FolderInfo'.
									 */
									// Volume Aliases
									if (xml.Name == "Aliases") { this._aliases.Deserialize(xml.ReadOuterXml()); }
									// Volume comment
									if (xml.Name == "Comment") { this._comment = xml.ReadString(); }
									// Load dependency groups
									else if (xml.Name == "DependencyGroups") { this._dependencyGroups.Deserialize(xml.ReadOuterXml()); }
									// Resource Binding / Formatting
									if (xml.Name == "EncapsulatedFormat") { this._encapsulatedFormat.Deserialize(xml.ReadOuterXml()); }
									// Folder information
									else if (xml.Name == "Folder") {
										DateTime creationTime = DateTime.Now;
										// When an attribute is missing or unparsable, TryParse
										// sets the out value to DateTime.MinValue, not to the
										// DateTime.Now assigned above.
										DateTime.TryParse(xml.GetAttribute("creationTime"), out creationTime);
										bool isHidden = false;
										bool.TryParse(xml.GetAttribute("isHidden"), out isHidden);
										DateTime lastWriteTime = DateTime.Now;
										DateTime.TryParse(xml.GetAttribute("lastWriteTime"), out lastWriteTime);
										string kiri = xml.ReadString();
										FolderInfo folder = new FolderInfo(kiri, isHidden, creationTime, lastWriteTime);

										// Folder entries use the kiri text exactly as stored, so a
										// repeated folder entry makes Add throw and the
										// configuration is rejected.
										this._folders.Add(kiri, folder);
									}

									/* Volume Information
									 * 
									 * Generator returns version attribute and name of utility which created the volume.
									 * 
									 * ID loads FSCID data into memory.
									 * 
									 * LastWriteTime returns the last write time of the volume in coordinated universal time.
									 * 
									 * Library returns version attribute and name of the library which created the volume.
									 */
									// Volume generator information
									else if (xml.Name == "Generator") {
										this._generatorVersion = new Version(xml.GetAttribute("version"));
										this._generator = xml.ReadString();
									}
									// FSCID
									else if (xml.Name == "ID") { this._id = new Security.FSCID(xml.ReadString()); }
									// Volume last write time
									else if (xml.Name == "LastWriteTime") { this._dateLastWrite = System.Xml.XmlConvert.ToDateTime(xml.ReadString(), System.Xml.XmlDateTimeSerializationMode.Utc); }
									// Kymera library processor
									else if (xml.Name == "Library") {
										this._libraryVersion = new Version(xml.GetAttribute("version"));
										this._library = xml.ReadString();
									}

									/* Security Roles
									 * 
									 * RolesIntegrityHash contains the integrity hash of the role information and the volume FSCID.
									 * It is compared with the hash computed from the deserialized roles to make sure the roles were not tampered with.
									 * 
									 * CompactRolesManager returns inner xml data to 'Security.CompactRolesManager.Deserialize()' method.
									 * 
									 * Schemes assign the binary encoding, compression, encryption, and hashing schemes to use when reading the volume.
									 */
									// Role protection
									else if (xml.Name == "RolesIntegrityHash") {
										string integrityFromFile = xml.ReadString();
										// The byte array is sized at two hex characters per byte,
										// then replaced by the converted result; for example, 64
										// characters give 32 bytes.
										rolesIntegrityHash = new byte[integrityFromFile.Length / 2];
										rolesIntegrityHash = Conversion.Base16.StringToBytes(integrityFromFile);
									}
									// Security Roles
									else if (xml.Name == "CompactRolesManager") { this._roles.Deserialize(xml.ReadOuterXml()); }
									// Volume Schemes
									if (xml.Name == "Schemes") {
										// A missing or unparsable attribute falls back to the
										// given default, such as Base64, Lzma, Aes256 or Sha256; a
										// value of None is rejected just below, which fails the
										// whole configuration.
										this._schemes.BinaryEncoding = (ResourceBinaryEncoding)Conversion.TryParseEnumeration(typeof(ResourceBinaryEncoding), xml.GetAttribute("binaryEncoding"), true, ResourceBinaryEncoding.Base64);
										this._schemes.CompressionScheme = (Compression.CompressionScheme)Conversion.TryParseEnumeration(typeof(Compression.CompressionScheme), xml.GetAttribute("compression"), true, Compression.CompressionScheme.Lzma);
										this._schemes.EncryptionScheme = (Security.Encryption.EncryptionScheme)Conversion.TryParseEnumeration(typeof(Security.Encryption.EncryptionScheme), xml.GetAttribute("encryption"), true, Security.Encryption.EncryptionScheme.Aes256);
										this._schemes.HashScheme = (Security.Hashes.HashScheme)Conversion.TryParseEnumeration(typeof(Security.Hashes.HashScheme), xml.GetAttribute("hashing"), true, Security.Hashes.HashScheme.Sha256);

										if (this._schemes.BinaryEncoding == ResourceBinaryEncoding.None) {
											throw new ArgumentException("BinaryEncoding cannot be 'None'.");
										} else if (this._schemes.CompressionScheme == Compression.CompressionScheme.None) {
											throw new ArgumentException("CompressionScheme cannot be 'None'.");
										} else if (this._schemes.EncryptionScheme == Security.Encryption.EncryptionScheme.None) {
											throw new ArgumentException("EncryptionScheme cannot be 'None'.");
										} else if (this._schemes.HashScheme == Security.Hashes.HashScheme.None) {
											throw new ArgumentException("HashScheme cannot be 'None'.");
										}
									}
								}
								// Deserialization succeeds only when the hash recomputed from the
								// loaded roles, volume ID and hash scheme equals the stored one,
								// so roles cannot be changed on disk without also changing the
								// stored hash.
								return Security.Hashes.Equals(this._roles.GetIntegrityHash(this._id, this._schemes.HashScheme), rolesIntegrityHash);
							} catch {
								return false;
							} finally {
								xml = null;
								xmlStringReader.Close();
								xmlStringReader.Dispose();
								xmlStringReader = null;
							}
						}
					}

					/// <summary>
					/// Returns { True } if the specified resource is located in the volume and successfully extracted to the specified filename.
					/// <para>Otherwise, returns { False }.</para>
					/// </summary>
					/// <param name="kiri">Resource to write to disk.</param>
					/// <param name="filename">The name and path of the file to store the resource.</param>
					/// <exception cref="ArgumentException">Thrown when kiri or filename is null or empty.</exception>
					public bool ExtractResource(string kiri, string filename) {
						if (this._isClosed) {
							throw new InvalidOperationException("Volume is closed.");
						} else if (string.IsNullOrEmpty(kiri)) {
							throw new ArgumentException("kiri is null or empty.");
						} else if (string.IsNullOrEmpty(filename)) {
							throw new ArgumentException("filename is null or empty.");
						} else {
							Boolean result = false;

							if (kiri.StartsWith("@")) {
								kiri = this._aliases[kiri];
								// Kiri wasn't loaded in alias collection
								if (kiri == string.Empty) {
									return result;
								}
							}

							if (!Kymera.IsValidKiri(kiri)) {
								this._methodStatus.Source = kiri;
								this._methodStatus.Status = MethodStatusResult.InvalidKiri;
								return result;
							} else if (this._resources.Count == 0) {
								return result;
							} else if (!this._resources.ContainsKey(kiri)) {
								this._methodStatus.Source = kiri;
								this._methodStatus.Status = MethodStatusResult.ResourceNotFound;
								return result;
							} else {
								// A resource the roles do not allow to be read is extracted only
								// when a password is registered for it and the roles accept that
								// password.
								if (!this._roles.CanReadResource(kiri)) {
									if (!this._passwords.Contains(kiri) || !this._roles.ValidateResource(kiri, this._passwords[kiri])) {
										this._methodStatus.Source = kiri;
										this._methodStatus.Status = MethodStatusResult.PasswordFailure;
										return result;
									}
								}

								// Read resource from stream
								ResourceInfo resource = this._resources[kiri];
								// A zero offset or length means the resource has no stored data;
								// this returns false without setting a status.
								if (resource.Offset == 0 || resource.ProcessedLength == 0) {
									return result;
								} else if (resource.Offset < 0 || resource.ProcessedLength < 0 || this._fileStream == null || resource.Offset > this._fileStream.Length - resource.ProcessedLength) {
									this._methodStatus.Source = kiri;
									this._methodStatus.Status = MethodStatusResult.MethodException;
									return result;
								} else {
									byte[] retrievedResource = new byte[resource.ProcessedLength];
									try {
										// Load resource data from disk
										this._fileStream.Seek(resource.Offset, System.IO.SeekOrigin.Begin);
										// A single Read call is trusted to fill the whole buffer;
										// the bounds check above ensures the data lies within the
										// file.
										this._fileStream.Read(retrievedResource, 0, resource.ProcessedLength);

										// Process the resource (reverse order to original process)
										retrievedResource = ProcessResource(resource, retrievedResource, this._id, this._schemes.CompressionScheme, this._schemes.EncryptionScheme, this._schemes.BinaryEncoding);

										// Write resource to file
										string directory = System.IO.Path.GetDirectoryName(filename);
										if (!string.IsNullOrEmpty(directory)) {
											System.IO.Directory.CreateDirectory(directory);
										}
										System.IO.File.WriteAllBytes(filename, retrievedResource);
										// The stored resource times are applied as UTC, after the
										// bytes are written, so the write does not overwrite them.
										System.IO.File.SetCreationTimeUtc(filename, resource.CreationTime);
										System.IO.File.SetLastWriteTimeUtc(filename, resource.LastWriteTime);
										// Everything finished - No errors
										this._methodStatus.Source = string.Empty;
										this._methodStatus.Status = MethodStatusResult.Success;
										result = true;
									} catch (Exception ex) {
										this._methodStatus.Source = ex.ToString();
										this._methodStatus.Status = MethodStatusResult.MethodException;
										return result;
									} finally {
										resource = null;
										retrievedResource = null;
									}
									return result;
								}
							}
						}
					}
					#endregion
				}
			}
		}
	}
}
