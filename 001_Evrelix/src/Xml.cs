namespace Evrelix {
  using System;
  using System.IO;
  using System.Xml;
  using System.Xml.Xsl;

	public class Xml 
	{
		/// <summary>
		/// Applies an XML/XSL-T transform to an XML input file, producing an output file.
		/// </summary>
		/// <param name="xmlSource">The fully qualified path of the XML input file.</param>
		/// <param name="xmlTransform">The fully qualified path of the XML/XSL-T transform file.</param>
		/// <param name="outputFile">The full path of the output file.</param>
		/// <param name="overwrite">
		///  	true	to overwrite the output file if it does exist;
		/// 	false 	to do nothing if the output file already exists.
		/// </param>
		public static void TransformDocument(string xmlSource, 
			string xmlTransform, 
			string outputFile, 
			bool overwrite)
		{
			// Arguments are checked before the file system, so null or empty paths fail with
			// ArgumentException rather than an IO error.
			if (string.IsNullOrEmpty(xmlSource)) {
				throw new ArgumentException("xmlSource is null or empty.");
			}
			if (string.IsNullOrEmpty(xmlTransform)) {
				throw new ArgumentException("xmlTransform is null or empty.");
			}
			if (string.IsNullOrEmpty(outputFile)) {
				throw new ArgumentException("outputFile is null or empty.");
			}
			if(!File.Exists(xmlSource)) {
				throw new System.IO.FileNotFoundException("Source '" + xmlSource + "' not found.");
			}
			if(!File.Exists(xmlTransform)) {
				throw new System.IO.FileNotFoundException("Transform '" + xmlTransform + "' not found.");
			}
			// An existing output with overwrite false returns silently, so the caller cannot tell
			// that nothing was written.
			if(File.Exists(outputFile) && !overwrite) {
				return;
			}
			// Only callers passing the same string instance wait on each other here.
			lock(outputFile) {
				try {
					if(Path.GetDirectoryName(outputFile) != string.Empty && !Directory.Exists(Path.GetDirectoryName(outputFile))) {
						Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
					}
					// Delete does not throw when the file is absent, so this runs on both
					// first-write and overwrite paths.
					File.Delete(outputFile);
		
					XslCompiledTransform xslt = new XslCompiledTransform();
					xslt.Load(xmlTransform);
					xslt.Transform(xmlSource, outputFile);
					xslt = null;
				} catch {
					throw new System.Exception("Unable to apply transform to document.");
				}
			}
		}
		
		/// <summary>
		/// Applies an XML/XSL-T transform to an XML string, producing an output file.
		/// </summary>
		/// <param name="xmlData">The XML input string.</param>
		/// <param name="xmlTransform">The fully qualified path of the XML/XSL-T transform file.</param>
		/// <param name="outputFile">The full path of the output file.</param>
		/// <param name="overwrite">
		///  	true	to overwrite the output file if it does exist;
		/// 	false 	to do nothing if the output file already exists.
		/// </param>
		public static void TransformString(string xmlData, 
			string xmlTransform, 
			string outputFile, 
			bool overwrite)
		{
			if(string.IsNullOrEmpty(xmlData)) {
				throw new ArgumentException("xmlSource is null or empty.");
			}
			if(string.IsNullOrEmpty(xmlTransform)) {
				throw new ArgumentException("xmlTransform is null or empty.");
			}
			if(string.IsNullOrEmpty(outputFile)) {
				throw new ArgumentException("outputFile is null or empty.");
			}
			if(!File.Exists(xmlTransform)) {
				throw new System.IO.FileNotFoundException(
				                        "'" + xmlTransform + "' not found.");
			}
			if(File.Exists(outputFile) && !overwrite) {
				return;
			}
			lock(outputFile) {
				StringReader sourceString = null;
				XmlReaderSettings srcSettings = null;
				XmlReader sourceXml = null;
				XmlWriterSettings outSettings = null;
				XmlWriter outWriter = null;
				try {
					if(Path.GetDirectoryName(outputFile) != string.Empty && !Directory.Exists(Path.GetDirectoryName(outputFile))) {
						Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
					}
					File.Delete(outputFile);
					sourceString = new StringReader(xmlData);
			
					srcSettings = new XmlReaderSettings();
					// Document conformance requires exactly one root element, so an XML fragment
					// string fails to read.
					srcSettings.ConformanceLevel = ConformanceLevel.Document;
	
					sourceXml = 
						XmlReader.Create(sourceString, srcSettings);
			
					outSettings = new XmlWriterSettings();
					outSettings.ConformanceLevel = ConformanceLevel.Document;
				
					outWriter = XmlWriter.Create(outputFile, outSettings);
					XslCompiledTransform xslt = new XslCompiledTransform();
					xslt.Load(xmlTransform);
					xslt.Transform(sourceXml, outWriter);
					outWriter.Flush();
			        // Closing releases the output file's handle before the lock is released.
			        outWriter.Close();
					xslt = null;
				} catch {
					throw new System.Exception("Unable to apply transform to document.");
				} finally {
					sourceString = null;
					srcSettings = null;
					sourceXml = null;
					outSettings = null;
					// A transform that failed still lets go of the output file.
					if(outWriter != null) {
						outWriter.Close();
					}
					outWriter = null;
				}
			}
		}
	}
}
