namespace DirectDataLink.Entities
{
    /// <summary>
    /// Represents a compiler variable used during template processing.
    /// </summary>
    public class CompilerVariable
    {
        /// <summary>
        /// Gets or sets a value indicating whether this variable represents a struct (multiple values).
        /// </summary>
        public bool IsStruct { get; set; }

        /// <summary>
        /// Gets or sets the variable name.
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// Gets or sets the scalar value, when not a struct.
        /// </summary>
        public string? Value { get; set; }

        /// <summary>
        /// Gets or sets the list of values, when <see cref="IsStruct"/> is true.
        /// </summary>
        public List<string>? Values { get; set; }
    }
}
