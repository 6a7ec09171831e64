using System;
using System.Net.Sockets;

namespace DirectDataLink.Entities
{
    /// <summary>
    /// Represents communication context information used when sending and receiving telegrams.
    /// </summary>
    public class CommunicationInfo
    {
        /// <summary>
        /// Gets or sets the unique identifier for the communication context.
        /// </summary>
        public string? Id { set; get; }

        /// <summary>
        /// Gets or sets the event identifier associated with this communication.
        /// </summary>
        public string? EventId { set; get; }

        /// <summary>Gets or sets an additional identifier for the communication.</summary>
        public string? Identifier { get; set; }

        /// <summary>
        /// Gets or sets the connected socket instance.
        /// </summary>
        public Socket? Socket { get; set; }

        /// <summary>
        /// Gets or sets the network stream used for I/O operations.
        /// </summary>
        public NetworkStream? NetworkStream { set; get; }

        /// <summary>
        /// Gets or sets the message content being sent or received.
        /// </summary>
        public string? Message { set; get; }

        /// <summary>
        /// Gets or sets a flag indicating whether the message has been processed.
        /// </summary>
        public bool Procced { set; get; }

        #region Constructors

        /// <summary>
        /// Initializes a new instance with a new unique identifier.
        /// </summary>
        public CommunicationInfo()
        {
            ////Set an ID
            this.Id= Guid.NewGuid().ToString();
            // Set explicitly although false is the bool default. Every other constructor chains
            // here through this(), so each instance gets a fresh Guid Id and starts unprocessed.
            this.Procced = false;
        }

        /// <summary>
        /// Initializes a new instance with identifier and event identifier.
        /// </summary>
        /// <param name="identifier">The communication identifier.</param>
        /// <param name="eventId">The event identifier.</param>
        public CommunicationInfo(string identifier, string eventId) : this()
        {
            ////Set the varaiable
            this.Identifier = identifier;
            // Both values are stored exactly as passed. Nothing here rejects null or empty
            // strings.
            this.EventId = eventId;
        }

        /// <summary>
        /// Initializes a new instance with network resources and message content.
        /// </summary>
        /// <param name="identifier">The communication identifier.</param>
        /// <param name="eventId">The event identifier.</param>
        /// <param name="socket">The connected socket.</param>
        /// <param name="networkStream">The network stream.</param>
        /// <param name="message">The message content.</param>
        public CommunicationInfo(string identifier, string eventId, Socket socket, NetworkStream networkStream, string message) : this(identifier, eventId)
        {
            ////Set the variables
            this.Socket = socket;
            // The socket and stream are only referenced. Nothing in this class opens, closes or
            // disposes them, so whoever created them must release them.
            this.NetworkStream=networkStream;
            this.Message = message;
        }

        #endregion Constructors
    }
}
