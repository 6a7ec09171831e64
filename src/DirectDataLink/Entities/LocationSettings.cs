namespace DirectDataLink.Entities
{
    /// <summary>
    /// Represents location settings; the xml telegrams need an exact location information.
    /// </summary>
    public class LocationSettings
    {
        /// <summary>
        /// Gets or sets the line number.
        /// </summary>
        public int LineNo { get; set; }

        /// <summary>
        /// Gets or sets the station number.
        /// </summary>
        public int StatNo { get; set; }

        /// <summary>
        /// Gets or sets the station index.
        /// </summary>
        public int StatIdx { get; set; }

        /// <summary>
        /// Gets or sets the function unit number.
        /// </summary>
        public int FuNo { get; set; }

        /// <summary>
        /// Gets or sets the work position.
        /// </summary>
        public int WorkPos { get; set; }

        /// <summary>
        /// Gets or sets the tool position.
        /// </summary>
        public int ToolPos { get; set; }

        /// <summary>
        /// Gets or sets the process number.
        /// </summary>
        public int ProcessNo { get; set; }

        /// <summary>
        /// Builds a composite location identifier string from the current location values.
        /// </summary>
        /// <returns>The concatenated location identifier.</returns>
        public string GetLocationId()
        {
            // Example: LineNo 12, StatNo 3, StatIdx 1, FuNo 5, WorkPos 2, ToolPos 0 gives
            // "00000000001200030001500020000", which is 29 characters. FuNo is not padded, and
            // values above 9999 are not truncated, so either can change the length. ProcessNo is
            // not included.
            return $"00000000{LineNo.ToString().PadLeft(4, '0')}{StatNo.ToString().PadLeft(4, '0')}{StatIdx.ToString().PadLeft(4, '0')}{FuNo}{WorkPos.ToString().PadLeft(4, '0')}{ToolPos.ToString().PadLeft(4, '0')}";
        }
    }
}
