using DirectDataLink.Entities;
using System.Collections.Generic;

namespace DirectDataLink
{
    public interface IDirectDataLinkProxy
    {
        /// <summary>
        /// Executa uma operação no plc
        /// </summary>
        /// <param name="operationName"></param>
        /// <param name="requestVariables"></param>
        /// <param name="responseVariables"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        bool PerformExecuteOperation(string operationName, Dictionary<string, string> requestVariables, ref Dictionary<string, string> responseVariables, out string errorMessage);

        bool PerformExecuteOperation(string operationName, Dictionary<string, string> requestVariables, out string errorMessage);

        /// <summary>
        /// Executa uma operação no plc, sendo passado o contexto de localizacao do plc a ser utilizada em todas as operacoes no planc, desde que nao haja outro contexto de localizacao setado na propria operacao
        /// </summary>
        /// <param name="operationName">Nome da operacao</param>
        /// <param name="lineControl">Contexto de localizacao do plc</param>
        /// <param name="requestVariables">Recebe um dicionario de variaveis a serem passados para o plc</param>
        /// <param name="responseVariables">O dicionario de variaveis de responseta da operacao</param>
        /// <param name="errorMessage">Erros retornados</param>
        /// <returns></returns>
        bool PerformExecuteOperation(string operationName, LineControl lineControl, Dictionary<string, string> requestVariables, ref Dictionary<string, string> responseVariables, out string errorMessage);

        bool PerformExecuteOperation(string operationName, LineControl lineControl, Dictionary<string, string> requestVariables, out string errorMessage);

        bool PerformExecuteOperation(string operationName, LineControl lineControl, Dictionary<string, string> requestVariables, out string errorMessage, out List<ResponseError> responseErrors);
    }
}
