namespace DirectDataLink.Entities
{
    /// <summary>
    /// Represents the line control values (target endpoint and location) used for a request.
    /// </summary>
    public class LineControl
    {
        /// <summary>
        /// Gets or sets the IP address of the DDL system to connect with.
        /// </summary>
        public string? IPAddress { get; set; }

        /// <summary>
        /// Gets or sets the Port of the DDL system to connect with.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Gets or sets the location settings.
        /// </summary>
        public LocationSettings LocationSettings { get; set; }
    }
}
