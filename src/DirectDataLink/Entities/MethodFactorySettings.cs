using System.Xml;
using DirectDataLink.Resources;

namespace DirectDataLink.Entities
{
    /// <summary>
    /// Represents settings that control how the DDL Template Code Compiler generates and executes code.
    /// </summary>
    public class MethodFactorySettings
    {
        /// <summary>
        /// Gets the library file name.
        /// </summary>
        public string LibraryFileName { get; }

        /// <summary>
        /// Gets or sets the name of the CodeDomProvider used by the code compiler.
        /// </summary>
        public string? CodeDomProviderName { set; get; }

        /// <summary>
        /// Gets or sets the character(s) that are added as suffix at the end of the alias name of the variables.
        /// </summary>
        public string? CodeSuffix { set; get; }

        /// <summary>
        /// Gets or sets the character(s) that are added as prefix at the start of the alias name of the variables.
        /// </summary>
        public string? CodePrefix { set; get; }

        /// <summary>
        /// Gets or sets the character(s) that mark the beginning of a variable inside a template.
        /// </summary>
        public string? VariableSuffix { get; set; }

        /// <summary>
        /// Gets or sets the character(s) that mark the end of a variable inside a template.
        /// </summary>
        public string? VariablePrefix { get; set; }

        /// <summary>
        /// Gets or sets the separator used to build XPath expressions from XML node and attribute names.
        /// </summary>
        public string? XPathSeparator { get; set; }

        /// <summary>
        /// Determines whether the given source code contains variable syntax markers.
        /// </summary>
        /// <param name="code">The code snippet to inspect.</param>
        /// <returns><c>true</c> if the code contains variable suffix and prefix markers; otherwise <c>false</c>.</returns>
        public bool ContainsVariable(string code)
        {
            string _code = code.Trim();

            // This only checks that both markers occur somewhere, not in which order, so text with
            // the closing marker first also counts.
            return _code.Contains(this.VariableSuffix!) && _code.Contains(this.VariablePrefix!);
        }

        /// <summary>
        /// Extracts the variable alias enclosed between configured prefix/suffix markers.
        /// </summary>
        /// <param name="code">The code snippet containing a variable call syntax.</param>
        /// <returns>The extracted variable alias.</returns>
        public string ExtactVariableNameFromSourceCode(string code)
        {
            // Here VariableSuffix is the opening marker and VariablePrefix the closing one.
            // Example with "{{" and "}}": in "a {{Temp}} b" the alias starts at 2+2=4 and the
            // closing marker is at 8, giving Substring(4, 4) = "Temp".
            int suffixIndex = code.IndexOf(this.VariableSuffix!) + this.VariableSuffix!.Length;

            int prefixIndex = code.IndexOf(this.VariablePrefix!);

            // If the first closing marker comes before the end of the first opening marker, the
            // length is negative and Substring throws ArgumentOutOfRangeException.
            return code.Substring(suffixIndex, prefixIndex - suffixIndex);
        }

        /// <summary>
        /// Extracts the list of variable aliases found in source code, processing nested references recursively.
        /// </summary>
        /// <param name="code">The source code snippet to parse.</param>
        /// <returns>The list of variable aliases found in the snippet.</returns>
        public List<string> ExtactVariableNamesFromSourceCode(string code)
        {
            List<string> result = new List<string>();

            if (this.ContainsVariable(code))
            {
                string _variableAlias = this.ExtactVariableNameFromSourceCode(code);

                result.Add(_variableAlias);

                // Every occurrence of this alias's call syntax is removed, so a repeated alias is
                // listed only once. The text between the first markers is contiguous in the code,
                // so each pass shortens it and the recursion ends.
                code = code.Replace(this.GetVariableCallSyntax(_variableAlias), string.Empty);

                result.AddRange(this.ExtactVariableNamesFromSourceCode(code));
            }

            // Code without markers returns an empty list. Aliases appear in the order they are
            // first found.
            return result;
        }

        /// <summary>
        /// Reads an attribute value from an XML document using an XPath-like notation splitting by the configured separator.
        /// </summary>
        /// <param name="xDoc">The XML document to read from.</param>
        /// <param name="xPath">The XPath-like path, for example root/item@value.</param>
        /// <returns>The attribute value of the selected XML element.</returns>
        public string GetAttributeValueUsingXPath(XmlDocument xDoc, string xPath)
        {
            try
            {
                // The split happens at the last separator, so earlier separators stay in the node
                // path: with "@", "root/item@value" becomes "root/item" and "value". Without a
                // separator, LastIndexOf gives -1 and Substring throws.
                int lastSepIndex = xPath.LastIndexOf(this.XPathSeparator!);

                // The +1 skips exactly one character, so the separator is taken to be a single
                // character.
                string[] parts = { xPath.Substring(0, lastSepIndex), xPath.Substring(lastSepIndex + 1) };

                string nodePath = parts[0];

                string attributeName = parts[1];

                //Discover if node exists
                if (xDoc.SelectSingleNode(nodePath) is not XmlElement element) throw new Exception(string.Format(ApplicationResource.error_MissingNode, nodePath));

                //Discover if attribute exists
                if (element.Attributes[attributeName] == null) throw new Exception(string.Format(ApplicationResource.error_MissingAttribute, xPath));

                // GetAttribute returns an empty string for a missing attribute too. The check
                // above is what separates a missing attribute from an empty one.
                return element.GetAttribute(attributeName);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the variable call syntax surrounding a variable alias with the configured suffix and prefix markers.
        /// </summary>
        /// <param name="variableAlias">The variable alias to wrap.</param>
        /// <returns>The wrapped variable string.</returns>
        public string GetVariableCallSyntax(string variableAlias)
        {
            // The order must mirror ExtactVariableNameFromSourceCode, or the Replace in
            // ExtactVariableNamesFromSourceCode would not remove the alias it just extracted.
            return this.VariableSuffix! + variableAlias + this.VariablePrefix!;
        }
    }
}
