using DirectDataLink.CodeCompiler;
using DirectDataLink.Entities;
using DirectDataLink.Extensions;
using Microsoft.Extensions.Options;
using System.Net;
using System.Net.Sockets;
using DirectDataLink.Resources;

namespace DirectDataLink
{
    /// <summary>
    /// Implements the proxy logic for sending request telegrams to the DDL interface.
    /// </summary>
    public class DirectDataLinkProxy : IDirectDataLinkProxy
    {
        /// <summary>
        /// Configuration instance providing the line, global settings, and configured operations.
        /// </summary>
        private readonly DDLProxyConfiguration configuration;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the DirectDataLinkProxy using options-based configuration.
        /// </summary>
        /// <param name="options">The options accessor providing the <see cref="DDLProxyConfiguration"/>.</param>
        public DirectDataLinkProxy(IOptions<DDLProxyConfiguration> options)
        {
            //Save the configuration inside the proxy instance
            this.configuration = options.Value;
        }

        /// <summary>
        /// Initializes a new instance of the DirectDataLinkProxy using an explicit configuration object.
        /// </summary>
        /// <param name="configuration">The configuration to use.</param>
        public DirectDataLinkProxy(DDLProxyConfiguration configuration)
        {
            //Save the configuration inside the proxy instance
            this.configuration = configuration;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Builds the list of compiler variables describing the current line location.
        /// </summary>
        /// <returns>A list of <see cref="CompilerVariable"/> for process/line/station/index/function/work/tool fields.</returns>
        private List<CompilerVariable> GetLocationVariables()
        {
            //Return a list containing all compiler variables that hold the line location information
            return new List<CompilerVariable>()
            {
                new CompilerVariable() { Name = LocationVariables.PROCESS_NO, Value = this.configuration.LineControl.LocationSettings.ProcessNo.ToString(), IsStruct = false },
                new CompilerVariable() { Name = LocationVariables.LINE_NO, Value = this.configuration.LineControl.LocationSettings.LineNo.ToString(), IsStruct = false },
                new CompilerVariable() { Name = LocationVariables.STAT_NO, Value = this.configuration.LineControl.LocationSettings.StatNo.ToString(), IsStruct = false },
                new CompilerVariable() { Name = LocationVariables.STAT_IDX, Value = this.configuration.LineControl.LocationSettings.StatIdx.ToString(), IsStruct = false },
                new CompilerVariable() { Name = LocationVariables.FU_NO, Value = this.configuration.LineControl.LocationSettings.FuNo.ToString(), IsStruct = false },
                new CompilerVariable() { Name = LocationVariables.WORK_POS, Value = this.configuration.LineControl.LocationSettings.WorkPos.ToString(), IsStruct = false },
                new CompilerVariable() { Name = LocationVariables.TOOL_POS, Value = this.configuration.LineControl.LocationSettings.ToolPos.ToString(), IsStruct = false }
            };
        }

        /// <summary>
        /// Builds the complete list of compiler variables by combining location variables and request variables.
        /// Handles struct variables by splitting their comma-separated values.
        /// </summary>
        /// <param name="operation">The operation containing variable definitions.</param>
        /// <param name="requestVariableValues">The request variable name/value pairs.</param>
        /// <returns>The full list of compiler variables ready for template processing.</returns>
        private List<CompilerVariable> GetVariables(Operation operation, Dictionary<string, string> requestVariableValues)
        {
            //Get all compiler variables that hold the line location information
            List<CompilerVariable> compilerVariables = this.GetLocationVariables();

            //Iterate request variables filling the variables temporary list
            foreach (KeyValuePair<string, string> item in requestVariableValues)
            {
                // Struct definitions are matched by Name here, but TelegramCompiler looks values
                // up by the definition's Alias, so a key is found there only when it equals the
                // Alias. Values are split on commas, empty entries dropped, nothing trimmed:
                // "A,,B" gives ["A","B"], "A, B" gives ["A"," B"], and "" gives no values, which
                // removes the templated element. Location variables come first in the list, so a
                // request key with a location name is shadowed by the location value.
                if (operation.RequestVariables.FirstOrDefault((v) => v.Name == item.Key && v.Type == VariableTypeEnum.Struct) != null)
                {
                    //Add the variable to the compiler request list
                    compilerVariables.Add(new CompilerVariable()
                    {
                        Name = item.Key,
                        Values = item.Value.Split(",", StringSplitOptions.RemoveEmptyEntries).ToList(),
                        IsStruct = true
                    });
                }
                else
                {
                    //Add the variable to the compiler request list
                    compilerVariables.Add(new CompilerVariable()
                    {
                        Name = item.Key,
                        Value = item.Value
                    });
                }
            }

            //Return the variables to be sent to the code compiler to process the given template
            return compilerVariables;
        }

        /// <summary>
        /// Generates and sends the request telegram for an operation and processes the response.
        /// </summary>
        /// <param name="operation">The operation to send.</param>
        /// <param name="variables">The compiler variables to use for template processing.</param>
        /// <returns><c>true</c> when a response is received and loaded; otherwise <c>false</c>.</returns>
        private bool SendToDDLAndReceiveData(Operation operation, List<CompilerVariable> variables)
        {
            // Returns false without an error when the target answers with an empty telegram.
            // Compile errors and errors reported in the response are thrown.
            bool result = false;
            string? compilingException = null;

            try
            {
                //Process the operation template
                string? operationXMLTemplate = operation.XMLTemplate;

                TelegramCompiler telegramCompiler= new TelegramCompiler(this.configuration.MethodFactorySettings, operation);

                // This call does not throw; a failure shows up only in compilingException, checked
                // below.
                telegramCompiler.TryGenerateRequestTelegram(variables, ref operationXMLTemplate, ref compilingException);

                CommunicationInfo communicationInfo = new CommunicationInfo();

                if (string.IsNullOrEmpty(compilingException))
                {
                    //Send message
                    this.SendMessageToTarget(operationXMLTemplate, communicationInfo);

                    //Read the response
                    string response = communicationInfo.RecievedResponseTelegram();

                    // An empty response leaves result false and the operation's response variables
                    // untouched.
                    if (!string.IsNullOrEmpty(response))
                    {
                        // Errors reported by the target become one exception whose message lists
                        // each error's Information on its own line.
                        if (Miscellaneous.ErrorOccurred(response))
                        {
                            List<ResponseError> responseErrors = Miscellaneous.ExtractMessageErrors(response);

                            throw new Exception($"{ApplicationResource.txt_errorsOccured}:{Environment.NewLine}{string.Join(Environment.NewLine, responseErrors.Select(e => e.Information).ToList())}");
                        }

                        //Load the operation response variables
                        operation.LoadResponseVariables(response, this.configuration.MethodFactorySettings.XPathSeparator);

                        result = true;
                    }
                }
                else
                {
                    throw new Exception(compilingException!);
                }
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Sends the generated telegram to the target DDL endpoint using the configured socket settings.
        /// </summary>
        /// <param name="telegram">The XML telegram to transmit.</param>
        /// <param name="communicationInfo">The communication context to store socket and stream information.</param>
        private void SendMessageToTarget(string telegram, CommunicationInfo communicationInfo)
        {
            try
            {
                // An address that does not parse sends nothing and raises no error.
                if (IPAddress.TryParse(this.configuration.LineControl.IPAddress, out IPAddress? ip))
                {
                    // The socket is IPv4 only.
                    Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                    //Connect
                    socket.Connect(ip, this.configuration.LineControl.Port);

                    if (socket.Connected)
                    {
                        //Get stream
                        NetworkStream nws = new NetworkStream(socket)
                        {
                            ReadTimeout = this.configuration.TimeOut
                        };

                        // Adds a fixed 500 ms delay before every send.
                        Thread.Sleep(500);

                        // The socket and stream are handed to communicationInfo, which reads the
                        // response from them; they are not closed here.
                        communicationInfo.Socket = socket;
                        communicationInfo.NetworkStream = nws;
                        communicationInfo.Message = telegram;

                        //Send to the TCP/IP connection
                        byte[] bOut = System.Text.Encoding.UTF8.GetBytes(communicationInfo.Message);
                        // Frame layout: a 4-byte length that counts itself plus the UTF-8 body,
                        // most significant byte first, then the body. Example: a 100-byte body
                        // gets the prefix 00 00 00 68 (104). The loop below assumes BitConverter
                        // returns little-endian bytes.
                        byte[] bOutLng = BitConverter.GetBytes(bOut.Length + 4);
                        byte[] bOutRev = new byte[4];

                        for (int i = 0; i < 4; i++)
                        {
                            bOutRev[i] = bOutLng[3 - i];
                        }

                        // Buffered so the prefix and body leave together on Flush. It is not
                        // disposed, since disposing would close the network stream needed for the
                        // response.
                        BufferedStream bs = new BufferedStream(nws);

                        bs.Write(bOutRev, 0, bOutRev.Length);
                        bs.Write(bOut, 0, bOut.Length);
                        bs.Flush();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Executes an operation using the currently configured line control and variable dictionaries.
        /// </summary>
        /// <param name="operationName">The name of the operation to execute.</param>
        /// <param name="requestVariables">Request variable name/value pairs sent to the target.</param>
        /// <param name="responseVariables">In/out dictionary containing response variable values returned by the target.</param>
        /// <param name="errorMessage">When failing, contains a human-readable error message.</param>
        /// <returns><c>true</c> if the operation has been successfully performed; otherwise <c>false</c>.</returns>
        public bool PerformExecuteOperation(string operationName, Dictionary<string, string> requestVariables, ref Dictionary<string, string>? responseVariables, out string? errorMessage)
        {
            //Setting the configured line control
            this.configuration.SetLineControl();

            //Performing the operation
            return performExecuteOperation(operationName, requestVariables, ref responseVariables, out errorMessage);
        }

        /// <summary>
        /// Executes an operation using the currently configured line control without returning response variables.
        /// </summary>
        /// <param name="operationName">The name of the operation to execute.</param>
        /// <param name="requestVariables">Request variable name/value pairs sent to the target.</param>
        /// <param name="errorMessage">When failing, contains a human-readable error message.</param>
        /// <returns><c>true</c> if the operation has been successfully performed; otherwise <c>false</c>.</returns>
        public bool PerformExecuteOperation(string operationName, Dictionary<string, string> requestVariables, out string? errorMessage)
        {
            //Setting the configured line control
            this.configuration.SetLineControl();

            //Performing the operation
            return performExecuteOperation(operationName, requestVariables, out errorMessage);
        }

        /// <summary>
        /// Executes an operation using a specific line control and variable dictionaries.
        /// </summary>
        /// <param name="operationName">The name of the operation to execute.</param>
        /// <param name="lineControl">The line control values to apply for this request.</param>
        /// <param name="requestVariables">Request variable name/value pairs sent to the target.</param>
        /// <param name="responseVariables">In/out dictionary containing response variable values returned by the target.</param>
        /// <param name="errorMessage">When failing, contains a human-readable error message.</param>
        /// <returns><c>true</c> if the operation has been successfully performed; otherwise <c>false</c>.</returns>
        public bool PerformExecuteOperation(string operationName, LineControl lineControl, Dictionary<string, string> requestVariables, ref Dictionary<string, string>? responseVariables, out string? errorMessage)
        {
            //Setting the given line control
            this.configuration.SetLineControl(lineControl);

            //Performing the operation
            return performExecuteOperation(operationName, requestVariables, ref responseVariables, out errorMessage);
        }

        /// <summary>
        /// Executes an operation using a specific line control without returning response variables.
        /// </summary>
        /// <param name="operationName">The name of the operation to execute.</param>
        /// <param name="lineControl">The line control values to apply for this request.</param>
        /// <param name="requestVariables">Request variable name/value pairs sent to the target.</param>
        /// <param name="errorMessage">When failing, contains a human-readable error message.</param>
        /// <returns><c>true</c> if the operation has been successfully performed; otherwise <c>false</c>.</returns>
        public bool PerformExecuteOperation(string operationName, LineControl lineControl, Dictionary<string, string> requestVariables, out string? errorMessage)
        {
            //Setting the given line control
            this.configuration.SetLineControl(lineControl);

            //Performing the operation
            return performExecuteOperation(operationName, requestVariables, out errorMessage);
        }

        /// <summary>
        /// Executes an operation and maps response variable values back into the provided dictionary.
        /// Handles array vs scalar response variable values.
        /// </summary>
        /// <param name="operationName">The name of the operation to execute.</param>
        /// <param name="requestVariables">Request variable name/value pairs.</param>
        /// <param name="responseVariables">In/out dictionary populated with response variable values.</param>
        /// <param name="errorMessage">When failing, contains a human-readable error message.</param>
        /// <returns><c>true</c> if the operation has been successfully performed; otherwise <c>false</c>.</returns>
        private bool performExecuteOperation(string operationName, Dictionary<string, string> requestVariables, ref Dictionary<string, string>? responseVariables, out string? errorMessage)
        {
            // Only the keys of responseVariables matter. Each key naming a response variable of
            // the operation gets that variable's value, unknown keys are dropped, and the whole
            // dictionary is replaced. A null dictionary skips the mapping.
            errorMessage = null;

            // An unknown operation name returns false with a message instead of throwing.
            Operation? operation = this.configuration[operationName];

            if (operation == null)
            {
                errorMessage = string.Format(ApplicationResource.txt_OperationNotFound, operationName);

                return false;
            }

            try
            {
                //Get all variables
                List<CompilerVariable> variables = this.GetVariables(operation, requestVariables);

                //Send to DDL and receive the data  
                bool result = this.SendToDDLAndReceiveData(operation, variables);

                // When no response was received, the caller's dictionary stays as passed in.
                if (result && responseVariables != null)
                {
                    //Create the response variables dictionary
                    Dictionary<string, string> responseVariableValues = new Dictionary<string, string>();

                    //Correct the response variable values returned from the Direct Data Link
                    foreach (KeyValuePair<string, string> variable in responseVariables)
                    {
                        Variable? foundVariable = operation.ResponseVariables.Find((v) => v.Name == variable.Key);

                        if (foundVariable != null)
                        {
                            // Array values are joined with commas, e.g. ["1","2"] becomes "1,2".
                            if (foundVariable.Type == VariableTypeEnum.Array)
                            {
                                responseVariableValues.Add(variable.Key, string.Join(",", foundVariable.Values));
                            }
                            else
                            {
                                responseVariableValues.Add(variable.Key, foundVariable.Value);
                            }
                        }
                    }

                    //Update the in-out dictionary
                    responseVariables = responseVariableValues;
                }

                return result;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;

                return false;
            }
        }

        /// <summary>
        /// Executes an operation without returning response variables and captures any error message.
        /// </summary>
        /// <param name="operationName">The name of the operation to execute.</param>
        /// <param name="requestVariables">Request variable name/value pairs.</param>
        /// <param name="errorMessage">When failing, contains a human-readable error message.</param>
        /// <returns><c>true</c> if the operation has been successfully performed; otherwise <c>false</c>.</returns>
        private bool performExecuteOperation(string operationName, Dictionary<string, string> requestVariables, out string? errorMessage)
        {
            errorMessage = null;

            Operation? operation = this.configuration[operationName];

            if (operation == null)
            {
                errorMessage = string.Format(ApplicationResource.txt_OperationNotFound, operationName);

                return false;
            }

            //Get all variables
            List<CompilerVariable> variables = this.GetVariables(operation, requestVariables);

            // GetVariables runs before the try here, so its exceptions reach the caller instead of
            // errorMessage.
            try
            {
                //Send to DDL and receive the data   
                return this.SendToDDLAndReceiveData(operation, variables);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;

                return false;
            }
        }

        /// <summary>
        /// Executes an operation using a specific line control and returns detailed DDL errors when available.
        /// </summary>
        /// <param name="operationName">The name of the operation to execute.</param>
        /// <param name="lineControl">The line control values to apply for this request.</param>
        /// <param name="requestVariables">Request variable name/value pairs.</param>
        /// <param name="errorMessage">When failing, contains a human-readable error message.</param>
        /// <param name="responseErrors">When failing, contains detailed DDL response errors if available.</param>
        /// <returns><c>true</c> if the operation has been successfully performed; otherwise <c>false</c>.</returns>
        public bool PerformExecuteOperation(string operationName, LineControl lineControl, Dictionary<string, string> requestVariables, out string? errorMessage, out List<ResponseError>? responseErrors)
        {
            //Setting the given line control
            this.configuration.SetLineControl(lineControl);

            // The given line control is applied first, then the shared overload does the work.
            return this.PerformExecuteOperation(operationName, requestVariables, out errorMessage, out responseErrors);
        }

        /// <summary>
        /// Executes an operation and returns detailed DDL response errors when available.
        /// </summary>
        /// <param name="operationName">The name of the operation to execute.</param>
        /// <param name="requestVariables">Request variable name/value pairs.</param>
        /// <param name="errorMessage">When failing, contains a human-readable error message.</param>
        /// <param name="responseErrors">When failing, contains detailed DDL response errors if available.</param>
        /// <returns><c>true</c> if the operation has been successfully performed; otherwise <c>false</c>.</returns>
        private bool PerformExecuteOperation(string operationName, Dictionary<string, string> requestVariables, out string? errorMessage, out List<ResponseError>? responseErrors)
        {
            errorMessage = null;
            responseErrors = null;

            Operation? operation = this.configuration[operationName];

            if (operation == null)
            {
                errorMessage = string.Format(ApplicationResource.txt_OperationNotFound, operationName);

                return false;
            }

            //Get all variables
            List<CompilerVariable> variables = this.GetVariables(operation, requestVariables);

            // GetVariables runs before the try here, so its exceptions reach the caller instead of
            // errorMessage.
            try
            {
                //Send to DDL and receive the data  
                return this.SendToDDLAndReceiveData(operation, variables, out responseErrors);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;

                return false;
            }
        }

        /// <summary>
        /// Generates and sends the request telegram for an operation and processes the response, capturing DDL errors.
        /// </summary>
        /// <param name="operation">The operation to send.</param>
        /// <param name="variables">The compiler variables to use for template processing.</param>
        /// <param name="responseErrors">When failing, contains detailed DDL response errors if available.</param>
        /// <returns><c>true</c> when a response is received and loaded; otherwise <c>false</c>.</returns>
        private bool SendToDDLAndReceiveData(Operation operation, List<CompilerVariable> variables, out List<ResponseError>? responseErrors)
        {
            bool result = false;
            responseErrors = null;

            string? compilingException = null;

            try
            {
                //Process the operation template
                string? operationXMLTemplate = operation.XMLTemplate;

                TelegramCompiler telegramCompiler = new TelegramCompiler(this.configuration.MethodFactorySettings, operation);

                telegramCompiler.TryGenerateRequestTelegram(variables, ref operationXMLTemplate, ref compilingException);

                CommunicationInfo communicationInfo = new CommunicationInfo();

                if (string.IsNullOrEmpty(compilingException))
                {
                    //Send message
                    this.SendMessageToTarget(operationXMLTemplate, communicationInfo);

                    //Read the response
                    string response = communicationInfo.RecievedResponseTelegram();

                    if (!string.IsNullOrEmpty(response))
                    {
                        if (Miscellaneous.ErrorOccurred(response))
                        {
                            // Assigned before the throw, so the caller's out parameter still holds
                            // the list when errorMessage is filled from the exception.
                            responseErrors = Miscellaneous.ExtractMessageErrors(response);

                            throw new Exception($"{ApplicationResource.txt_errorsOccured}:{Environment.NewLine}{string.Join(Environment.NewLine, responseErrors.Select(e => e.Information).ToList())}");
                        }

                        //Load the operation response variables
                        operation.LoadResponseVariables(response, this.configuration.MethodFactorySettings.XPathSeparator);

                        result = true;
                    }
                }
                else
                {
                    throw new Exception(compilingException!);
                }
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        #endregion Methods
    }
}
