/*
 * Models a named operation whose XML request template and response are tied to lists of request
 * and response variables. LoadResponseVariables parses a response message and fills each response
 * variable. Array variables become a list of one attribute read from the children of one element,
 * and other variables get one attribute named at the end of their XPath.
 * SynchronizeXmlTemplateAttribute rewrites XMLTemplate so that its header/location element carries
 * the given location settings.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DirectDataLink.Entities
{
    public class Operation
    {
        #region Contructor
        /// <summary>
        /// Both lists start empty rather than null, so LoadResponseVariables and callers can add to
        /// them or loop over them without null checks.
        /// </summary>
        public Operation()
        {
            this.RequestVariables = new List<Variable>();
            this.ResponseVariables = new List<Variable>();
        }
        #endregion

        #region Properties
        public string Name { get; set; }
        public List<Variable> RequestVariables { get; set; }
        public List<Variable> ResponseVariables { get; set; }
        public string XMLTemplate { get; set; }
        #endregion

        #region XML
        /// <summary>
        /// Carrega as variaveis de resposta do xml
        /// </summary>
        /// <param name="message">O conteudo da resposta</param>
        public void LoadResponseVariables(string message, string xPathSeparator)
        {
            try
            {
                XmlDocument xDoc = new XmlDocument();
                // A message that is not well-formed XML throws here and the exception is rethrown,
                // so no variable is assigned.
                xDoc.LoadXml(message);

                foreach (var variable in this.ResponseVariables)
                {
                    // Array variables take AttributeName from every child of the element at XPath.
                    // All other kinds split their XPath at the last separator into an element path
                    // and an attribute name.
                    if (variable.Type == VariableTypeEnum.Array)
                        variable.Values = this.GetAttributeValuesUsingXPath(xDoc, variable.XPath, variable.AttributeName);
                    else
                        variable.Value = this.GetAttributeValueUsingXPath(xDoc, variable.XPath, xPathSeparator);
                }              
            }
            catch(Exception) 
            { 
                throw;            
            }
        }

        private List<string> GetAttributeValuesUsingXPath(XmlDocument xDoc, string xPath, string attributeName)
        {
            var atributeValues = new List<string>();
            
            try
            {
                // XPath names the parent element, and enumerating an XmlElement walks its child
                // nodes.
                var xNodeList = xDoc.SelectSingleNode(xPath) as XmlElement;


                if (xNodeList != null)
                {
                    // A non-element child, such as text or a comment, fails the cast, and the
                    // catch returns the values gathered so far. A child without the attribute adds
                    // an empty string.
                    foreach (XmlElement xElement in xNodeList)
                    {
                        atributeValues.Add(xElement.GetAttribute(attributeName));
                    }
                }
                return atributeValues;
            }
            catch
            {
                return atributeValues;
            }
        }

        private string GetAttributeValueUsingXPath(XmlDocument xDoc, string xPath, string xPathSeparator)
        {
            try
            {
                // With separator "/" and xPath "/resp/item/id", the element path is "/resp/item"
                // and the attribute is "id". If the separator is absent, LastIndexOf gives -1,
                // Substring throws, and an empty string is returned.
                var lastXPathSeparatorIndex = xPath.LastIndexOf(xPathSeparator);
                string[] strPath_AtributeName = { xPath.Substring(0, lastXPathSeparatorIndex), xPath.Substring(lastXPathSeparatorIndex + 1) };
                
                var xEle =  xDoc.SelectSingleNode(strPath_AtributeName[0]) as XmlElement;

                if (xEle != null)
                    return xEle.GetAttribute(strPath_AtributeName[1]);
                
                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }
        #endregion

        /// <summary>
        /// Substitui ou cria os campos da operacao baseado no contexto de localização da operacao fornecida
        /// </summary>
        /// <param name="locationSettings">locationSettings</param>
        public void SynchronizeXmlTemplateAttribute(LocationSettings locationSettings)
        {
            XmlDocument xDoc = new XmlDocument();
            // Whitespace is preserved so that the rewritten template keeps its layout outside the
            // edited element.
            xDoc.PreserveWhitespace = true;
            xDoc.LoadXml(this.XMLTemplate);

            // The path is relative to the root, so only a direct header child of the root is
            // found. If none exists, one is appended, and the same is done for location under
            // header.
            XmlElement xHeader = xDoc.DocumentElement.SelectSingleNode("header") as XmlElement;
            if (xHeader == null)
            {
                xHeader = xDoc.CreateElement("header");
                xDoc.DocumentElement.AppendChild(xHeader);
            };

            XmlElement xLocation = xHeader.SelectSingleNode("location") as XmlElement;
            if (xLocation == null)
            {
                xLocation = xDoc.CreateElement("location");
                xHeader.AppendChild(xLocation);
            }

            // Existing attributes are overwritten, so a later call replaces earlier values.
            // XmlConvert writes each value in culture-independent form.
            xLocation.SetAttribute("lineNo", XmlConvert.ToString(locationSettings.LineNo));
            xLocation.SetAttribute("statNo", XmlConvert.ToString(locationSettings.StatNo));
            xLocation.SetAttribute("statIdx", XmlConvert.ToString(locationSettings.StatIdx));
            xLocation.SetAttribute("fuNo", XmlConvert.ToString(locationSettings.FuNo));
            xLocation.SetAttribute("workPos", XmlConvert.ToString(locationSettings.WorkPos));
            xLocation.SetAttribute("toolPos", XmlConvert.ToString(locationSettings.ToolPos));

            // The edited document is serialised back into the template.
            this.XMLTemplate = xDoc.InnerXml;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
