/*
 * Names the location keys. The keys lineNo through toolPos match the attributes that
 * SynchronizeXmlTemplateAttribute writes on the location element.
 */
namespace DirectDataLink
{
    public static class LocationVariables
    {
        public const string PROCESS_NO = "processNo";
        public const string LINE_NO = "lineNo";
        public const string STAT_NO = "statNo";
        public const string STAT_IDX = "statIdx";
        public const string FU_NO = "fuNo";
        public const string WORK_POS = "workPos";
        public const string TOOL_POS = "toolPos";
    }
}
