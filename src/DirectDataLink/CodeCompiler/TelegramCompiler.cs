/*
 * Fills an XML request template with variable values and returns it as an indented request
 * telegram. TryGenerateRequestTelegram stores the caller's values and the parsed document in
 * fields that the private helpers then read. It works in two ordered passes over the element tree.
 * First, each element whose attribute names a Struct request variable is replaced by one copy per
 * value. Second, every variable reference left in any attribute is substituted. Failures are
 * turned into a fixed error response, and the message is passed back through errorMessage.
 */
using DirectDataLink.Entities;
using DirectDataLink.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace DirectDataLink.CodeCompiler
{
    public class TelegramCompiler
    {
        private readonly MethodFactorySettings methodFactory;
        private readonly Operation operation;
        /// <summary>
        /// Set at the start of each TryGenerateRequestTelegram call and read by both passes; holds
        /// the caller-supplied values, matched by Name against variable aliases.
        /// </summary>
        private List<CompilerVariable> pcVariables;
        /// <summary>
        /// Kept in a field so GenerateErrorResponse can copy the header element from whatever was
        /// loaded before a failure occurred.
        /// </summary>
        private XmlDocument requestDocument;

        public TelegramCompiler(MethodFactorySettings methodFactory, Operation operation)
        {
            this.methodFactory = methodFactory;
            this.operation = operation;
        }

        /// <summary>
        /// XmlTemplate is both input and output. A null or empty template loads no root element, so
        /// the result is the bare empty response. Struct expansion must run before attribute
        /// substitution, so that the cloned elements also get their remaining references replaced.
        /// </summary>
        public void TryGenerateRequestTelegram(List<CompilerVariable> pcVariables, ref string XmlTemplate, ref string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                this.pcVariables = pcVariables;

                this.requestDocument = this.GetXmlDocumentFromStringXML(XmlTemplate);
                if (this.requestDocument.DocumentElement != null)
                {
                    this.PrepareStructVariables(this.requestDocument.DocumentElement);
                    this.PrepareAndParse_Attributes(this.requestDocument.DocumentElement);
                    XmlTemplate = ToIndentedString(this.requestDocument.InnerXml);
                }
                else
                    XmlTemplate = this.GenerateEmptyResponse();
            }
            catch (Exception ex)
            {
                XmlTemplate = this.GenerateErrorResponse();     //Error, set empty response
                // Only one level of inner exception is added, for example the message of the
                // exception wrapped by GetXmlDocumentFromStringXML.
                errorMessage = ex.InnerException != null ? ex.Message + Environment.NewLine + ex.InnerException.Message : ex.Message;
            }
        }

        #region Prepare/Execute Struct Variable
        private void PrepareStructVariables(XmlElement rootElement)
        {
            try
            {
                foreach (XmlAttribute xAttr in rootElement.Attributes)
                {
                    this.PrepareStructVariables(xAttr);
                }
                // ToList takes a snapshot because expanding a child appends clones to this element
                // and removes the child. Iterating the live ChildNodes would fail or visit the new
                // copies.
                foreach (var xEle in rootElement.ChildNodes.OfType<XmlElement>().ToList())
                {
                    this.PrepareStructVariables(xEle);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Acts only when an operation is set, the attribute value holds a variable reference and
        /// the owner element has an element parent, so the root element is never expanded. An
        /// unknown alias throws. A known alias of a non-Struct type is left for the attribute pass.
        /// A Struct with no caller value throws.
        /// </summary>
        private void PrepareStructVariables(XmlAttribute xAttribute)
        {
            //Identificar variaveis Struct

            var xElement = xAttribute.OwnerElement;
            var xParent = xElement.ParentNode as XmlElement;
            if (this.operation != null && this.methodFactory.ContainsVariable(xAttribute.Value) && xParent != null)
            {
                var variableAlias = this.methodFactory.ExtactVariableNameFromSourceCode(xAttribute.Value);
                var methodCallSyntax = this.methodFactory.GetVariableCallSyntax(variableAlias);
                // The lookup matches the exact alias only, unlike GetVariableByAlias, which also
                // accepts the indexed form.
                var variable = this.operation.RequestVariables.FirstOrDefault(v => v.Alias == variableAlias);
                if (variable != null)
                {
                    if (variable.Type == VariableTypeEnum.Struct)
                    {
                        var structVariable = this.pcVariables.FirstOrDefault(v => v.Name == variable.Alias);
                        if (structVariable != null)
                            this.PrepareStructVariable(xElement, xParent, structVariable);
                        else
                            throw new Exception(string.Format(ApplicationResource.error_IndefinedVariable, variable.Alias));
                    }
                }
                else
                    throw new Exception(string.Format(ApplicationResource.error_IndefinedVariable, methodCallSyntax));
            }
        }

        /// <summary>
        /// The pattern is anchored only at the end. "Items[i]" matches, but "Items[1][i]" does not,
        /// because the character before "[i]" is "]".
        /// </summary>
        private bool IsInitStructSyntax(string syntax)
        {
            // Variable[Index1]
            return Regex.Match(syntax, @"[a-zA-Z0-9_]+\[[a-zA-Z0-9_]+\]$").Success;
        }

        private void PrepareStructVariable(XmlElement xElement, XmlElement xParent, CompilerVariable pcVariable)
        {
            this.CloneXmlElementEndParseStructVariable(xElement, xParent, pcVariable);
        }

        /// <summary>
        /// The copies are appended after the parent's existing children, not at the original
        /// element's position. With Values "A" and "B", two copies are added, one holding A and one
        /// holding B, and the original is removed. With no values, the element is simply removed.
        /// </summary>
        private void CloneXmlElementEndParseStructVariable(XmlElement xElement, XmlElement xParent, CompilerVariable pcVariable)
        {
            foreach (var value in pcVariable.Values)
            {
                var xChild = xElement.CloneNode(true) as XmlElement;
                xParent.AppendChild(xChild);
                foreach (XmlAttribute xChildAttribute in xChild.Attributes)
                {
                    if (this.methodFactory.ContainsVariable(xChildAttribute.Value))
                    {
                        // Replace swaps every occurrence of the struct's call syntax in this
                        // attribute for the current value.
                        xChildAttribute.Value = xChildAttribute.Value.Replace(this.methodFactory.GetVariableCallSyntax(pcVariable.Name), value);
                    }
                }
            }
            xParent.RemoveChild(xElement);
        }

        #endregion


        #region Element Attributes Syntax

        /// <summary>
        /// Depth-first: an element's attributes are handled before its children. This pass adds and
        /// removes no nodes, so the live ChildNodes collection is iterated directly.
        /// </summary>
        private void PrepareAndParse_Attributes(XmlElement rootElement)
        {
            try
            {
                foreach (XmlAttribute attr in rootElement.Attributes)
                {
                    attr.Value = this.Prepare_AttributeValue(attr.Value);
                }
                foreach (var xElement in rootElement.ChildNodes.OfType<XmlElement>())
                {
                    this.PrepareAndParse_Attributes(xElement);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private string Prepare_AttributeValue(string attributeValue)
        {
            return this.ParseAllAttributeVariable(attributeValue);
        }

        /// <summary>
        /// Each call resolves the reference the factory extracts, replaces its call syntax, then
        /// recurses on the result until no reference remains. A Constant takes its value from the
        /// operation's definition; any other type takes the caller's value whose Name equals the
        /// variable's alias.
        /// </summary>
        private string ParseAllAttributeVariable(string attributeValue)
        {
            string parsedAttributeValue = string.Empty;

            if (this.operation != null && this.methodFactory.ContainsVariable(attributeValue))
            {
                var variableAlias = this.methodFactory.ExtactVariableNameFromSourceCode(attributeValue);
                var methodCallSyntax = this.methodFactory.GetVariableCallSyntax(variableAlias);
                // For an indexed alias such as "Items[1][i]", this can return the Struct "Items".
                // The caller value named "Items" then replaces the call syntax built from the full
                // indexed alias.
                var variable = this.GetVariableByAlias(variableAlias);
                if (variable != null)
                {
                    if (variable.Type == VariableTypeEnum.Constant)
                        parsedAttributeValue = attributeValue.Replace(methodCallSyntax, variable.Value);
                    else
                    {
                        var pcVariable = this.pcVariables.FirstOrDefault(v => v.Name == variable.Alias);
                        if (pcVariable != null)
                            parsedAttributeValue = attributeValue.Replace(methodCallSyntax, pcVariable.Value);
                        else
                            throw new Exception(string.Format(ApplicationResource.error_IndefinedVariable, variable.Alias));
                    }
                    return this.ParseAllAttributeVariable(parsedAttributeValue);
                }
                else
                    throw new Exception(string.Format(ApplicationResource.error_IndefinedVariable, methodCallSyntax));
            }

            // Reached when no operation is set or the value holds no reference, so the text is
            // returned unchanged.
            return attributeValue;
        }
        #endregion


        #region XML
        /// <summary>
        /// Splits at the last separator: the part before it is an element XPath and the part after
        /// is an attribute name. Any failure, such as no separator (index -1) or no matching node,
        /// yields an empty string.
        /// </summary>
        private string GetAttributeValueUsingXPath(XmlDocument xDoc, string xPath)
        {
            try
            {
                var lastXPathSeparatorIndex = xPath.LastIndexOf(this.methodFactory.XPathSeparator);
                string[] strPath_AtributeName = { xPath.Substring(0, lastXPathSeparatorIndex), xPath.Substring(lastXPathSeparatorIndex + 1) };

                return (xDoc.SelectSingleNode(strPath_AtributeName[0]) as XmlElement).GetAttribute(strPath_AtributeName[1]);
            }
            catch
            {
                return string.Empty;
            }
        }

        private XmlDocument GetXmlDocumentFromStringXML(string xml)
        {
            XmlDocument xmlDocument;
            try
            {
                xmlDocument = new XmlDocument();
                // Whitespace text nodes are kept while the template is edited. ToIndentedString
                // reparses without preserving them, so the final layout comes from its writer
                // settings.
                xmlDocument.PreserveWhitespace = true;
                if (!string.IsNullOrEmpty(xml))
                {
                    xmlDocument.LoadXml(xml);
                }
            }
            catch (Exception ex)
            {
                // Parse errors are wrapped with the resource message, and the parser's message is
                // kept as text.
                throw new Exception(string.Format(ApplicationResource.error_LoadingRequestTelegram, Environment.NewLine, ex.Message));
            }

            return xmlDocument;
        }

        private string GenerateEmptyResponse()
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<root/>";
        }

        private string GenerateErrorResponse()
        {
            string header = "<header/>";

            // The request's own header element is echoed when the loaded root has one; otherwise
            // an empty header is used.
            if (this.requestDocument != null && this.requestDocument.DocumentElement != null && this.requestDocument.DocumentElement.SelectSingleNode("header") != null)
                header = this.requestDocument.DocumentElement.SelectSingleNode("header").OuterXml;

            // The fixed layout reports returnCode 1 with the generic processing error text and
            // empty trace and body elements.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<root>\r\n  " + header + "\r\n  <event>\r\n    <result returnCode=\"1\"> " + ApplicationResource.error_ProcessingRequestException + "\r\n    </result>\r\n    <trace/>\r\n  </event>\r\n  <body/>\r\n</root>";
        }
        #endregion

        #region Fetch Variable Value
        /// <summary>
        /// PLC and Constant variables return their stored Value, other known types return an empty
        /// string, and an unknown alias throws, naming its call syntax.
        /// </summary>
        private string GetVariableValueByAlias(string variableAlias)
        {
            var requestVariable = this.operation.RequestVariables.FirstOrDefault(v => v.Alias == variableAlias);
            if (requestVariable != null)
            {
                if (requestVariable.Type == VariableTypeEnum.PLC || requestVariable.Type == VariableTypeEnum.Constant)
                {
                    return requestVariable.Value;
                }
                else
                {
                    return string.Empty;
                }
            }
            else
                throw new Exception(string.Format(ApplicationResource.error_IndefinedVariable, this.methodFactory.GetVariableCallSyntax(variableAlias)));
        }
        #endregion

        #region Utils
        /// <summary>
        /// Reparses the XML and rewrites it with two-space indentation and CRLF line breaks. New
        /// lines inside text are also converted to CRLF because NewLineHandling is Replace.
        /// </summary>
        public string ToIndentedString(string xml)
        {
            XmlDocument doc = new XmlDocument();
            StringBuilder sb = new StringBuilder();
            // The XML declaration written by XmlWriter takes its encoding from the TextWriter. A
            // plain StringWriter reports UTF-16, so this subclass makes the output declare UTF-8,
            // matching the fixed responses.
            StringWriter sw = new StringWriterUtf8(sb);
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            doc.LoadXml(xml);

            // Set formatting style.
            xmlWriterSettings.Indent = true;
            xmlWriterSettings.IndentChars = "  ";
            xmlWriterSettings.NewLineChars = "\r\n";
            xmlWriterSettings.NewLineHandling = NewLineHandling.Replace;

            // Write the document to the string and auto-indent the output.
            using (XmlWriter writer = XmlWriter.Create(sw, xmlWriterSettings))
            {
                doc.Save(writer);
            }
            return sb.ToString();
        }

        public class StringWriterUtf8 : StringWriter
        {
            public StringWriterUtf8(StringBuilder sb)
                : base(sb)
            {
            }

            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }

        /// <summary>
        /// Tries the exact alias first. Failing that, an indexed alias such as "Items[2][Name]" is
        /// cut at the first '[' and trimmed to "Items", which is then accepted only if it names a
        /// Struct.
        /// </summary>
        private Variable GetVariableByAlias(string varibaleAlias)
        {
            var variable = this.operation.RequestVariables.FirstOrDefault(var => var.Alias == varibaleAlias);
            if (variable == null && this.IsTwoDimensionalArraySyntax(varibaleAlias))
            {
                string structAlias = varibaleAlias.Substring(0, varibaleAlias.IndexOf('[')).Trim();
                variable = this.operation.RequestVariables.FirstOrDefault(var => var.Alias == structAlias && var.Type == VariableTypeEnum.Struct);
            }
            return variable;
        }

        /// <summary>
        /// Requires a numeric first index and a word second index at the end. "Items[2][Name]"
        /// matches, while "Items[Name]" and "Items[a][Name]" do not.
        /// </summary>
        private bool IsTwoDimensionalArraySyntax(string syntax)
        {
            // Variable[1][Index]
            return Regex.Match(syntax, @"[a-zA-Z0-9_]+\[[0-9]+\]\[[a-zA-Z0-9_]+\]$").Success;
        }

        #endregion Utils
    }
}
