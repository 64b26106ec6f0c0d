using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Microsoft.SharePoint;
using MiriTia.Common.Helpers;
using MiriTia.Foundation.Common.Extensions;
using MiriTia.Foundation.Common.Infrastructure;
using MiriTia.Foundation.Common.Metadata;
using MiriTia.Foundation.Common.Model;
using System.Text.RegularExpressions;
using System.Web;
using MiriTia.Foundation.Common.Helpers;

namespace MiriTia.Foundation.Common.Infrastructure
{
    /// <summary>
    /// Manage all metadata
    /// </summary>
    public class MiriTiaMetadataService
    {
        private static object _locker = new object();

        /// <summary>
        /// Prefixed with the site URL so each site collection gets its own cache entry; outside a
        /// site context every caller shares the bare name.
        /// </summary>
        private string _cacheKey
        {
            get
            {
                if (SPContext.Current == null || SPContext.Current.Site == null)
                {
                    return _cacheName;
                }

                return SPContext.Current.Site.ServerRelativeUrl + _cacheName;
            }
        }
        private string _cacheName = "miritiaMetadata";

        /// <summary>
        /// Group 1 is the name attribute value, group 2 the inner text, which may span lines; the
        /// quote class also accepts '|' as a quote.
        /// </summary>
        private string _fieldPattern = @"<field(?:.*?)name=['|""](.*?)['|""](?:.*?)?>((\n|.)*?)</field>";

