/*
 * One entry of AllMiriTiaMetaData.InserterMetadata, made of plain settable properties; none is
 * initialized, so Fields stays null until it is set.
 */
using System.Collections.Generic;

namespace MiriTia.Foundation.Common.Model
{
    public class MiriTiaInserterMetadata
    {
        public string Title { get; set; }

        public string Name { get; set; }

        public string Category { get; set; }

        public IList<MiriTiaMetaField> Fields { get; set; }

        public string Link { get; set; }

        public string Notes { get; set; }

        public string Miritia { get; set; }
    }
}
