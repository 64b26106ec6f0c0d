/*
 * One EngineMetadata entry of AllMiriTiaMetaData: an id, a title, a code and a type, all strings.
 */
namespace MiriTia.Foundation.Common.Model
{
    public class MiriTiaMetadata
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public string MiriTiaCode { get; set; }

        public string MiriTiaType { get; set; }
    }
}
