/*
 * Defines the variable kinds and a Variable that carries a name, an XPath into response XML and
 * the value read from it. Alias builds an indexed display name for array-like kinds, and it drives
 * both the display member and the sort order. Equality uses Name and XPath.
 */
using System;

namespace DirectDataLink.Entities
{
	public enum VariableTypeEnum
    {
        PLC,
        Constant,
        Header,
        Standard,
        Item,
        Array,
        StructArray,
        StandardLoop,
        ItemLoop,
        BlockLoop,
        Result,
        Trace,
        Struct
	}

    public enum ScanVariableTypeEnum
    {
        Quantity,
        PackageId,
        TypeNumber,
        TypeVar,
        PackingIndex,
        SizeOverwrite,
        ProcessingLocation,
        FinalAssemblyTypeNo,
        Product,
        CustomerProductIdentifier
    }

    public class Variable : ICloneable, IComparable
    {
        #region Contructor
        /// <summary>
        /// Every new instance, clones included, starts with ArrayIndex 1 and Selected true.
        /// </summary>
        public Variable()
        {
            this.ArrayIndex = 1;
            this.Selected = true;
        }

        /// <summary>
        /// Only the listed members are copied. A clone has no AttributeName or Values and is always
        /// Selected.
        /// </summary>
        public object Clone()
        {
            return new Variable()
            {
                Name = this.Name,
                Value = this.Value,
                ExtractedValue = this.ExtractedValue,
                ArrayName = this.ArrayName,
                ArrayIndex = this.ArrayIndex,
                XPath = this.XPath,
                Type = this.Type,
                Increment = this.Increment,
                StartValue = this.StartValue,
                EndValue = this.EndValue
            };
        }
        #endregion

        /// <summary>
        /// Returns the instance itself, so binding by this property name yields the whole Variable,
        /// while Binding_DisplayMember yields its Alias.
        /// </summary>
        public Variable Binding_ValueMember
        {
            get
            {
                return this;
            }
        }
        public string Binding_DisplayMember
        {
            get
            {
                return this.Alias;
            }
        }

        #region Properties
        public bool Selected { get; set; }
        public string Name { get; set; }
        public string Alias
        {
            get
            {
                // With ArrayName "res", ArrayIndex 2 and Name "temp", Array gives "res[2]", while
                // StructArray and Trace give "res[2].temp". Every other kind shows Name alone.
                if (this.Type == VariableTypeEnum.Array)
                    return string.Format("{0}[{1}]", this.ArrayName, this.ArrayIndex);
                if (this.Type == VariableTypeEnum.StructArray)
                    return string.Format("{0}[{1}].{2}", this.ArrayName, this.ArrayIndex, this.Name);
                if (this.Type == VariableTypeEnum.Trace)
                    return string.Format("{0}[{1}].{2}", this.ArrayName, this.ArrayIndex, this.Name);
                else
                    return this.Name;
            }
        }
        public string Value { get; set; }
        public string AttributeName { get; set; }
        public System.Collections.Generic.List<string> Values { get; set; }
        public string ExtractedValue { get; set; }
        public string ArrayName { get; set; }
        public int ArrayIndex { get; set; }
        public string XPath { get; set; }

        public VariableTypeEnum Type { get; set; }
        public int Increment { get; set; }
        public int StartValue { get; set; }
        public int EndValue { get; set; }
        #endregion

        #region Override
        public override string ToString()
        {
            return this.Name;
        }

        public override bool Equals(object obj)
        {
            // Two variables are equal when Name and XPath match exactly, and values, type and
            // index are not compared.
            Variable other = obj as Variable;
            if (other != null)
                return this.Name == other.Name && this.XPath == other.XPath;

            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion

        #region Implement IComparable interface
        public int CompareTo(object obj)
        {
            // Anything other than a Variable throws on the cast, and null throws when Alias is
            // read. Ordering compares Alias strings, so "res[10]" sorts before "res[2]".
            Variable other = (Variable)obj;
            return string.Compare(this.Alias, other.Alias);
        }
        #endregion
    }
}
