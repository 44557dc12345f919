namespace Evrelix
{
    partial class IO
    {
        partial class Storage
        {
            partial class Kymera
            {
                #region Enums (3)

                /// <summary>
                /// File types.
                /// </summary>
                public enum FileTypeResult
                {
                    /// <summary>
                    /// Unbstraction file type: unknown, invalid or unsupported file type.
                    /// </summary>
                    Unknown = 0,

                    /// <summary>
                    /// Unabstraction file type: Kymera volume file, where the Kymera volume is compressed as a single resource after all other resources have been added.
                    /// </summary>
                    PackedVolume = 1,

                    /// <summary>
                    /// Unabstraction file type: Kymera volume file, where the Kymera volume is a standard Xml file with embedded/optionally encoded and compressed resources.
                    /// </summary>
                    XmlVolume = 2
                } 

                /// <summary>
                /// Internal Kymera volume method status codes.
                /// </summary>
                public enum MethodStatusResult : byte
                {
                    /// <summary>
                    /// Method invoke successful.
                    /// </summary>
                    Success = 0,

                    /// <summary>
                    /// The filename for a new volume already exists CreateFailureFileExists.
                    /// </summary>
                    CreateFailureFileExists = 1,

                    /// <summary>
                    /// For a resource add, the filename is a folder, not a file.
                    /// </summary>
                    FolderExists = 2,

                    /// <summary>
                    /// For a folder content resource add, no folder was found.
                    /// </summary>
                    FolderNotFound = 3,

                    /// <summary>
                    /// Invalid Kiri requested.
                    /// </summary>
                    InvalidKiri = 4,

                    /// <summary>
                    /// Method threw an exception.
                    /// </summary>
                    MethodException = 5,

                    /// <summary>
                    /// Unable to open an existing file.
                    /// </summary>
                    OpenFailure = 6,

                    /// <summary>
                    /// Unable to deserialize the configuration element
                    /// </summary>
                    OpenFailureConfiguration = 7,

                    /// <summary>
                    /// Unable to open the requested file.
                    /// </summary>
                    OpenFailureFileNotFound = 8,

                    /// <summary>
                    /// Unable to unpack the packed volume.
                    /// </summary>
                    OpenFailureUnpack = 9,

                    /// <summary>
                    /// The file type is not supported by this version of the software/library.
                    /// </summary>
                    OpenFailureWrongFileType = 10,

                    /// <summary>
                    /// A resource by the same kiri already exists in the volume.
                    /// </summary>
                    ResourceExists = 11,

                    /// <summary>
                    /// Requested resource by kiri was not found.
                    /// </summary>
                    ResourceNotFound = 12,

                    /// <summary>
                    /// Password Failure.
                    /// </summary>
                    PasswordFailure = 13,

                    /// <summary>
                    /// These status codes are byte-backed, so the enum's numeric values are its
                    /// persisted form. Existing numbers must not be reassigned.
                    /// </summary>
                    ResourceFileNotFound = 14,

                    ResourceStreamNull = 15,

                    ResourceStreamLength = 16
                }

                /// <summary>
                /// This chooses how processed resource bytes are turned into XML text.
                /// ProcessContent handles only Base16 and Base64.
                /// </summary>
                public enum ResourceBinaryEncoding : byte
                {
                    None = 0,
                    Base16 = 1,
                    Base64 = 2
                }
                #endregion Enums
            }
        }
    }
}
