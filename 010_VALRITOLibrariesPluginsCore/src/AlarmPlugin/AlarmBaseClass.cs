/*
 * Turns an alarm model into XML and transforms XML text with an XSLT stylesheet. ToXml serializes
 * whatever derived model it is called on. TransformMessage works in three steps: it loads the
 * stylesheet, then parses the body once just to check it, then runs the transform. Each step wraps
 * its own failure in a separate exception type, and the first two also carry the line and position
 * of the error.
 */
using VALRITO.Libraries.Plugins.Core.AlarmPlugin.Interfaces;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;

namespace VALRITO.Libraries.Plugins.Core.AlarmPlugin
{
    /// <summary>
    /// Basisklasse für alle Modelle der Alarmschnittstelle.
    /// </summary>
    [System.Serializable()]
    public class AlarmBaseClass : IAlarmBaseClass
    {
        #region Methoden

        /// <summary>
        /// Erzeugt einen Xml-String aus einem Opject-Instanz.
        /// </summary>
        /// <returns></returns>
        public string ToXml()
        {
            using (var stream = new MemoryStream())
            {
                // Using GetType() rather than the base type means a derived model such as
                // LightResource is serialized with its own properties and XmlRoot name.
                var serializer = new XmlSerializer(GetType());

                serializer.Serialize(stream, this);
                // After Serialize the stream sits at its end, so without rewinding, ReadToEnd
                // would return an empty string.
                stream.Position = 0;

                return new StreamReader(stream).ReadToEnd();
            }
        }


        /// <summary>
        /// Transformiert eine Nachricht mit einem Stylesheet.
        /// </summary>
        /// <param name="xsltBody">Inhalt des Stylesheets.</param>
        /// <param name="body">Inhalt welcher transformiert werden soll.</param>
        /// <returns>Transformierte Nachricht.</returns>
        public string TransformMessage(string xsltBody, string body)
        {
            using (XmlReader xsl = XmlReader.Create(new StringReader(xsltBody)), xml = XmlReader.Create(new StringReader(body)))
            {
                using (StringWriter writer = new StringWriter())
                {
                    // Without the XML declaration, the returned text holds only what the
                    // stylesheet produces.
                    var xmlWriterSettings = new XmlWriterSettings() { OmitXmlDeclaration = true };
                    using (XmlWriter res = XmlWriter.Create(writer, xmlWriterSettings))
                    {
                        XslCompiledTransform transformer = new XslCompiledTransform();
                        // Inline scripts and the document() function are turned off for every
                        // stylesheet loaded here.
                        XsltSettings settings = new XsltSettings
                        {
                            EnableScript = false,
                            EnableDocumentFunction = false
                        };

                        try
                        {
                            transformer.Load(xsl, settings, null);
                        }
                        catch (XsltException e)
                        {
                            throw new TransformMessageStylesheetException("Error reading the Stylesheet", e)
                            {
                                LineNumber = e.LineNumber,
                                LinePosition = e.LinePosition
                            };
                        }
                        try
                        {
                            XmlDocument inDoc = new XmlDocument();
                            // This document is thrown away. Parsing it only reports a malformed
                            // body with its line and position before the transform runs; the
                            // transform reads the body again through its own reader.
                            inDoc.LoadXml(body);
                        }
                        catch (XmlException e)
                        {
                            throw new TransformMessageBodyException("Error reading the body", e)
                            {
                                LineNumber = e.LineNumber,
                                LinePosition = e.LinePosition,
                            };
                        }


                        try
                        {
                            transformer.Transform(xml, res);
                        }
                        catch (Exception e)
                        {
                            // Any failure during the transform itself is wrapped here, with no
                            // position information.
                            throw new TransformMessageException("Error transforming message with the Stylesheet", e);
                        }
                    }

                    // The writer is read only after the XmlWriter block has been disposed, which
                    // flushes its buffered output into the StringWriter.
                    return writer.ToString();
                }
            }
        }
        #endregion
    }
}
