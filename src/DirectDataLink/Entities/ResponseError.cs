/*
 * Holds one error reported in an operation response, and Information joins the code, text and
 * source into a single readable line.
 */
namespace DirectDataLink.Entities
{
    public class ResponseError
    {
        public string EventId { get; set; }
        public string Code { get; set; }
        public string Text { get; set; }
        public string Source { get; set; }
        public string SourceCode { get; set; }

        public string Information => $"- Code ={this.Code}, Text ={this.Text} and Source ={this.Source}.";
    }
}
