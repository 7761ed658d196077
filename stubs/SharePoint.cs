// Stand-in for the SharePoint server object model: only the members that ItemPermissions calls,
// over a farm kept in the XML file named by SP_FARM (stubs/farm.xml is a sample).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Security
{
    public static class SPSecurity
    {
        /// <summary>
        /// Runs the delegate directly under the caller's identity in this stub, unlike SharePoint,
        /// which runs it as the application pool account.
        /// </summary>
        public static void RunWithElevatedPrivileges(Action code) => code();
    }
}

namespace Microsoft.SharePoint
{
    public class SPSite : IDisposable
    {
        internal static string Farm => Environment.GetEnvironmentVariable("SP_FARM");
        string url;
        XElement site;

        public SPSite(string requestUrl)
        {
            url = requestUrl;
            site = XDocument.Load(Farm).Root.Elements("site").First(Starts);
        }

        public bool AllowUnsafeUpdates { get; set; }
        public SPWebCollection AllWebs => new SPWebCollection(site.Elements("web").Select(w => new SPWeb { Node = w }));
        public SPWeb OpenWeb() => new SPWeb { Node = site.Elements("web").Where(Starts).OrderBy(w => w.Attribute("url").Value.Length).Last() };
        bool Starts(XElement node) => (url + "/").StartsWith(node.Attribute("url").Value + "/");
        public void Dispose() { }
    }

    public class SPWebCollection : List<SPWeb>
    {
        public SPWebCollection(IEnumerable<SPWeb> webs) : base(webs) { }
    }

    public class SPWeb : IDisposable
    {
        internal XElement Node;

        public string Url => Node.Attribute("url").Value;
        public bool AllowUnsafeUpdates { get; set; }
        public SPRoleDefinitionCollection RoleDefinitions => new SPRoleDefinitionCollection(Node.Elements("role").Select(r => new SPRoleDefinition { Name = r.Attribute("name").Value }));
        public Dictionary<string, SPList> Lists => Node.Elements("list").ToDictionary(l => l.Attribute("name").Value, l => new SPList { Node = l });
        /// <summary>
        /// Any name gives a user here, unlike SharePoint, which resolves the logon name and throws
        /// when it cannot find the user.
        /// </summary>
        public SPUser EnsureUser(string logonName) => new SPUser { LoginName = logonName };
        public void Dispose() { }

        public SPFile GetFile(string fileUrl)
        {
            XElement item = Node.Elements("list").Elements("item").FirstOrDefault(i => Url + "/" + (string)i.Attribute("file") == fileUrl);
            return new SPFile { Item = item == null ? null : new SPListItem { Node = item } };
        }
    }

    public class SPList
    {
        internal XElement Node;

        public SPListItem GetItemById(int id) => new SPListItem { Node = Node.Elements("item").First(i => (int)i.Attribute("id") == id) };
    }

    public class SPFile
    {
        public SPListItem Item;
    }

    public class SPListItem
    {
        internal XElement Node;

        public bool HasUniqueRoleAssignments => Node.Attribute("unique") != null;
        public SPRoleAssignmentCollection RoleAssignments => new SPRoleAssignmentCollection { Node = Node };

        /// <summary>
        /// The argument is ignored in this stub, whereas in SharePoint true copies the inherited
        /// role assignments onto the item.
        /// </summary>
        public void BreakRoleInheritance(bool copyRoleAssignments)
        {
            Node.SetAttributeValue("unique", true);
            Node.Document.Save(SPSite.Farm);
        }
    }

    public class SPRoleAssignmentCollection
    {
        internal XElement Node;

        public void Add(SPRoleAssignment assignment)
        {
            foreach (SPRoleDefinition role in assignment.RoleDefinitionBindings)
                Node.Add(new XElement("assign", new XAttribute("user", assignment.Member.LoginName), new XAttribute("role", role.Name)));
            Node.Document.Save(SPSite.Farm);
        }
    }

    public class SPRoleAssignment
    {
        public SPUser Member;
        public List<SPRoleDefinition> RoleDefinitionBindings = new List<SPRoleDefinition>();

        public SPRoleAssignment(SPUser user)
        {
            Member = user;
        }
    }

    public class SPRoleDefinitionCollection : List<SPRoleDefinition>
    {
        public SPRoleDefinitionCollection(IEnumerable<SPRoleDefinition> roles) : base(roles) { }
        public SPRoleDefinition this[string name] => Find(r => r.Name == name) ?? throw new ArgumentException(name);
    }

    public class SPRoleDefinition
    {
        public string Name;
    }

    public class SPUser
    {
        public string LoginName;
    }
}