        private AllMiriTiaMetaData _metaData
        {
            get
            {
                if (_useCache)
                {
                    // HttpContext.Current must be non-null here; only the Cache is null-checked.
                    if (HttpContext.Current.Cache != null)
                    {
                        if (HttpContext.Current.Cache[_cacheKey] != null)
                        {
                            return HttpContext.Current.Cache[_cacheKey] as AllMiriTiaMetaData;
                        }
                    }
                }
                return null;
            }
            set
            {
                if (_useCache)
                {
                    if (HttpContext.Current.Cache != null)
                    {
                        // Assigning null evicts the entry, which is how callers force a reload.
                        if (value == null)
                        {
                            HttpContext.Current.Cache.Remove(_cacheKey);
                        }
                        else
                        {
                            HttpContext.Current.Cache[_cacheKey] = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The list is resolved once per service instance; after the first access, switching _web
        /// does not change which list is returned.
        /// </summary>
        private SPList _cachedList = null;
        private SPList _metaDataList
        {
            get
            {
                if (_cachedList != null)
                {
                    return _cachedList;
                }

                // The previous AllowUnsafeUpdates value is restored after the list is created or
                // altered, so GET requests can write here.
                var allowUnsafeUpdates = _web.AllowUnsafeUpdates;
                _web.AllowUnsafeUpdates = true;
                _cachedList = _web.Lists.TryGetList(Constants.Lists.MiriTiaMetaData);
                if (_cachedList == null)
                {
                    _cachedList = CreateMetaDataStorageList(Constants.Lists.MiriTiaMetaData);
                }

                //Add missing fields
                AddMissingListFields(_cachedList);
                _web.AllowUnsafeUpdates = allowUnsafeUpdates;
                return _cachedList;
            }
        }

        private SPWeb _web
        {
            get
            {
                if (_sharePointWeb != null)
                {
                    return _sharePointWeb;
                }

                // Defaults to the root web, so the list is always looked up at the site collection
                // root unless _web has been set.
                _sharePointWeb = SPContext.Current.Site.RootWeb;

                return _sharePointWeb;
            }

            set
            {
                _sharePointWeb = value;
            }
        }
        private SPWeb _sharePointWeb = null;

        private bool _useCache = true;

        /// <summary>
        /// Create or update entry for the AllMetaData visualization in the UI
        /// </summary>
        /// <param name="name"></param>
        /// <param name="shortCodeExpression"></param>
        public void CreateMetaData(string name, string shortCodeExpression)
        {
            var md = CreateMiriTiaMetaData(name, shortCodeExpression);
            UpdateOrCreateActionMetaDataStorageList(md);
            // Forces a cache reload so the new entry is visible right away.
            GetAllMiriTiaMetaData(true);
        }

        /// <summary>
        /// Delete miritia action from miritia source
        /// </summary>
        /// <param name="tagname"></param>
        public void DeleteMetaData(string tagname)
        {
            SPList list = _metaDataList;

            SPQuery query = new SPQuery();
            // The tag name is XML-escaped because it is placed inside CAML; only the first item
            // with that title is removed.
            query.Query = string.Format("<Where><Eq><FieldRef Name='Title'/><Value Type='Text'>{0}</Value></Eq></Where>", SecurityElement.Escape(tagname));
            query.RowLimit = 1;
            // An empty ViewFields keeps the query from fetching field values; only the ID is
            // needed.
            query.ViewFields = "";
            SPListItemCollection listItems = list.GetItems(query);
            SPListItem item = listItems.Count > 0 ? listItems[0] : null;
            if (item != null)
            {
                list.Items.DeleteItemById(item.ID);
            }

            // Refreshes the cache after deletion, even when no item matched.
            GetAllMiriTiaMetaData(true);
        }

        /// <summary>
        /// Return all metadata. Fallback is creating new, if no list available
        /// </summary>
        /// <returns></returns>
        public AllMiriTiaMetaData GetAllMetaData()
        {
            // Served from cache when present; otherwise it is rebuilt under the lock.
            var all = _metaData;

            if (all == null)
            {
                all = GetAllMiriTiaMetaData(false);
            }

            return all;
        }

        /// <summary>
        /// Create entry if it not exist, if exist update
        /// </summary>
        /// <param name="md"></param>
        private void UpdateOrCreateActionMetaDataStorageList(MiriTiaInserterMetadata md)
        {
            SPList list = _metaDataList;

            //Check if item already exist
            SPQuery query = new SPQuery();
            query.Query = string.Format("<Where><Eq><FieldRef Name='Title'/><Value Type='Text'>{0}</Value></Eq></Where>", SecurityElement.Escape(md.Title));
            query.RowLimit = 1;
            query.ViewFields = "";
            SPListItemCollection listItems = list.GetItems(query);
            // Matches by title, so a name that already exists overwrites that entry instead of
            // creating a duplicate.
            SPListItem item = listItems.Count > 0 ? listItems[0] : list.Items.Add();

            item[SPBuiltInFieldId.Title] = md.Title;
            item[Constants.Fields.MetaDataName] = md.Name;
            item[Constants.Fields.MetaDataCategory] = md.Category;
            // Fields are stored serialized in a plain-text multi-line field and read back with
            // FromStr.
            item[Constants.Fields.MetaDataFields] = md.Fields.ToStr(true);
            item[Constants.Fields.MetaDataLink] = md.Link;
            item[Constants.Fields.MetaDataNotes] = md.Notes;
            item[Constants.Fields.MetaDataMiritia] = md.Miritia;
            item.Update();
        }

        /// <summary>
        /// Create metadata storage based on actions
        /// </summary>
        /// <param name="name"></param>
        /// <param name="shortCodeExpression"></param>
        /// <returns></returns>
        private MiriTiaInserterMetadata CreateMiriTiaMetaData(string name, string shortCodeExpression)
        {
            var metadata = new MiriTiaInserterMetadata();

            metadata.Category = "Custom";
            metadata.Name = name;
            metadata.Title = name;
            metadata.Miritia = string.Format(@"<miritia name=""{0}"">", name);

            //Fetch all options
            //Search for field tags with their name
            var matches = Regex.Matches(shortCodeExpression, _fieldPattern);
            metadata.Fields = new List<MiriTiaMetaField>();
            
            foreach (Match m in matches)
            {
                // Groups.Count is always above 1 for this pattern, so every match is processed;
                // group 1 is the name attribute, which is used as the field key.
                if (m.Groups.Count > 1)
                {
                    var key = m.Groups[1].Value;
                    var lowerKey = key.Trim().ToLower();
                    // Keys are compared after trimming and lowercasing, so "Lang" and " lang"
                    // produce one field.
                    if(!metadata.Fields.Any(c=>c.Name == lowerKey))
                    {
                        var field = new MiriTiaMetaField();
                        field.Name = lowerKey;
                        field.Label = key;
                        field.Description = key;

                        // A "language" key becomes a dropdown with auto value under a fixed name,
                        // so a later "language" duplicate is not detected by the name check.
                        if (lowerKey == "language")
                        {
                            field.Type = "Dropdown";
                            field.Name = "dropdownteype";
                            field.Config = new Dictionary<string, object>();
                            field.Config.Add("allowAutoValue", true);
                        }
                        else
                        {
                            field.Type = "String";
                        }

                        field.Validation = false;
                        field.Value = "";
                        field.ConnectEnable = true;

                        metadata.Fields.Add(field);
                    }
                }
            }

            return metadata;
        }

        /// <summary>
        /// Create storage list
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private SPList CreateMetaDataStorageList(string name)
        {
            _web.Lists.Add(name, string.Empty, SPListTemplateType.GenericList);
            // Fetched again by title after Add, so the list name must be unique among the web's
            // list titles.
            var list = _web.Lists[name];
            list.Hidden = true;
            list.Update();

            return list;
        }

        /// <summary>
        /// Load and cache the all meta data information. Lock object so only one thread at a time executes it.
        /// </summary>
        /// <param name="updateRefetchCache"></param>
        /// <returns></returns>
        private AllMiriTiaMetaData GetAllMiriTiaMetaData(bool updateRefetchCache = false)
        {
            // The static lock serializes rebuilds across all instances, so concurrent requests do
            // not load the list in parallel.
            lock (_locker)
            {
                if (updateRefetchCache)
                {
                    // Clearing the cache first makes the null check below force a reload.
                    _metaData = null;
                }

                var all = _metaData;
                if (all == null)
                {
                    all = GetAllMiriTiaMetaDataWithElevatedPrivileges();
                }

                return all;
            }
        }

        /// <summary>
        /// For not admin users
        /// </summary>
        /// <returns></returns>
        private AllMiriTiaMetaData GetAllMiriTiaMetaDataWithElevatedPrivileges()
        {
            AllMiriTiaMetaData allMiriTiaMetaData = new AllMiriTiaMetaData();

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // A new SPSite is opened inside the elevated block so operations run under the
                // elevated account rather than the caller's.
                using (SPSite site = new SPSite(SPContext.Current.Site.ID))
                {
                    using (SPWeb elevatedWeb = site.OpenWeb(site.RootWeb.ID))
                    {
                        //Switch to allowed scope
                        _web = elevatedWeb;

                        // _web was just pointed at the elevated web, so a list not yet cached is
                        // created or upgraded with elevated rights.
                        SPList list = _metaDataList;
                        var fullList = elevatedWeb.Lists.TryGetList(Constants.Lists.UserDefinedMiriTias);

                        //UI checking and no cde
                        if (list == null || fullList == null)
                        {
                            // Returns an empty catalogue without caching it, so the next read
                            // tries again; the web and list are reset as below.
                            _sharePointWeb = null;
                            _cachedList = null;
                            return;
                        }

                        //Otherwise default if not exist
                        bool hasType = fullList.Fields.ContainsField(Constants.Fields.MiriTiaType);

                        //Map title to code and type; an item with no title is skipped, and the
                        //first of several items with one title is taken
                        var userDefinedByTitle = fullList
                            .Items
                            .Cast<SPListItem>()
                            .Where(c => c[SPBuiltInFieldId.Title] is string)
                            .GroupBy(c => c[SPBuiltInFieldId.Title] as string, (title, items) => items.First())
                            .ToDictionary(c => c[SPBuiltInFieldId.Title] as string, c => new { code = c[Constants.Fields.MiriTiaCode] as string, type = hasType ? c[Constants.Fields.MiriTiaType] as string : null });

                        foreach (SPListItem i in list.Items)
                        {
                            var title = i.Title;

                            // Only entries that have a matching user-defined item are included;
                            // orphan metadata rows are skipped.
                            if (userDefinedByTitle.ContainsKey(title))
                            {
                                var metadata = new MiriTiaMetadata();
                                metadata.Id = i.ID.ToString();
                                metadata.Title = title;
                                metadata.MiriTiaCode = userDefinedByTitle[title].code;
                                metadata.MiriTiaType = userDefinedByTitle[title].type;

                                allMiriTiaMetaData.EngineMetadata.Add(metadata);

                                var inserter = new MiriTiaInserterMetadata();
                                inserter.Title = title;
                                inserter.Name = i[Constants.Fields.MetaDataName] as string;
                                inserter.Category = i[Constants.Fields.MetaDataCategory] as string;
                                var fields = i[Constants.Fields.MetaDataFields] as string;
                                // Empty or missing field text leaves Fields unset rather than
                                // deserializing.
                                if (!string.IsNullOrEmpty(fields))
                                {
                                    inserter.Fields = fields.FromStr<IList<MiriTiaMetaField>>();
                                }

                                inserter.Link = i[Constants.Fields.MetaDataLink] as string;
                                inserter.Notes = i[Constants.Fields.MetaDataNotes] as string;
                                inserter.Miritia = i[Constants.Fields.MetaDataMiritia] as string;

                                allMiriTiaMetaData.InserterMetadata.Add(inserter);
                            }
                        }

                        //Switch back
                        _metaData = allMiriTiaMetaData;
                        // Resets the web and the list so later calls fall back to the context root
                        // web instead of the disposed elevated one.
                        _sharePointWeb = null;
                        _cachedList = null;
                    }
                }
            });

            return allMiriTiaMetaData;
        }

        /// <summary>
        /// Check if fields are missing from upgrades
        /// </summary>
        /// <param name="list"></param>
        private void AddMissingListFields(SPList list)
        {
            if (!list.Fields.ContainsField(Constants.Fields.MetaDataName))
            {
                // Each column is added only when missing, so existing lists are upgraded in place
                // and repeated runs do nothing.
                list.Fields.Add(Constants.Fields.MetaDataName, SPFieldType.Text, true);
                list.Update();
            }
            if (!list.Fields.ContainsField(Constants.Fields.MetaDataCategory))
            {
                list.Fields.Add(Constants.Fields.MetaDataCategory, SPFieldType.Text, true);
                list.Update();

            }
            if (!list.Fields.ContainsField(Constants.Fields.MetaDataFields))
            {
                list.Fields.Add(Constants.Fields.MetaDataFields, SPFieldType.Note, true);
                list.Update();
                var field = list.Fields[Constants.Fields.MetaDataFields] as SPFieldMultiLineText;
                // Plain text keeps the serialized field data from being altered by rich-text
                // handling.
                field.RichText = false;
                field.Update();
            }
            if (!list.Fields.ContainsField(Constants.Fields.MetaDataLink))
            {
                list.Fields.Add(Constants.Fields.MetaDataLink, SPFieldType.Text, true);
                list.Update();
            }
            if (!list.Fields.ContainsField(Constants.Fields.MetaDataNotes))
            {
                list.Fields.Add(Constants.Fields.MetaDataNotes, SPFieldType.Note, true);
                list.Update();
            }
            if (!list.Fields.ContainsField(Constants.Fields.MetaDataMiritia))
            {
                list.Fields.Add(Constants.Fields.MetaDataMiritia, SPFieldType.Text, true);
                list.Update();
            }

            if (list.Fields.ContainsField(Constants.Fields.MetaDataFields))
            {
                SPField spf = list.Fields[Constants.Fields.MetaDataFields];

                // At some point we started creating the field as a single line of text instead of multiple lines of text.
                // If the field still has this value, we need to convert it for the intended functionality to work.
                if (spf.Type == SPFieldType.Text)
                {
                    // Changing the type in place keeps stored values; RichText is then turned off
                    // as for new fields.
                    spf.Type = SPFieldType.Note;
                    spf.Update();
                    var field = list.Fields[Constants.Fields.MetaDataFields] as SPFieldMultiLineText;
                    field.RichText = false;
                    field.Update();

                    list.Update();
                }
            }
        }
    }
}
