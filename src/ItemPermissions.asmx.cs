/*
 * Grants SharePoint permissions on list items and files named by URL, and lists the webs and role
 * names a client can pick from. SetRoleDefinitions splits semicolon-separated documents, users and
 * roles, then runs with elevated privileges. For each document it opens the site and web, resolves
 * the item through GetListItem, breaks its inheritance and adds one assignment per user and role.
 * GetAllWebLocations and GetWebSiteRoles only read and return names.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;

public class ItemPermissions : System.Web.Services.WebService
{
    public ItemPermissions()
    {
    }

    [WebMethod]
    public void SetRoleDefinitions(string docUrls, string userNames, string permissions)
    {
        // These are declared outside the delegate so the finally block can reach the last site and
        // web the loop opened.
        SPSite site = null;
        SPWeb web = null;
        try
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                string[] docs = docUrls.Split(';');
                string[] users = userNames.Split(';');
                string[] roles = permissions.Split(';');
                if (docs.Length > 0 && users.Length>0)
                {
                    for (int i = 0; i < docs.Length; i++)
                    {
                        if (string.IsNullOrEmpty(docs[i].Trim())) continue;

                            // The previous document's site and web are disposed before new ones
                            // open, so only one pair is held at a time.
                            if (web != null) web.Dispose();
                            if (site != null) site.Dispose();
                            site = new SPSite(docs[i]);
                            web = site.OpenWeb();
                            site.AllowUnsafeUpdates = true;
                            web.AllowUnsafeUpdates = true;
                            SPListItem item = GetListItem(docs[i], web);
                            if (item != null)
                            {
                                // Roles are not paired with users by index, so every user gets
                                // every listed role.
                                for (int j = 0; j < users.Length; j++)
                                {
                                    // This runs for each user, but only the first call changes
                                    // anything, because the item then has unique assignments.
                                    BreakRoleInheritanceToDoc(item);
                                    if (string.IsNullOrEmpty(users[j].Trim())) continue;
                                    AssignRoleToDoc(web, item, users[j], roles);
                                }

                            }

                    }
                }

            });
        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            if (web != null) web.Dispose();
            if (site != null) site.Dispose();
        }

    }
    private void AssignRoleToDoc(SPWeb web, SPListItem item, string userName, string[] roles)
    {
        SPUser user = web.EnsureUser(userName);
        foreach (string r in roles)
        {
            // Limited Access is skipped, as in GetWebSiteRoles, and so are blank entries, such as
            // one left by a trailing semicolon.
            if (r != "Limited Access" && r.Trim() != "")
            {
                SPRoleDefinition roleDefinition = web.RoleDefinitions[r];
                // A new assignment is built for each role, bound to that single definition.
                SPRoleAssignment roleAssignment = new SPRoleAssignment(user);
                roleAssignment.RoleDefinitionBindings.Add(roleDefinition);
                item.RoleAssignments.Add(roleAssignment);
            }
        }
    }
    private void BreakRoleInheritanceToDoc(SPListItem item)
    {
        // Passing true copies the inherited assignments onto the item, so existing access is kept
        // and the new roles are added to it.
        if (!item.HasUniqueRoleAssignments)
            item.BreakRoleInheritance(true);
    }
    private SPListItem GetListItem(string docUrl, SPWeb web)
    {
        SPListItem item = null;
        // Only a match after the first character counts as a list URL, and anything else is
        // treated as a file path.
        if (docUrl.IndexOf("Lists") > 0)
        {
            // The offset 6 skips "Lists/", so .../Lists/My%20Tasks/DispForm.aspx?ID=7&Source=x
            // gives list name "My Tasks" and item ID 7.
            string listName = docUrl.Substring(docUrl.IndexOf("Lists") + 6);
            listName = listName.Substring(0, listName.IndexOf("/"));
            listName = listName.Replace("%20", " ");
            string itemID = docUrl.Substring(docUrl.IndexOf("?ID=") + 4).Split('&')[0];
            SPList list = web.Lists[listName];
            item = list.GetItemById(Convert.ToInt32(itemID));

        }

        else
        {
            SPFile file = web.GetFile(docUrl);
            item = file.Item;

        }
        return item;
    }

    [WebMethod]
    public ArrayList GetAllWebLocations(string url)
    {
        ArrayList listLocs = new ArrayList();
        if (!url.Equals(""))
        {
            using (SPSite site = new SPSite(url))
            {
                SPWebCollection allWebs = site.AllWebs;

                foreach (SPWeb w in allWebs)
                {
                    // Each web from AllWebs is disposed right after its URL is read.
                    using (w)
                    {
                        listLocs.Add(w.Url);
                    }
                }
            }
        }

        return listLocs;
    }
    [WebMethod]
    public ArrayList GetWebSiteRoles(string url) {
        ArrayList roles = new ArrayList();
        // An empty URL returns an empty list without opening a site.
        if (!url.Equals("")) {
            using (SPSite site = new SPSite(url)) {
             using (SPWeb sweb= site.OpenWeb()){
                    SPRoleDefinitionCollection items =sweb.RoleDefinitions;
                    foreach (SPRoleDefinition item in items) {
                        if (item.Name != "Limited Access") {
                            roles.Add(item.Name);
                        }
                    }
                }
            }
        }
        return roles;
    }
}
