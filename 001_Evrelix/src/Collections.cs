using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Xml;
using System.IO;

namespace Evrelix
{
    /// <summary>
    /// Contains the base class used for dynamic collections of objects.
    /// </summary>
    public class Collections
    {
        /// <summary>
        /// Determines if two attributes lists are the same by comparing their name-value pair entries.
        /// </summary>
        /// <param name="attributesList1">First attributes list to compare.</param>
        /// <param name="attributesList2">Second attributes list to compare.</param>
        /// <returns>True if the two lists contain the same name-value pair entries, otherwise false.</returns>
        public static bool Equals(
            AttributesList attributesList1,
            AttributesList attributesList2)
        {
            if (attributesList1 == null)
            {
                throw new ArgumentNullException("attributesList1");
            }

            // Empty lists are rejected rather than compared, so two empty lists raise
            // ArgumentException instead of returning true.
            if (attributesList1.Count == 0)
            {
                throw new ArgumentException("attributesList1 count is zero.");
            }

            if (attributesList2 == null)
            {
                throw new ArgumentNullException("attributesList2");
            }

            if (attributesList2.Count == 0)
            {
                throw new ArgumentException("attributesList2 count is zero.");
            }

            if (attributesList1.Count != attributesList2.Count)
            {
                return false;
            }

            // Both lists iterate in sorted key order, so insertion order does not matter: {b=2,
            // a=1} and {a=1, b=2} both give "a=1,b=2".
            return attributesList1.ToString().Equals(attributesList2.ToString());
        }

        /// <summary>
        /// Determines if two byte arrays are the same.
        /// </summary>
        /// <param name="bytes1">First byte array to compare.</param>
        /// <param name="bytes2">Second byte array to compare.</param>
        /// <returns>True if the two byte arrays have the same length and content, otherwise false.</returns>
        public static bool Equals(
            byte[] bytes1,
            byte[] bytes2)
        {
            if (bytes1 == null)
            {
                throw new ArgumentNullException("bytes1");
            }

            // A zero-length array is rejected, so two empty arrays raise ArgumentException rather
            // than comparing equal.
            if (bytes1.Length == 0)
            {
                throw new ArgumentException("bytes1 length is zero.");
            }

            if (bytes2 == null)
            {
                throw new ArgumentNullException("bytes2");
            }

            if (bytes2.Length == 0)
            {
                throw new ArgumentException("bytes2 length is zero.");
            }

            if (bytes1.Length != bytes2.Length)
            {
                return false;
            }

            bool result = true;

            for (int i = 0; i < bytes1.Length; i++)
            {
                if (bytes1[i] != bytes2[i])
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Fills an array of bytes with the same value.
        /// </summary>
        /// <param name="byteArray">Array of bytes to fill.</param>
        /// <param name="value">Value to fill array with.</param>
        public static void FillByteArray(
            byte[] byteArray,
            byte value)
        {
            if (byteArray == null)
            {
                throw new ArgumentNullException("byteArray");
            }

            // Continue only if there are values to fill...
            if (byteArray.Length == 0)
            {
                return;
            }

            for (int i = 0; i < byteArray.Length; i++)
            {
                byteArray[i] = value;
            }
        }

        /// <summary>
        /// Holds a name-value pair collection of attributes.
        /// </summary>
        public class AttributesList
        {
            /// <summary>
            /// The sorted dictionary yields entries in key order under the default string comparer.
            /// ToString, Serialize, GetKeys and the list equality check all follow that order.
            /// </summary>
            private SortedDictionary<string, string> _attributes = null;

            /// <summary>
            /// Returns the value for the specified attribute key.
            /// </summary>
            /// <value>Key to query.</value>
            public virtual string this[string name]
            {
                // A null name makes ContainsKey throw ArgumentNullException. A stored empty value
                // and a missing key both read as an empty string.
                get
                {
                    if (_attributes.ContainsKey(name))
                    {
                        return _attributes[name];
                    }

                    // Return an empty string for keys that do not exist,
                    // thereby suppressing the exception thrown by the Dictionary collection...
                    return string.Empty;
                }
                // Unlike Add, the setter accepts a null or empty value.
                set
                {
                    if (string.IsNullOrEmpty(name))
                    {
                        throw new ArgumentException("Name is required.");
                    }
                    else
                    {
                        if (_attributes.ContainsKey(name))
                        {
                            _attributes[name] = value;
                        }
                        else
                        {
                            _attributes.Add(name, value);
                        }
                    }
                }
            }

            /// <summary>
            /// Gets an attributes count.
            /// </summary>
            public int Count
            {
                get
                {
                    return _attributes.Count;
                }
            }

            /// <summary>
            /// Initializes a new instance of the AttributesList class.
            /// </summary>
            public AttributesList()
            {
                _attributes = new SortedDictionary<string, string>();
            }

            /// <summary>
            /// Finalizes a new instance of the AttributesList class.
            /// </summary>
            ~AttributesList()
            {
                _attributes = null;
            }

            /// <summary>
            /// Adds an item to the collection.
            /// </summary>
            /// <param name="name">Name of the attribute.</param>
            /// <param name="value">Value of the attribute.</param>
            public virtual void Add(
                string name,
                string value)
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentException("name is null or empty.");
                }

                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("value is null or empty.");
                }

                // A duplicate name overwrites the stored value instead of throwing.
                if (_attributes.ContainsKey(name))
                {
                    _attributes[name] = value;
                }
                else
                {
                    _attributes.Add(name, value);
                }
            }

