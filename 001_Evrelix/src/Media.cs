using System;
using System.ComponentModel;
using System.Text;
using System.Xml;



namespace Evrelix
{
	/// <summary>
	/// Media Searching and Manipulation
	/// </summary>
	[Serializable()]
	public class Media
	{

		#region Constructors

		#endregion

        #region Subclasses/Enumerations

		/// <summary>
		/// A set of flags that identifies any content advisory cautions that
		/// may apply. Each specific rating is contained in a flag which can
		/// be combined with others of its type. For example:
		///		ContentAdvisory.Nudity | ContentAdvisory.Violence
		/// </summary>
		[Flags()]
		public enum ContentAdvisory : byte
		{
			/// <summary>
			/// Values are single bits so they can be OR-ed; the byte base holds all eight, for
			/// example Nudity | Violence gives 160.
			/// </summary>
			Unknown = 0,
			Comedy = 1,
			Explicit = 2,
			Ideology = 4,		// Political Advertisement
			Idiocrity = 8,		// Idiotic (low quality, poorly designed)
			Lifestyles = 16,
			Nudity = 32,
			Speech = 64,		// Loud/Annoying Speech (a.k.a Infomercials)
			Violence = 128
		}

		/// <summary>
		/// Specifies how an IntendedAudience for one element as it relates a parent element with multiple child elements.
		/// </summary>
		public enum IntendedAudienceType : byte
		{
			General = 0,
			Infants = 1,
			Preschoolers = 2,
			Children = 3,
			PreTeens = 4,
			YoungAdults = 5,
			Adults = 6,
			Seniors = 7,
			AdultsOnly = 8
		}

		/// <summary>
		/// Units for Length; the numeric values are bytes and are not written out, since Serialize
		/// stores the name.
		/// </summary>
		public enum MediaLengthUnit : byte
		{
			Unknown = 0,
			Bytes = 1,
			Ems = 2,
			Foobars = 3,
			Frames = 4,
			Milliseconds = 5,
			Pages = 6,
			Pixels = 7,
			Words = 8
		}

		/// <summary>
		/// MediaElementInfo is a utility structure used to return a subset of common metadata
		/// about a media element. The original notion was inspired by the DIAnxScheme
		/// for traditional media elements.
		/// </summary>
		[Serializable()]
		public sealed class MediaElementInfo
		{
			#region Constructors
			public MediaElementInfo()
			{
			}

			/// <summary>
			/// Parse serialized XML data into the MediaElementInfo structure.
			/// </summary>
			/// <param name="xmlData">MediaElementInfo.Serialize output</param>
			public MediaElementInfo(string xmlData)
			{
				// Empty input is rejected before a reader is built; malformed XML instead surfaces
				// from Read as the innermost exception.
				if (string.IsNullOrEmpty(xmlData))
				{
					throw (new ArgumentException("xmlData is null or empty."));
				}
				else
				{
					System.IO.StringReader sr = new System.IO.StringReader(xmlData);
					System.Xml.XmlReader xr = System.Xml.XmlReader.Create(sr);

					// Clear instance if has previously been used
					Clear();

					try
					{
						while (xr.Read())
						{
							// Matching is by name only, so end tags of the same name also land
							// here; ReadString on an end tag returns an empty string, and the
							// switch never reaches it because ReadString has already moved past
							// the content.
							switch (xr.Name)
							{
								case "Description":
									_description = xr.ReadString();
									break;
								case "MediaType":
									_mediaType = xr.ReadString();
									break;
								case "Properties":
									// Was having issues with certain (odd) XML fragments
									int height = 0;
									long length = 0;
									int width = 0;
									// TryParse leaves 0 for a missing or non-numeric attribute, so
									// bad values never throw; the locals keep the fields untouched
									// until every parse is done.
									int.TryParse(xr.GetAttribute("height"), out height);
									int.TryParse(xr.GetAttribute("width"), out width);
									long.TryParse(xr.GetAttribute("length"), out length);
									_height = height;
									_width = width;
									_length = length;
									// A missing or unparsable lengthUnit falls back to Pixels, not
									// Unknown, so an element saved with Unknown reads back as
									// Unknown only because Serialize writes the enum name.
									_lengthUnit = (MediaLengthUnit)Conversion.TryParseEnumeration(typeof(MediaLengthUnit), xr.GetAttribute("lengthUnit"), true, MediaLengthUnit.Pixels);
									break;
								case "Resource":
									_resource = xr.ReadString();
									break;
								case "Rights":
									_rights = xr.ReadString();
									break;
								case "Title":
									_title = xr.ReadString();
									break;
							}
						}
					}
					catch (Exception ex)
					{
						// Rethrowing the base exception drops the wrapper and the original stack
						// trace.
						throw (ex.GetBaseException());
					}
					finally
					{
						xr = null;
						sr.Close();
						sr.Dispose();
						sr = null;
					}
				}
			}
			#endregion

