/*
 * One element of MiriTiaInserterMetadata.Fields: naming and type text, a value, two flags and a
 * free-form Config dictionary, which starts null.
 */
using System.Collections.Generic;

namespace MiriTia.Foundation.Common.Model
{
    public class MiriTiaMetaField
    {
        public string Name { get; set; }

        public string Label { get; set; }

        public string Description { get; set; }

        public string Type { get; set; }

        public Dictionary<string, object> Config { get; set; }

        public bool Validation { get; set; }

        public string Value { get; set; }

        public bool ConnectEnable { get; set; }
    }
}
