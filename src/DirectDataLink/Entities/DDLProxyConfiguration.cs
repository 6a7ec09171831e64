using Newtonsoft.Json;

namespace DirectDataLink.Entities
{
    /// <summary>
    /// Represents the configuration required to connect, send and read telegrams with the Direct Data Link interface.
    /// </summary>
    public class DDLProxyConfiguration
    {
        /// <summary>
        /// Gets or sets the communications time out (in milliseconds) when reading from the network stream.
        /// </summary>
        public int TimeOut { set; get; }

        /// <summary>
        /// Gets or sets the IP address of the DDL system to connect with.
        /// </summary>
        public string? IPAddress { get; set; }

        /// <summary>
        /// Gets or sets the TCP port of the DDL system to connect with.
        /// </summary>
        public int Port { set; get; }

        /// <summary>
        /// Gets or sets settings that configure how to resolve xml xpath requests and templates.
        /// </summary>
        public MethodFactorySettings? MethodFactorySettings { set; get; }

        /// <summary>
        /// Gets or sets the location settings of the station.
        /// </summary>
        public LocationSettings? LocationSettings { get; set; }

        /// <summary>
        /// Gets or sets all operations that might be requested.
        /// </summary>
        public List<Operation>? Operations { get; set; }

        /// <summary>
        /// Gets or sets the configured user rights.
        /// </summary>
        public List<UserRight>? UserRights { get; set; }

        /// <summary>
        /// Gets or sets the configured validation steps.
        /// </summary>
        public List<ValidationStep>? ValidationSteps { get; set; }

        /// <summary>
        /// Loads the main configuration from the embedded resource template.
        /// </summary>
        /// <returns>A populated <see cref="DDLProxyConfiguration"/> instance.</returns>
        public static DDLProxyConfiguration LoadMainConfiguration()
        {
            try
            {
                // The name must match the manifest resource name exactly. If it does not,
                // GetManifestResourceStream returns null and the StreamReader constructor throws
                // ArgumentNullException. The null-forgiving operator only silences the compiler
                // warning.
                return JsonConvert.DeserializeObject<DDLProxyConfiguration>(new StreamReader(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("DirectDataLink.Config.TemplateConfiguration.json")).ReadToEnd())!;
            }
            catch (Exception)
            {
                // Rethrows unchanged with the original stack trace, so callers see the resource or
                // Json.NET exception directly.
                throw;
            }
        }

        /// <summary>
        /// Loads the main configuration from an external JSON file.
        /// </summary>
        /// <param name="filePath">The full path of the configuration file.</param>
        /// <returns>A populated <see cref="DDLProxyConfiguration"/> instance.</returns>
        public static DDLProxyConfiguration LoadMainConfiguration(string filePath)
        {
            try
            {
                // A relative path resolves against the process's current directory. A missing file
                // surfaces as the exception thrown by File.ReadAllText.
                return JsonConvert.DeserializeObject<DDLProxyConfiguration>(File.ReadAllText(filePath))!;
            }
            catch (Exception)
            {
                // Rethrows unchanged, as in the resource-based overload.
                throw;
            }
        }

        /// <summary>Gets an operation by name from the configured operations.</summary>
        /// <param name="operationName">The operation name.</param>
        /// <returns>The matching <see cref="Operation"/> or <c>null</c> when not found.</returns>
        public Operation? this[string operationName]
        {
            get
            {
                // The comparison is ordinal and case-sensitive. With duplicate names the first
                // configured operation wins, and an unset Operations list yields null instead of
                // throwing.
                return this.Operations?.FirstOrDefault(o => o.Name == operationName);
            }
        }

        /// <summary>
        /// Gets or sets the active line control (infrastructure settings for a request).
        /// </summary>
        public LineControl LineControl { get; set; }

        /// <summary>
        /// Sets the active line control based on the explicit properties stored in this configuration.
        /// </summary>
        public void SetLineControl()
        {
            // A new LineControl is built from the stored values. LocationSettings is a class, so
            // it is shared by reference, and later edits to it show through LineControl.
            this.LineControl = new LineControl()
            {
                LocationSettings = this.LocationSettings!,
                IPAddress = this.IPAddress,
                Port = this.Port,
            };
        }

        /// <summary>
        /// Sets the active line control using an explicitly provided instance.
        /// </summary>
        /// <param name="lineControl">The line control to apply.</param>
        public void SetLineControl(LineControl lineControl)
        {
            // The values are copied into a fresh instance, so reassigning properties on the
            // argument afterwards leaves the active line control unchanged. LocationSettings is
            // still shared by reference.
            this.LineControl = new LineControl()
            {
                LocationSettings = lineControl.LocationSettings,
                IPAddress = lineControl.IPAddress,
                Port = lineControl.Port,
            };
        }
    }
}