			#region Properties
			private int _height = 0;
			private long _length = 0;
			private MediaLengthUnit _lengthUnit = MediaLengthUnit.Unknown;
			private int _width = 0;
			public string Description
			{
				get
				{
					return _description;
				}
				set
				{
					_description = value;
				}
			}
			private string _description = string.Empty;

			public int Height
			{
				get
				{
					return _height;
				}
				set
				{
					_height = value;
				}
			}

			public long Length
			{
				get
				{
					return _length;
				}
				set
				{
					_length = value;
				}
			}

			public MediaLengthUnit LengthUnit
			{
				get
				{
					return _lengthUnit;
				}
				set
				{
					_lengthUnit = value;
				}
			}

			public string MediaType
			{
				get
				{
					return _mediaType;
				}
				set
				{
					_mediaType = value;
				}
			}
			private string _mediaType = string.Empty;

			public string Resource
			{
				get
				{
					return _resource;
				}
				set
				{
					_resource = value;
				}
			}
			private string _resource = string.Empty;

			public string Rights
			{
				get
				{
					return _rights;
				}
				set
				{
					_rights = value;
				}
			}
			private string _rights = string.Empty;

			public string Title
			{
				get
				{
					return _title;
				}
				set
				{
					_title = value;
				}
			}
			private string _title = string.Empty;

			public int Width
			{
				get
				{
					return _width;
				}
				set
				{
					_width = value;
				}
			}
			#endregion

			#region Methods
			public void Clear()
			{
				_description = string.Empty;
				_height = 0;
				_length = 0;
				_lengthUnit = MediaLengthUnit.Unknown;
				_mediaType = string.Empty;
				_resource = string.Empty;
				_rights = string.Empty;
				_title = string.Empty;
				_width = 0;
			}

			/// <summary>
			/// Serialize MediaElementInfo structure as XML.
			/// </summary>
			/// <returns>XML fragment as string</returns>
			public string Serialize()
			{
				System.Xml.XmlWriterSettings settings = new XmlWriterSettings();
				// Fragment conformance lets the writer emit one bare element with no XML
				// declaration, matching what the parsing constructor reads.
				settings.ConformanceLevel = System.Xml.ConformanceLevel.Fragment;
				settings.Encoding = System.Text.Encoding.UTF8;
				settings.Indent = false;
				settings.OmitXmlDeclaration = true;

				StringBuilder sb = new StringBuilder();
				System.Xml.XmlWriter xw = System.Xml.XmlWriter.Create(sb, settings);

				xw.WriteStartElement("MediaElementInfo");
				xw.WriteElementString("Description", _description);
				xw.WriteElementString("MediaType", _mediaType);
				xw.WriteStartElement("Properties");
				xw.WriteAttributeString("height", _height.ToString());
				xw.WriteAttributeString("width", _width.ToString());
				xw.WriteAttributeString("length", _length.ToString());
				// The unit is written by enum name, for example "Frames", which the reader parses
				// back with case ignored.
				xw.WriteAttributeString("lengthUnit", _lengthUnit.ToString());
				xw.WriteEndElement();
				xw.WriteElementString("Resource", _resource);
				xw.WriteElementString("Rights", _rights);
				xw.WriteElementString("Title", _title);
				xw.WriteEndElement();

				xw.Flush();
				xw.Close();
				xw = null;

				return sb.ToString();
			}
			#endregion
		}
		#endregion
	}

}