            /// <summary>
            /// Removes all items from the collection.
            /// </summary>
            public void Clear()
            {
                _attributes.Clear();
            }

            /// <summary>
            /// Determines whether the collection contains a specific key.
            /// </summary>
            /// <param name="name">Item to locate in the collection.</param>
            /// <returns>True if the collection contains the key, otherwise false.</returns>
            public virtual bool Contains(string name)
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentException("name is null or empty.");
                }

                return _attributes.ContainsKey(name);
            }

            /// <summary>
            /// Determines whether the collection contains a specific value.
            /// </summary>
            /// <param name="value">Item to locate in the collection.</param>
            /// <returns>True if the collection contains the value, otherwise false.</returns>
            protected bool ContainsValue(
                string value)
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("value is null or empty.");
                }

                return _attributes.ContainsValue(value);
            }

            /// <summary>
            /// Copies the list given for this list.
            /// </summary>
            /// <param name="attributesList">List to be copied.</param>
            public void Copy(AttributesList attributesList)
            {
                if (attributesList == null)
                {
                    throw new ArgumentNullException("attributes");
                }

                // Do not clear the list if an empty list is given...
                if (attributesList.Count == 0)
                {
                    return;
                }

                // Clear the list before copying...
                this.Clear();

                string[] ss = attributesList.ToStrings();

                foreach (string s in ss)
                {
                    string[] sVals = s.Split(new char[] { '=' }, 2);

                    if (sVals.Length == 2 && !string.IsNullOrEmpty(sVals[0]) && !string.IsNullOrEmpty(sVals[1]))
                    {
                        _attributes[sVals[0]] = sVals[1];
                    }
                }

                ss = null;
            }

            /// <summary>
            /// Returns an array of keys.
            /// </summary>
            /// <returns>Array of strings containing the list keys.</returns>
            protected string[] GetKeys(bool sort)
            {
                List<string> list = new List<string>();

                foreach (KeyValuePair<string, string> kvp in _attributes)
                {
                    list.Add(kvp.Key);
                }

                if (sort)
                {
                    list.Sort();
                }

                return list.ToArray();
            }

            /// <summary>
            /// Gets an array of values.
            /// </summary>
            /// <returns>Array of strings containing the list values.</returns>
            protected string[] GetValues()
            {
                List<string> list = new List<string>();

                foreach (KeyValuePair<string, string> kvp in _attributes)
                {
                    list.Add(kvp.Value);
                }

                return list.ToArray();
            }

            /// <summary>
            /// Loads the list with name-value pairs in the form: Name1=Value1Seperator1Name2=Value2Seperator2Name3=Value3...
            /// </summary>
            /// <param name="content">Attributes in name-value pair form.</param>
            /// <param name="seperator">Attribute seperator character(s).</param>
            public void LoadString(
                string content,
                string seperator)
            {
                if (string.IsNullOrEmpty(content))
                {
                    throw new ArgumentException("content is null or empty.");
                }

                if (string.IsNullOrEmpty(seperator))
                {
                    throw new ArgumentException("seperator null or empty.");
                }

                // Expaned Name-value pairs into array...
                string[] nameValuePairs = content.Split(
                    new string[1] { seperator },
                    StringSplitOptions.RemoveEmptyEntries);
                string[] components = null;
                // Existing entries are discarded only after both arguments pass validation. With
                // separator ";", content "a=1;;b=2" yields two pairs because empty segments are
                // removed.
                _attributes.Clear();

                foreach (string nameValuePair in nameValuePairs)
                {
                    components = nameValuePair.Split('=');

                    // A segment without exactly one '=' or with an empty side, such as "a=1=2" or
                    // "=3", is ignored.
                    if (components.Length == 2 && !string.IsNullOrEmpty(components[0]) && !string.IsNullOrEmpty(components[1]))
                    {
                        // This writes straight into the dictionary, bypassing the virtual Add, so
                        // a subclass's encoding is not applied. A repeated name such as "a=1;a=2"
                        // throws ArgumentException and leaves the list partly filled.
                        _attributes.Add(components[0], components[1]);
                    }

                    components = null;
                }

                nameValuePairs = null;
            }

            /// <summary>
            /// Deserializes an XML file given into an instance of this class.
            /// </summary>
            /// <param name="reader">XmlReader containing the file to deserialize.</param>
            /// <param name="parentName">Name of the root element in the XML file.</param>
            /// <param name="elementName">Name of the element containing the wanted name-value pair data.</param>
            /// <param name="attributeName">Name of the attribute containing the wanted name.</param>
            public void Deserialize(
                XmlReader reader,
                string parentName,
                string elementName,
                string attributeName)
            {
                if (reader == null)
                {
                    throw new ArgumentNullException("reader");
                }

                if (string.IsNullOrEmpty(parentName))
                {
                    throw new ArgumentException("parentName is null or empty.");
                }

                if (string.IsNullOrEmpty(elementName))
                {
                    throw new ArgumentException("elementName null or empty.");
                }

                if (string.IsNullOrEmpty(attributeName))
                {
                    throw new ArgumentException("attributeName null or empty.");
                }

                // Clear the list before deserializing...
                _attributes.Clear();

                try
                {
                    // Read the file until there is nothing else to read...
                    while (reader.Read())
                    {
                        // Any node with this name matches, at any depth. An element without the
                        // name attribute is skipped.
                        if (reader.Name == elementName)
                        {
                            string attribName = reader.GetAttribute(attributeName);
                            // ReadString returns the element's text content, or an empty string
                            // when it has none.
                            string attribValue = reader.ReadString();

                            if (!string.IsNullOrEmpty(attribName) && attribValue != null)
                            {
                                // Values go in as read, bypassing the virtual Add. URL-encoded
                                // values written by Serialize therefore come back still encoded
                                // and are decoded by the subclass indexers. A repeated name throws
                                // ArgumentException.
                                _attributes.Add(attribName, attribValue);
                            }

                            attribName = null;
                            attribValue = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            /// <summary>
            /// Removes the first occurrence of a specific item with the attribute name given.
            /// </summary>
            /// <param name="name">Attribute name to locate in the collection.</param>
            /// <returns>True if the item is successfully removed, otherwise, false.</returns>
            public virtual bool Remove(
                string name)
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentException("name null or empty.");
                }

                if (!_attributes.ContainsKey(name))
                {
                    return false;
                }

                return _attributes.Remove(name);
            }

            /// <summary>
            /// Removes the first occurrence of a specific item with the attribute value given.
            /// </summary>
            /// <param name="value">Attribute value to locate in the collection.</param>
            /// <returns>True if the item is successfully removed, otherwise, false.</returns>
            protected virtual bool RemoveValue(string value)
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("value null or empty.");
                }

                if (!_attributes.ContainsValue(value))
                {
                    return false;
                }

                // When several keys share the value, only the first in sorted key order is
                // removed.
                string key = TryGetKey(value);
                bool result = false;

                if (key != string.Empty)
                {
                    result = _attributes.Remove(key);
                }

                return result;
            }

            /// <summary>
            /// Serializes the content of this class instance into an Xml database given.
            /// </summary>
            /// <param name="parentName">Name of the root element in the XML file.</param>
            /// <param name="elementName">Name of the element containing the wanted name-value pair data.</param>
            /// <param name="attributeName">Name of the attribute containing the wanted name.</param>
            public virtual void Serialize(
                XmlWriter writer,
                string parentName,
                string elementName,
                string attributeName)
            {
                if (writer == null)
                {
                    throw new ArgumentNullException("writer");
                }

                // Null is rejected, but an empty parentName is allowed. It writes the entries
                // straight into whatever element the writer currently has open.
                if (parentName == null)
                {
                    throw new ArgumentNullException("parentName");
                }

                if (string.IsNullOrEmpty(elementName))
                {
                    throw new ArgumentException("elementName null or empty.");
                }

                if (string.IsNullOrEmpty(attributeName))
                {
                    throw new ArgumentException("attributeName null or empty.");
                }

                // Write root element if the content is not inserted into parent element...
                if (!string.IsNullOrEmpty(parentName))
                {
                    writer.WriteStartElement(parentName);
                }

                foreach (KeyValuePair<string, string> kvp in _attributes)
                {
                    writer.WriteStartElement(elementName);
                    writer.WriteAttributeString(attributeName, kvp.Key);
                    // Values are written as stored, so the URL-encoding subclasses emit encoded
                    // text.
                    writer.WriteString(kvp.Value);
                    writer.WriteEndElement();
                }

                if (!string.IsNullOrEmpty(parentName))
                {
                    writer.WriteEndElement();
                }
            }

            /// <summary>
            /// Returns a string containing the attribute list in name-value pair form.
            /// </summary>
            /// <returns>Attributes as name-value pairs.</returns>
            public override string ToString()
            {
                // A comma is the default separator, and the list equality check compares lists in
                // this form.
                return ToString(",");
            }

            /// <summary>
            /// Returns a string containing the attribute list in name-value pair form.
            /// </summary>
            /// <param name="seperator">Attribute seperator character(s).</param>
            /// <returns>Attributes as name-value pairs.</returns>
            public virtual string ToString(string seperator)
            {
                StringBuilder result = new StringBuilder();
                int i = 0;

                if (this.Count == 0)
                {
                    return result.ToString();
                }

                // {a=1, b=2} with ";" gives "a=1;b=2", with no trailing separator.
                foreach (KeyValuePair<string, string> kvp in _attributes)
                {
                    result.Append(kvp.Key + "=" + kvp.Value);

                    // Add seperator if there are more items in the collection...
                    if (i < _attributes.Count - 1)
                    {
                        result.Append(seperator);
                    }

                    i++;
                }

                return result.ToString();
            }

            /// <summary>
            /// Returns an array of Name-value pairs.
            /// </summary>
            /// <param name="seperator">Attribute seperator character(s).</param>
            /// <returns>Collection of strings containing name-value pairs.</returns>
            public virtual string[] ToStrings(string seperator)
            {
                List<string> list = new List<string>();

                if (Count == 0)
                {
                    return list.ToArray();
                }

                foreach (KeyValuePair<string, string> kvp in _attributes)
                {
                    // Here the separator sits between name and value, not between entries as in
                    // ToString(string). ToStrings(":") on {a=1, b=2} gives ["a:1", "b:2"].
                    list.Add(kvp.Key + seperator + kvp.Value);
                }

                return list.ToArray();
            }

            /// <summary>
            /// Returns an array of Name-value pairs.
            /// </summary>
            /// <returns>Collection of strings containing name-value pairs.</returns>
            protected string[] ToStrings()
            {
                string[] result = new string[this.Count];
                int i = 0;

                if (this.Count == 0)
                {
                    return result;
                }

                foreach (KeyValuePair<string, string> kvp in _attributes)
                {
                    // "=" goes between name and value, the form Copy splits apart again.
                    result[i] = kvp.Key + "=" + kvp.Value;
                    i++;
                }

                return result;
            }

            /// <summary>
            /// Tries to locate a list item and return the key that corresponds with the value given.
            /// </summary>
            /// <param name="value">Value to attempt to match a key to.</param>
            /// <returns>Key of the matched value given, otherwise an empty string.</returns>
            protected string TryGetKey(string value)
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("value is null or empty.");
                }

                // An empty string is never a stored key, because Add, the indexer setter,
                // LoadString and Deserialize all reject empty names. That lets it mark "not
                // found".
                string result = string.Empty;

                foreach (KeyValuePair<string, string> kvp in _attributes)
                {
                    if (kvp.Value == value)
                    {
                        result = kvp.Key;
                        break;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Holds a name-value pair collection of URL namespaced data.
        /// </summary>
        public sealed class MetadataCollection : AttributesList
        {
            /// <summary>
            /// Gets or sets metadata for the specified namespace.
            /// </summary>
            /// <value>Name to query.</value>
            public override string this[string ns]
            {
                get
                {
                    // A missing namespace and an empty value both read as empty, and an empty
                    // value is returned without decoding.
                    if (!base.Contains(ns) || base[ns] == string.Empty)
                    {
                        return string.Empty;
                    }

                    // The setter stores values URL-encoded, so the getter decodes them.
                    return HttpUtility.UrlDecode(base[ns]);
                }
                set
                {
                    if (string.IsNullOrEmpty(ns))
                    {
                        throw new ArgumentException("ns is required.");
                    }

                    // UrlEncode turns "a b&c" into "a+b%26c". Null and empty values are stored
                    // unencoded.
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Encode the value to facilitate serializing it...
                        value = HttpUtility.UrlEncode(value);
                    }

                    if (base.Contains(ns))
                    {
                        base[ns] = value;
                    }
                    else
                    {
                        // base.Add rejects a null or empty value, so a new namespace cannot be
                        // created empty here. An existing one can be set empty through the branch
                        // above.
                        base.Add(ns, value);
                    }
                }
            }

            /// <summary>
            /// Adds a new item to the collection.
            /// </summary>
            /// <param name="ns">Namespace succinctly describing the group of metadata.</param>
            /// <param name="metadata">Metadata to record for the specified namespace.</param>
            public override void Add(
                string ns,
                string metadata)
            {
                if (string.IsNullOrEmpty(ns))
                {
                    throw new ArgumentException("ns is null or empty.");
                }

                if (string.IsNullOrEmpty(metadata))
                {
                    throw new ArgumentException("metadata is null or empty.");
                }

                base.Add(ns, HttpUtility.UrlEncode(metadata));
            }

            /// <summary>
            /// Determines whether the collection contains a specific namespace.
            /// </summary>
            /// <param name="ns">Namespace to locate in the collection.</param>
            /// <returns>True if the collection contains the namespace, otherwise false.</returns>
            public override bool Contains(string ns)
            {
                if (string.IsNullOrEmpty(ns))
                {
                    throw new ArgumentException("ns is null or empty.");
                }

                return base.Contains(ns);
            }

            /// <summary>
            /// Deserializes an XML string given into an instance of this class.
            /// </summary>
            /// <param name="xmlData">XML data to deserialize.</param>
            public void Deserialize(string xmlData)
            {
                if (string.IsNullOrEmpty(xmlData))
                {
                    throw new ArgumentException("xmlData is null or empty.");
                }

                // Read Xml from string into StringReader...
                StringReader stringReader = new StringReader(xmlData);

                // Create an XmlReader from the StringReader...
                XmlReader xmlReader = XmlReader.Create(stringReader);

                // These element and attribute names match Serialize, so its output can be read
                // back. Values stay in their stored, encoded form.
                Deserialize(xmlReader, "Metadata", "Extension", "ns");

                xmlReader = null;
                stringReader.Close();
                stringReader.Dispose();
                stringReader = null;
            }

            /// <summary>
            /// Returns an array of metadata namespaces.
            /// </summary>
            /// <returns>Array of strings containing the metadata namespaces.</returns>
            public string[] GetNamespaces(bool sort)
            {
                return GetKeys(sort);
            }

            /// <summary>
            /// Removes the first occurrence of the specific namespace given and the data it groups.
            /// </summary>
            /// <param name="ns">Namespace to locate in the collection.</param>
            /// <returns>True if the item is successfully removed, otherwise, false.</returns>
            public override bool Remove(string ns)
            {
                if (string.IsNullOrEmpty(ns))
                {
                    throw new ArgumentException("ns is null or empty.");
                }

                return base.Remove(ns);
            }

            /// <summary>
            /// Serializes the content of this class instance into an Xml string.
            /// </summary>
            /// <returns>Metadata as serialized Xml.</returns>
            public string Serialize()
            {
                // Configure the xml writer...
                XmlWriterSettings writerSettings = new XmlWriterSettings();
                // No XML declaration is written at fragment level, so the result can be embedded
                // in another document.
                writerSettings.ConformanceLevel = ConformanceLevel.Fragment;

                StringBuilder result = new StringBuilder();
                XmlWriter writer = XmlWriter.Create(result, writerSettings);

                // An empty collection still yields an empty Metadata element.
                base.Serialize(writer, "Metadata", "Extension", "ns");

                // Flushing moves buffered output into the StringBuilder before it is read.
                writer.Flush();
                writer = null;
                writerSettings = null;

                return result.ToString();
            }

            /// <summary>
            /// Serializes the content of this class instance into an Xml database given.
            /// </summary>
            public override void Serialize(
                XmlWriter writer,
                string parentName,
                string elementName,
                string attributeName)
            {
                base.Serialize(writer, parentName, elementName, attributeName);
            }
        }

        /// <summary>
        /// Holds a name-value pair collection of HTML form post data.
        /// </summary>
        public sealed class UrlEncodedNameValuePairsCollection : AttributesList
        {
            /// <summary>
            /// Gets or sets the value of the specified attribute key.
            /// </summary>
            /// <value>Key to query.</value>
            public override string this[string name]
            {
                get
                {
                    if (!base.Contains(name) || base[name] == string.Empty)
                    {
                        return string.Empty;
                    }

                    return HttpUtility.UrlDecode(base[name]);
                }
                set
                {
                    if (string.IsNullOrEmpty(name))
                    {
                        throw new ArgumentException("Name is required.");
                    }

                    if (!string.IsNullOrEmpty(value))
                    {
                        // Encode the value to facilitate serializing it...
                        value = HttpUtility.UrlEncode(value);
                    }

                    if (base.Contains(name))
                    {
                        base[name] = value;
                    }
                    else
                    {
                        // base.Add calls AttributesList.Add directly, not the override below, so
                        // the value is encoded once rather than twice.
                        base.Add(name, value);
                    }
                }
            }

            /// <summary>
            /// Adds an item to the collection.
            /// </summary>
            /// <param name="name">Name of the attribute.</param>
            /// <param name="value">Value of the attribute.</param>
            public override void Add(
                string name,
                string value)
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentException("name is null or empty.");
                }

                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("value is null or empty.");
                }

                // Values added here are stored URL-encoded and decoded by the indexer getter.
                base.Add(name, HttpUtility.UrlEncode(value));
            }

            /// <summary>
            /// Determines whether the collection contains a specific attribute name.
            /// </summary>
            /// <param name="name">Item to locate in the collection.</param>
            /// <returns>True if the collection contains the attribute name, otherwise false.</returns>
            public override bool Contains(string name)
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentException("name is null or empty.");
                }

                return base.Contains(name);
            }

            /// <summary>
            /// Deserializes an XML string given into an instance of this class.
            /// </summary>
            /// <param name="xmlData">XML data to deserialize.</param>
            public void Deserialize(string xmlData)
            {
                if (string.IsNullOrEmpty(xmlData))
                {
                    throw new ArgumentException("xmlData is null or empty.");
                }

                // Read Xml from string into StringReader...
                StringReader stringReader = new StringReader(xmlData);

                // Create an XmlReader from the StringReader...
                XmlReader xmlReader = XmlReader.Create(stringReader);

                // The names match Serialize, so its output can be read back. Values stay encoded
                // until read through the indexer.
                Deserialize(xmlReader, "UrlEncodedNameValuePairsCollection", "Value", "name");

                xmlReader = null;
                stringReader.Close();
                stringReader.Dispose();
                stringReader = null;
            }

            /// <summary>
            /// Returns an array of attribute names.
            /// </summary>
            /// <returns>Array of strings containing the attribute names.</returns>
            public string[] GetNames(bool sort)
            {
                return GetKeys(sort);
            }

            /// <summary>
            /// Removes the first occurrence of a specific attribute name.
            /// </summary>
            /// <param name="name">Item to locate in the collection.</param>
            /// <returns>True if the item is successfully removed, otherwise, false.</returns>
            public override bool Remove(string name)
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentException("name is null or empty.");
                }

                return base.Remove(name);
            }

            /// <summary>
            /// Serializes the content of this class instance into an Xml string.
            /// </summary>
            /// <returns>Collection data as XML.</returns>
            public string Serialize()
            {
                // Configure the xml writer...
                XmlWriterSettings writerSettings = new XmlWriterSettings();
                writerSettings.ConformanceLevel = ConformanceLevel.Fragment;

                StringBuilder result = new StringBuilder();
                XmlWriter writer = XmlWriter.Create(result, writerSettings);

                // An empty collection still yields an empty UrlEncodedNameValuePairsCollection
                // element, and the flush below is needed before the StringBuilder is read.
                base.Serialize(writer, "UrlEncodedNameValuePairsCollection", "Value", "name");

                writer.Flush();
                writer = null;
                writerSettings = null;

                return result.ToString();
            }

            /// <summary>
            /// Serializes the content of this class instance into an Xml database given.
            /// </summary>
            public override void Serialize(
                XmlWriter writer,
                string parentName,
                string elementName,
                string attributeName)
            {
                base.Serialize(writer, parentName, elementName, attributeName);
            }
        }
    }
}
