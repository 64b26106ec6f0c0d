// Stand-in for the SharePoint 2013 server object model (namespace Microsoft.SharePoint), the host
// program that can't run here. It holds only the types and members this project calls, kept plainly
// in memory for the life of the process: one site collection at "/" whose root web is the context
// web, lists with fields and items, property bags and user custom actions. The account that runs
// the process is the site's owner and holds every permission.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint
{
    public class SPContext
    {
        /// <summary>
        /// Always present here; in SharePoint, SPContext.Current is null outside a request to a
        /// site.
        /// </summary>
        private static readonly SPContext current = new SPContext();
        private readonly SPSite site = new SPSite(SPSite.Only.ID);

        public static SPContext Current { get { return current; } }
        public SPSite Site { get { return site; } }
        public SPWeb Web { get { return site.RootWeb; } }
        public SPFormContext FormContext { get; } = new SPFormContext();
        public SPContextPageInfo ContextPageInfo { get; } = new SPContextPageInfo();
    }

    public class SPFormContext
    {
        public SPControlMode FormMode { get; set; } = SPControlMode.Display;
    }

    public class SPContextPageInfo
    {
        public bool IsWebWelcomePage { get; set; }
    }

    public class SPSite : IDisposable
    {
        internal static readonly SPSite Only = new SPSite();
        private readonly Guid id;
        private readonly SPWeb rootWeb;

        private SPSite()
        {
            id = Guid.NewGuid();
            rootWeb = new SPWeb();
        }

        /// <summary>Opens the one site collection; any other id is not found.</summary>
        public SPSite(Guid id)
        {
            if (id != Only.ID)
                throw new System.IO.FileNotFoundException("No site collection with id " + id);
            this.id = id;
            rootWeb = Only.rootWeb;
        }

        public Guid ID { get { return id; } }
        public SPWeb RootWeb { get { return rootWeb; } }
        public string ServerRelativeUrl { get { return "/"; } }

        public SPWeb OpenWeb(Guid webId)
        {
            if (webId != rootWeb.ID)
                throw new System.IO.FileNotFoundException("No web with id " + webId);
            return rootWeb;
        }

        public void Dispose() { }
    }

    public class SPWeb : IDisposable
    {
        /// <summary>
        /// Always the account running the process, never null; in SharePoint, CurrentUser is the
        /// request's signed-in user and is null for anonymous access.
        /// </summary>
        private readonly SPUser currentUser = new SPUser(Environment.UserDomainName + "\\" + Environment.UserName, Environment.UserName);

        public Guid ID { get; } = Guid.NewGuid();
        public string Url { get { return "http://localhost/"; } }
        public string ServerRelativeUrl { get { return "/"; } }
        public bool AllowUnsafeUpdates { get; set; }
        public SPListCollection Lists { get; } = new SPListCollection();
        public SPPropertyBag Properties { get; } = new SPPropertyBag();
        public Hashtable AllProperties { get; } = new Hashtable();
        public SPUserCustomActionCollection UserCustomActions { get; } = new SPUserCustomActionCollection();
        public SPUser CurrentUser { get { return currentUser; } }

        public bool DoesUserHavePermissions(SPBasePermissions permissions)
        {
            // Always true here; SharePoint checks the mask against the current user's rights on
            // the web.
            return true;
        }

        /// <summary>
        /// Empty in this stub; in SharePoint, Update is what saves AllProperties changes, which
        /// here live only in memory.
        /// </summary>
        public void Update() { }
        public void Dispose() { }
    }

    public class SPPropertyBag : StringDictionary
    {
        public void Update() { }
    }

    public class SPUser
    {
        public SPUser(string loginName, string name)
        {
            LoginName = loginName;
            Name = name;
        }

        public string LoginName { get; }
        public string Name { get; }
        public string SystemUserKey { get { return LoginName; } }
        public string Email { get { return string.Empty; } }
    }

    [Flags]
    public enum SPBasePermissions : ulong
    {
        EmptyMask = 0,
        ManageWeb = 0x40000000,
        FullMask = ulong.MaxValue
    }

    public enum SPListTemplateType
    {
        GenericList = 100
    }

    public enum SPFieldType
    {
        Text = 2,
        Note = 3
    }

    public static class SPBuiltInFieldId
    {
        public static readonly Guid Title = new Guid("fa564e0f-0c70-4ab9-b863-0177e6ddd247");
    }

    public class SPListCollection
    {
        private readonly List<SPList> lists = new List<SPList>();

        public SPList this[string title]
        {
            get
            {
                var list = TryGetList(title);
                if (list == null)
                    throw new ArgumentException("List '" + title + "' does not exist.");
                return list;
            }
        }

        public SPList TryGetList(string title)
        {
            return lists.FirstOrDefault(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase));
        }

        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            if (TryGetList(title) != null)
                throw new InvalidOperationException("A list named '" + title + "' already exists.");
            var list = new SPList(title);
            // The description and template type are ignored, so every list gets the same generic
            // shape.
            lists.Add(list);
            return list.ID;
        }
    }

    public class SPList
    {
        private int nextId = 1;

        internal SPList(string title)
        {
            Title = title;
            Fields = new SPFieldCollection();
            // Title is the only built-in field here; a SharePoint list also has ID, Created,
            // Modified and others, so reading them through an item's indexer throws in this stub.
            Fields.Add("Title", SPFieldType.Text, true);
            Items = new SPListItemCollection(this);
        }

        public Guid ID { get; } = Guid.NewGuid();
        public string Title { get; }
        public bool Hidden { get; set; }
        public bool OnQuickLaunch { get; set; } = true;
        public SPFieldCollection Fields { get; }
        public SPListItemCollection Items { get; }

        public SPListItem AddItem()
        {
            return Items.Add();
        }

        public SPListItem GetItemById(int id)
        {
            var item = Items.Cast<SPListItem>().FirstOrDefault(i => i.ID == id);
            if (item == null)
                throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            return item;
        }

        /// <summary>
        /// Evaluates the one query shape this project sends:
        /// &lt;Where&gt;&lt;Eq&gt;&lt;FieldRef Name='…'/&gt;&lt;Value …&gt;…&lt;/Value&gt;&lt;/Eq&gt;&lt;/Where&gt;, with RowLimit.
        /// </summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            IEnumerable<SPListItem> found = Items.Cast<SPListItem>();
            if (!string.IsNullOrEmpty(query.Query))
            {
                var eq = XElement.Parse("<Query>" + query.Query + "</Query>").Element("Where").Element("Eq");
                var field = (string)eq.Element("FieldRef").Attribute("Name");
                var value = eq.Element("Value").Value;
                found = found.Where(i => Convert.ToString(i[field], CultureInfo.InvariantCulture) == value);
            }
            if (query.RowLimit > 0)
                found = found.Take((int)query.RowLimit);
            return new SPListItemCollection(this, found.ToList());
        }

        internal int Join(SPListItem item)
        {
            Items.Append(item);
            return nextId++;
        }

        public void Update() { }
    }

    public class SPQuery
    {
        public string Query { get; set; }
        public uint RowLimit { get; set; }
        public string ViewFields { get; set; }
    }

    public class SPListItemCollection : IEnumerable
    {
        private readonly SPList list;
        private readonly List<SPListItem> items;

        internal SPListItemCollection(SPList list, List<SPListItem> items = null)
        {
            this.list = list;
            this.items = items ?? new List<SPListItem>();
        }

        public int Count { get { return items.Count; } }
        public SPListItem this[int index] { get { return items[index]; } }

        /// <summary>The new item joins its list, and gets its ID, when it is first updated.</summary>
        public SPListItem Add()
        {
            return new SPListItem(list);
        }

        /// <summary>
        /// Removes the item only from this collection's own item list, so on a collection returned
        /// by GetItems the list itself keeps the item, unlike SharePoint, which deletes it from the
        /// list.
        /// </summary>
        public void DeleteItemById(int id)
        {
            items.RemoveAll(i => i.ID == id);
        }

        internal void Append(SPListItem item)
        {
            items.Add(item);
        }

        public IEnumerator GetEnumerator()
        {
            return items.ToList().GetEnumerator();
        }
    }

    public class SPListItem
    {
        private readonly SPList list;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal SPListItem(SPList list)
        {
            this.list = list;
        }

        public int ID { get; private set; }
        public string Title { get { return this["Title"] as string; } }
        public SPFieldCollection Fields { get { return list.Fields; } }

        public object this[string fieldName]
        {
            get
            {
                object value;
                if (!list.Fields.ContainsField(fieldName))
                    throw new ArgumentException("Value does not fall within the expected range.");
                return values.TryGetValue(fieldName, out value) ? value : null;
            }
            set
            {
                if (!list.Fields.ContainsField(fieldName))
                    throw new ArgumentException("Value does not fall within the expected range.");
                values[fieldName] = value;
            }
        }

        public object this[Guid fieldId]
        {
            get { return this[FieldName(fieldId)]; }
            set { this[FieldName(fieldId)] = value; }
        }

        private static string FieldName(Guid fieldId)
        {
            if (fieldId != SPBuiltInFieldId.Title)
                throw new ArgumentException("Value does not fall within the expected range.");
            return "Title";
        }

        /// <summary>
        /// Only the first call does anything: it gives the item its ID and adds it to the list.
        /// Values set on an item take effect at once, whereas SharePoint saves them only on Update.
        /// </summary>
        public void Update()
        {
            if (ID == 0)
                ID = list.Join(this);
        }
    }

    public class SPFieldCollection
    {
        private readonly List<SPField> fields = new List<SPField>();

        public SPField this[string name]
        {
            get
            {
                var index = fields.FindIndex(f => string.Equals(f.InternalName, name, StringComparison.OrdinalIgnoreCase));
                if (index < 0)
                    throw new ArgumentException("Field '" + name + "' does not exist.");
                // A field whose type was changed to Note is handed out as a multi-line text field.
                if (fields[index].Type == SPFieldType.Note && !(fields[index] is SPFieldMultiLineText))
                    fields[index] = new SPFieldMultiLineText(fields[index].InternalName, fields[index].Required);
                return fields[index];
            }
        }

        public bool ContainsField(string name)
        {
            return fields.Any(f => string.Equals(f.InternalName, name, StringComparison.OrdinalIgnoreCase));
        }

        public string Add(string name, SPFieldType type, bool required)
        {
            if (ContainsField(name))
                throw new ArgumentException("A field named '" + name + "' already exists.");
            fields.Add(type == SPFieldType.Note ? new SPFieldMultiLineText(name, required) : new SPField(name, type, required));
            return name;
        }

        public void Delete(string name)
        {
            fields.Remove(this[name]);
        }
    }

    public class SPField
    {
        internal SPField(string name, SPFieldType type, bool required)
        {
            InternalName = name;
            Type = type;
            Required = required;
        }

        public string InternalName { get; }
        public SPFieldType Type { get; set; }
        public bool Required { get; set; }

        public void Update() { }
    }

    public class SPFieldMultiLineText : SPField
    {
        internal SPFieldMultiLineText(string name, bool required) : base(name, SPFieldType.Note, required)
        {
        }

        public bool RichText { get; set; } = true;
    }

    public class SPUserCustomActionCollection : IEnumerable<SPUserCustomAction>
    {
        private readonly List<SPUserCustomAction> actions = new List<SPUserCustomAction>();

        public int Count { get { return actions.Count; } }

        public SPUserCustomAction Add()
        {
            var action = new SPUserCustomAction(actions);
            actions.Add(action);
            return action;
        }

        public IEnumerator<SPUserCustomAction> GetEnumerator()
        {
            return actions.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SPUserCustomAction
    {
        private readonly List<SPUserCustomAction> owner;

        internal SPUserCustomAction(List<SPUserCustomAction> owner)
        {
            this.owner = owner;
        }

        public string Title { get; set; }
        public string Location { get; set; }
        public int Sequence { get; set; }
        public string CommandUIExtension { get; set; }

        public void Update() { }

        public void Delete()
        {
            owner.Remove(this);
        }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>The process account already holds every permission, so the code just runs.</summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            secureCode();
        }
    }

    public class SPRegionalSettings
    {
        public static bool IsRightToLeftLocale(int lcid)
        {
            return new CultureInfo(lcid).TextInfo.IsRightToLeft;
        }
    }
}
