/*
 * Holds string names shared across the project: per-request item keys, a key inside the caching
 * settings, list titles, field internal names, adapter names and resource-file keys. The only type
 * with instance data is ListField, which describes a list field by internal name, SharePoint field
 * type and whether it is required; Lists.ConnectionsFields uses it for the connections list's one
 * extra field.
 */
using System.Collections.Generic;
using Microsoft.SharePoint;

namespace MiriTia.Common.Helpers
{
    public static class Constants
    {
        // Request item keys
        public const string AssetsRequiredKey = "MiriTiaAssetsRequired";
        public const string BrandingSavedKey = "MiriTiaBrandingSaved";
        public const string DisableAutoInitKey = "MiriTiaDisableAutoInit";
        public const string PlatformKey = "MiriTiaPlatform";

        // Caching settings key
        public const string ForceRefreshNonce = "ForceRefreshNonce";

        public class ListField
        {
            public string fieldName;
            public SPFieldType fieldType;
            public bool required;

            public ListField(string fieldName, SPFieldType fieldType, bool required)
            {
                this.fieldName = fieldName;
                this.fieldType = fieldType;
                this.required = required;
            }
        }

        public static class Lists
        {
            public const string Connections = "MiriTiaConnections";
            public const string MiriTiaMetaData = "MiriTiaMetaData";
            public const string UserDefinedMiriTias = "UserDefinedMiriTias";

            /// <summary>
            /// Static readonly fixes only the reference: items added to this list, or changes to
            /// the public fields of its ListField objects, are seen by every later reader in the
            /// process.
            /// </summary>
            public static readonly List<ListField> ConnectionsFields = new List<ListField>
            {
                new ListField(Fields.ConnectionData, SPFieldType.Note, false)
            };
        }

        public static class Fields
        {
            /// <summary>
            /// Lists.ConnectionsFields declares this field as a Note (multi-line text) field that
            /// is not required.
            /// </summary>
            public const string ConnectionData = "ConnectionData";
            public const string MetaDataName = "MetaDataName";
            public const string MetaDataCategory = "MetaDataCategory";
            public const string MetaDataFields = "MetaDataFields";
            public const string MetaDataLink = "MetaDataLink";
            public const string MetaDataNotes = "MetaDataNotes";
            public const string MetaDataMiritia = "MetaDataMiritia";
            public const string MiriTiaCode = "MiriTiaCode";
            public const string MiriTiaType = "MiriTiaType";
            public const string MiriTiaIsActive = "MiriTiaIsActive";
        }

        public static class ConnectionsAdapters
        {
            public const string Connection = "connection";
        }

        public static class ServicesAdapters
        {
            public const string GenericODataService = "genericODataService";
        }

        /// <summary>
        /// Keys of the client's resource file, not display text.
        /// </summary>
        public static class ResourceFileDefinitions
        {
            public const string LicenseDisabledPart = "LicenseDisabledPart";
            public const string ReplaceDisabled = "ReplaceDisabled";
            public const string EvalExpired = "EvalExpired";
            public const string NoLicenseInstalled = "NoLicenseInstalled";
            public const string ExceedsLicUserCnt = "ExceedsLicUserCnt";
        }
    }
}
