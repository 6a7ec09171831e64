using DirectDataLink.Entities;
using System.Xml;

namespace DirectDataLink
{
    /// <summary>
    /// Provides helpers for stream conversion and inspecting DDL XML responses.
    /// </summary>
    public static class Miscellaneous
    {
        #region XPath Definition

        /// <summary>
        /// Any element under trace matches, whatever its name, so a trace entry alone marks the
        /// response as an error.
        /// </summary>
        private const string XPATH_TRACE_RESPONSE_TELEGRAME = "//root/event/trace/*";
        private const string XPATH_RESULT_RESPONSE_TELEGRAME = "//root/event/result";

        #endregion XPath Definition

        /// <summary>
        /// Converts a string to a readable stream using UTF-8 encoding.
        /// </summary>
        /// <param name="s">The input string.</param>
        /// <returns>A <see cref="Stream"/> over the string content.</returns>
        private static Stream ToStream(this string s)
        {
            return s.ToStream(System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// Converts a string to a readable stream using the specified encoding.
        /// </summary>
        /// <param name="s">The input string.</param>
        /// <param name="encoding">The encoding to use.</param>
        /// <returns>A <see cref="Stream"/> over the encoded string.</returns>
        public static Stream ToStream(this string s, System.Text.Encoding encoding)
        {
            // A null string gives an empty stream, which XmlDocument.Load rejects with an
            // XmlException.
            return new MemoryStream(encoding.GetBytes(s??""));
        }

        /// <summary>
        /// Determines whether the DDL XML response indicates an error (either trace or non-zero result code).
        /// </summary>
        /// <param name="message">The raw XML string received from the DDL interface.</param>
        /// <returns><c>true</c> if an error has been detected; otherwise <c>false</c>.</returns>
        public static bool ErrorOccurred(string message)
        {
            // A null or malformed message throws from Load rather than returning false.
            using (StreamReader reader = new StreamReader(message.ToStream(), System.Text.Encoding.UTF8))
            {
                //Parsing response XML telegram
                XmlDocument xDoc = new XmlDocument();

                //Load into a XMLDocument object
                xDoc.Load(reader);

                //Detect errors or warnings
                if (xDoc.SelectSingleNode(XPATH_TRACE_RESPONSE_TELEGRAME) is XmlElement)
                {
                    return true;
                }

                // A missing or empty returnCode counts as success; a non-integer one throws
                // FormatException. A returnCode of 3 gives true.
                if (xDoc.SelectSingleNode(XPATH_RESULT_RESPONSE_TELEGRAME) is XmlElement element &&
                    !string.IsNullOrEmpty(element.GetAttribute("returnCode")) &&
                    XmlConvert.ToInt32(element.GetAttribute("returnCode")) != default)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Extracts a list of <see cref="ResponseError"/> from the DDL response XML, including trace entries and non-zero result code.
        /// </summary>
        /// <param name="message">The raw XML string received from the DDL interface.</param>
        /// <returns>List of detected response errors or an empty list if none were found.</returns>
        public static List<ResponseError> ExtractMessageErrors(string message)
        {
            List<ResponseError> responseErrors = new List<ResponseError>();

            using (StreamReader reader = new StreamReader(message.ToStream(), System.Text.Encoding.UTF8))
            {
                //Parsing response XML telegram
                XmlDocument doc = new XmlDocument();

                //Load into a XMLDocument object
                doc.Load(reader);

                //Get result
                if (doc.SelectSingleNode(XPATH_RESULT_RESPONSE_TELEGRAME) is XmlElement resultElement &&
                    !string.IsNullOrEmpty(resultElement.GetAttribute("returnCode")) &&
                    XmlConvert.ToInt32(resultElement.GetAttribute("returnCode")) != default)
                {
                    // Text is the inner text of the result element, not an attribute.
                    responseErrors.Add(new ResponseError()
                    {
                        Code = resultElement.GetAttribute("returnCode"),
                        Text = resultElement.InnerText,
                        Source = "Receiver process",
                        SourceCode = "ReturnCode"
                    });
                }

                // Relative to the document element, so this matches whatever the root is named,
                // unlike the //root paths above; only the first trace element is read.
                if (doc.DocumentElement!.SelectSingleNode("event/trace") is XmlElement traceElement)
                {
                    foreach (XmlElement child in traceElement.ChildNodes)
                    {
                        // Attributes that are missing or empty leave the ResponseError defaults in
                        // place.
                        ResponseError responseError = new ResponseError();

                        if (!string.IsNullOrEmpty(child.GetAttribute("code")))
                        {
                            responseError.Code = child.GetAttribute("code");
                        }

                        if (!string.IsNullOrEmpty(child.GetAttribute("text")))
                        {
                            responseError.Text = child.GetAttribute("text");
                        }

                        if (!string.IsNullOrEmpty(child.GetAttribute("source")))
                        {
                            responseError.Source = child.GetAttribute("source");
                        }

                        // The element name, such as trace or error, records which kind of entry
                        // this was.
                        responseError.SourceCode = child.Name;

                        responseErrors.Add(responseError);
                    }
                }
            }

            return responseErrors;
        }
    }
}
