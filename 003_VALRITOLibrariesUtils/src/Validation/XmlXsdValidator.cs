/*
 * Validates an XML stream against one XSD stream and collects each validation warning and error as
 * an Error entry titled WARNING or ERROR, with a line and position message. IsValidXmlEx resets
 * the counter and the list, then reads the whole document so the reader raises validation events
 * into Rs_ValidationEventHandler. It returns true only when no event fired and nothing threw. Both
 * fields are instance state that each call rewrites, so one instance should run one validation at
 * a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using VALRITO.Libraries.Models.Generic.Api.Collection_Json;

namespace VALRITO.Libraries.Utils.Validation
{
    public class XmlXsdValidator
    {
        /// <summary>
        /// Null after a call that raised no events and no exception, not an empty list.
        /// </summary>
        public List<Error> Errors
        {
            get { return errors; }
        }

        private int nErrors;
        private List<Error> errors;

        /// <summary>
        /// Check if an xml document is valid against an xsd
        /// </summary>
        /// <param name="strXmlLocation">Stream containing the .xml</param>
        /// <param name="strXsdLocation">Stream containing the .xsd</param>
        /// <returns>True if valid according to the XSD</returns>
        public bool IsValidXmlEx(Stream strXmlLocation, Stream strXsdLocation)
        {
            var boolean = false;
            // Reset on each call so that results from an earlier document do not carry over.
            nErrors = 0;
            errors = null;

            try
            {
                var rs = new XmlReaderSettings
                    {
                        ValidationType = ValidationType.Schema
                    };

                // ReportValidationWarnings sends warnings to the handler, where they count toward
                // nErrors, so a document with only warnings is reported as invalid.
                rs.ValidationFlags |= XmlSchemaValidationFlags.ProcessSchemaLocation |
                                      XmlSchemaValidationFlags.ReportValidationWarnings;
                rs.ValidationEventHandler += Rs_ValidationEventHandler;


                // A null namespace makes the schema set use the schema's own targetNamespace.
                rs.Schemas.Add(null, XmlReader.Create(strXsdLocation));

                using (var r = XmlReader.Create(strXmlLocation, rs))
                {
                    // Validation happens as a side effect of Read; the empty loop only drives the
                    // reader to the end of the document.
                    do
                    {
                    } while (r.Read());
                }

                if (nErrors <= 0) boolean = true;
            }
            catch (Exception e)
            {
                // Malformed XML or an unreadable schema lands here. Entries the handler already
                // added are kept, and this one is appended after them.
                if (errors == null)
                {
                    errors = new List<Error>();
                }
                var error = new Error
                    {
                        Title = "ERROR",
                        Message = e.Message
                    };
                errors.Add(error);

                boolean = false;
            }
            return boolean;
        }

        private void Rs_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            if (errors == null)
            {
                errors = new List<Error>();
            }

            var error = new Error();
            if (e.Severity == XmlSeverityType.Warning)
            {
                error.Title = "WARNING";
            }
            else
            {
                error.Title = "ERROR";
            }
            // Every event counts, whether warning or error.
            nErrors++;
            error.Message = string.Format("Line {0}, position {1}, Message: '{2}'", e.Exception.LineNumber,
                                          e.Exception.LinePosition, e.Exception.Message);
            errors.Add(error);
        }
    }
}
