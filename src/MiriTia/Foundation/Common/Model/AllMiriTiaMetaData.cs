using System.Collections.Generic;

namespace MiriTia.Foundation.Common.Model
{
    /// <summary>
    /// The metadata catalogue handed to the page scripts: the view adapters (EngineMetadata) and
    /// the form adapters (InserterMetadata).
    /// </summary>
    public class AllMiriTiaMetaData
    {
        public List<MiriTiaMetadata> EngineMetadata { get; set; } = new List<MiriTiaMetadata>();

        public List<MiriTiaInserterMetadata> InserterMetadata { get; set; } = new List<MiriTiaInserterMetadata>();
    }
}
