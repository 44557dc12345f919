/*
 * Exercises the collection, conversion, media and XSLT helpers through their public calls: each
 * test builds values, sends them through a save-and-load or copy path, and checks that the result
 * matches. Each collection Serialize is paired with the matching Deserialize or Copy on a fresh
 * instance, so a round trip fails if either side drops or changes a value. The transform test
 * writes its stylesheet and input into a per-test folder from TestFiles.Folder and reads the
 * produced files back from disk.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using Xunit;

namespace Evrelix.Tests
{
    public class CollectionsTests
    {
        [Fact]
        public void AttributesListRoundTrips()
        {
            Collections.AttributesList list = new Collections.AttributesList();
            list.Add("b", "2");
            list.Add("a", "1");
            // The indexer setter adds a key that is not yet present, just as Add does.
            list["c"] = "3";
            Assert.Equal("2", list["b"]);
            // A missing key reads as an empty string rather than throwing.
            Assert.Equal(string.Empty, list["missing"]);
            // Keys were added as b, a, c, yet the text lists a, b, c, so ToString orders entries
            // by name. Its argument is the separator placed between pairs.
            Assert.Equal("a=1;b=2;c=3", list.ToString(";"));

            Collections.AttributesList loaded = new Collections.AttributesList();
            loaded.LoadString("x=9|y=8", "|");
            // Without an argument ToString joins pairs with a comma. LoadString splits on the
            // separator it is given, here a vertical bar.
            Assert.Equal("x=9,y=8", loaded.ToString());
            loaded.Copy(list);
            // Copy replaces the contents: x and y from LoadString are gone and only the three
            // copied pairs remain.
            Assert.Equal("a=1,b=2,c=3", loaded.ToString());

            StringBuilder xml = new StringBuilder();
            // Fragment conformance lets the writer accept output that has no single document root.
            using (XmlWriter writer = XmlWriter.Create(xml, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
            {
                // The three strings name the outer element, the per-entry element and the
                // attribute that holds each key. Deserialize below is given the same three to read
                // it back.
                list.Serialize(writer, "List", "Item", "name");
            }

            Collections.AttributesList read = new Collections.AttributesList();
            read.Deserialize(XmlReader.Create(new StringReader(xml.ToString())), "List", "Item", "name");
            Assert.Equal(list.ToString(), read.ToString());
            // Remove reports success for a present key, and Count drops from three to two.
            Assert.True(read.Remove("a"));
            Assert.Equal(2, read.Count);
        }

        [Fact]
        public void EncodedCollectionsKeepTheirValues()
        {
            Collections.MetadataCollection metadata = new Collections.MetadataCollection();
            // These values hold plus, percent, space and ampersand characters, which URL or XML
            // encoding would change, so an equal read-back shows the encoding is undone on load.
            metadata.Add("urn:lang", "c++ 100%");
            metadata["urn:note"] = "a b&c";
            Assert.Equal("c++ 100%", metadata["urn:lang"]);
            Collections.MetadataCollection metadataRead = new Collections.MetadataCollection();
            metadataRead.Deserialize(metadata.Serialize());
            Assert.Equal("a b&c", metadataRead["urn:note"]);
            // GetNamespaces returns both keys, urn:lang before urn:note.
            Assert.Equal(new[] { "urn:lang", "urn:note" }, metadataRead.GetNamespaces(true));

            Collections.UrlEncodedNameValuePairsCollection pairs = new Collections.UrlEncodedNameValuePairsCollection();
            pairs.Add("q", "x=1 & y");
            Collections.UrlEncodedNameValuePairsCollection copy = new Collections.UrlEncodedNameValuePairsCollection();
            // Copy between two encoded collections keeps the value readable as plain text, not in
            // its encoded form.
            copy.Copy(pairs);
            Assert.Equal("x=1 & y", copy["q"]);
            Collections.AttributesList plain = new Collections.AttributesList();
            plain.Add("k", "v=w");
            Collections.AttributesList plainCopy = new Collections.AttributesList();
            // A plain AttributesList keeps an equals sign inside a value through Copy, so the
            // value is not split at the second equals sign.
            plainCopy.Copy(plain);
            Assert.Equal("v=w", plainCopy["k"]);
            Collections.UrlEncodedNameValuePairsCollection pairsRead = new Collections.UrlEncodedNameValuePairsCollection();
            // The parameterless Serialize produces a value that the parameterless Deserialize
            // reads back unchanged.
            pairsRead.Deserialize(pairs.Serialize());
            Assert.Equal("x=1 & y", pairsRead["q"]);
        }

        [Fact]
        public void EncodedCollectionsSerializeIntoAWriter()
        {
            Collections.MetadataCollection metadata = new Collections.MetadataCollection();
            metadata.Add("urn:a", "1");
            Collections.UrlEncodedNameValuePairsCollection pairs = new Collections.UrlEncodedNameValuePairsCollection();
            pairs.Add("p", "2");

            StringBuilder xml = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(xml, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
            {
                // Both collections write into one fragment writer, one after the other.
                metadata.Serialize(writer, "M", "E", "ns");
                pairs.Serialize(writer, "P", "V", "name");
            }

            // Keys land in the named attribute and values as element text, with nothing else
            // written between or around the two lists.
            Assert.Equal("<M><E ns=\"urn:a\">1</E></M><P><V name=\"p\">2</V></P>", xml.ToString());
        }

        [Fact]
        public void Conversions()
        {
            // Each temperature check compares to six decimal places: 100 °C is 100 × 9/5 + 32 =
            // 212 °F, and 273.15 K is 0 °C.
            Assert.Equal(212, Conversion.Temperature.CelsiusToFahrenheit(100), 6);
            Assert.Equal(0, Conversion.Temperature.KelvinToCelsius(273.15), 6);
            // Rankine is checked only as a round trip from Celsius and back.
            Assert.Equal(100, Conversion.Temperature.RankineToCelsius(Conversion.Temperature.CelsiusToRankine(100)), 6);
            // Output is uppercase hex, two digits per byte, while StringToBytes accepts lowercase.
            // An odd-length string such as ABC is refused with ArgumentException.
            Assert.Equal("00FF10", Conversion.Base16.BytesToString(new byte[] { 0, 255, 16 }));
            Assert.Equal(new byte[] { 0, 255, 16 }, Conversion.Base16.StringToBytes("00ff10"));
            Assert.Throws<ArgumentException>(() => Conversion.Base16.StringToBytes("ABC"));
            // The alpha value of 128 is dropped, leaving only the red, green and blue bytes.
            Assert.Equal("#FF0000", Conversion.ColorToString(Color.FromArgb(128, 255, 0, 0)));
            // The expected text is built with the same P1 format in the current culture, so the
            // check holds in any locale.
            Assert.Equal((0.125M).ToString("P1"), Conversion.DecimalToPercent(0.125M, 1));
            // With the flag set to true, padding and case are ignored and " friday " parses. With
            // false, lowercase friday does not match and the supplied default, Monday, comes back.
            Assert.Equal(DayOfWeek.Friday, Conversion.TryParseEnumeration(typeof(DayOfWeek), " friday ", true, DayOfWeek.Monday));
            Assert.Equal(DayOfWeek.Monday, Conversion.TryParseEnumeration(typeof(DayOfWeek), "friday", false, DayOfWeek.Monday));
        }

        [Fact]
        public void MediaElementInfoRoundTrips()
        {
            Media.MediaElementInfo info = new Media.MediaElementInfo();
            info.Title = "Clip";
            // Angle brackets in the description must survive serialization unchanged.
            info.Description = "A <short> clip";
            info.Width = 640;
            info.Height = 480;
            // 5000000000 is above Int32.MaxValue, so the round trip shows that Length keeps all 64
            // bits.
            info.Length = 5000000000L;
            info.LengthUnit = Media.MediaLengthUnit.Frames;

            // The constructor that takes the serialized form rebuilds the object.
            Media.MediaElementInfo read = new Media.MediaElementInfo(info.Serialize());
            Assert.Equal("Clip", read.Title);
            Assert.Equal("A <short> clip", read.Description);
            Assert.Equal(640, read.Width);
            Assert.Equal(480, read.Height);
            Assert.Equal(5000000000L, read.Length);
            Assert.Equal(Media.MediaLengthUnit.Frames, read.LengthUnit);
        }

        [Fact]
        public void XslTransformsWriteTheOutputFile()
        {
            string folder = TestFiles.Folder();
            string xslt = Path.Combine(folder, "t.xsl");
            // A minimal stylesheet that copies the v attribute of the root in element into an out
            // element.
            File.WriteAllText(xslt, "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:template match=\"/\"><out><xsl:value-of select=\"/in/@v\"/></out></xsl:template></xsl:stylesheet>");
            string source = Path.Combine(folder, "in.xml");
            File.WriteAllText(source, "<in v=\"doc\"/>");

            // The output goes into a sub folder that does not exist yet, so the call must create
            // it.
            Xml.TransformDocument(source, xslt, Path.Combine(folder, "sub", "doc.xml"), true);
            Assert.Contains("<out>doc</out>", File.ReadAllText(Path.Combine(folder, "sub", "doc.xml")));

            string current = Directory.GetCurrentDirectory();
            // TransformString is given a relative output path, so the current directory is
            // switched to the test folder. It is restored in finally because it is process-wide.
            Directory.SetCurrentDirectory(folder);
            try
            {
                Xml.TransformString("<in v=\"text\"/>", xslt, "out.xml", true);
                // This call passes false, and afterwards the file still holds text, not again, so
                // with false an existing output file is left as it is.
                Xml.TransformString("<in v=\"again\"/>", xslt, "out.xml", false);
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
            }

            Assert.Contains("<out>text</out>", File.ReadAllText(Path.Combine(folder, "out.xml")));

            // A stylesheet that fails to load lets go of the output file all the same.
            File.WriteAllText(Path.Combine(folder, "bad.xsl"), "not a stylesheet");
            string failed = Path.Combine(folder, "failed.xml");
            Assert.ThrowsAny<Exception>(() => Xml.TransformString("<in v=\"x\"/>", Path.Combine(folder, "bad.xsl"), failed, true));
            // FileMode.Open needs the file to exist, and FileShare.None fails while any other
            // handle to it is open, so this line throws if the failed transform kept the file
            // open.
            File.Open(failed, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }
    }
}
