/*
 * Runs ItemPermissions against a private copy of the sample farm: xUnit makes a new class instance
 * for each test, so the constructor copies farm.xml to a fresh temp file and points SP_FARM at it,
 * where the stub saves its changes.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

public class ItemPermissionsTests
{
    const string Hr = "http://localhost/sites/hr";
    string farm = Path.GetTempFileName();

    public ItemPermissionsTests()
    {
        File.Copy("../../../../stubs/farm.xml", farm, true);
        Environment.SetEnvironmentVariable("SP_FARM", farm);
    }

    [Fact]
    public void GetAllWebLocationsListsEveryWebOfTheSite()
    {
        Assert.Equal(new[] { Hr, Hr + "/payroll" }, new ItemPermissions().GetAllWebLocations(Hr + "/payroll").ToArray());
        Assert.Empty(new ItemPermissions().GetAllWebLocations(""));
    }

    [Fact]
    public void GetWebSiteRolesLeavesOutLimitedAccess()
    {
        Assert.Equal(new[] { "Contribute", "Read" }, new ItemPermissions().GetWebSiteRoles(Hr + "/payroll/").ToArray());
    }

    [Fact]
    public void SetRoleDefinitionsGivesEachUserEachRoleOnEachItem()
    {
        new ItemPermissions().SetRoleDefinitions(Hr + "/Lists/Team%20Tasks/DispForm.aspx?ID=2&Source=x;" + Hr + "/Documents/Policy.docx;", "alice;bob;", "Read;Limited Access;");
        string unique = "unique=\"true\"><assign user=\"alice\" role=\"Read\" /><assign user=\"bob\" role=\"Read\" /></item>";
        // Expected in document order: the linked file's item and item 2 become unique with one
        // Read assignment per user, Limited Access adds none, and the item not named in the input
        // is left as it was.
        Assert.Equal(new[] { "<item id=\"1\" file=\"Documents/Policy.docx\" " + unique, "<item id=\"1\" />", "<item id=\"2\" " + unique },
            XDocument.Load(farm).Descendants("item").Select(i => i.ToString(SaveOptions.DisableFormatting)));
        Assert.ThrowsAny<Exception>(() => new ItemPermissions().SetRoleDefinitions(Hr + "/Documents/Policy.docx", "alice", "Nope"));
    }
}
