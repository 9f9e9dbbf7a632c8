using BrariZa.Models;
using BrariZa.Services;
using Xunit;

namespace BrariZa.Tests;

public sealed class CategoryTests : VaultFixture
{
    [Fact]
    public void AddedCategoryIsSavedAndReservedOrDuplicateNamesAreRefused()
    {
        CategoryService.Add(VaultPath, Vault, Password, CategoryDomain.Logins, " Banking ", Detector);

        var opened = Reopen();
        Assert.Equal(["<Unspecified>", "Banking"], CategoryService.Names(opened, CategoryDomain.Logins));
        Assert.Equal(["<Unspecified>"], CategoryService.Names(opened, CategoryDomain.SecureInformation));
        foreach (string name in new[] { "ALL", "banking", "<unspecified>", " " })
            Assert.ThrowsAny<ArgumentException>(
                () => CategoryService.Add(VaultPath, Vault, Password, CategoryDomain.Logins, name, Detector));
        Assert.Throws<ArgumentException>(
            () => CategoryService.Remove(VaultPath, Vault, Password, CategoryDomain.Logins, "Shopping", Detector));
    }

    [Fact]
    public void RemovalMovesEntriesToUnspecifiedAndIsSaved()
    {
        Vault.Logins.AddRange([new LoginEntry { Category = "Work" }, new LoginEntry { Category = "work" }]);
        Vault.SecureInfo.Add(new SecureInfoEntry { Category = "Work" });
        Assert.True(Save());

        CategoryService.Remove(VaultPath, Vault, Password, CategoryDomain.Logins, "Work", Detector);

        var opened = Reopen();
        Assert.All(opened.Logins, login => Assert.Equal("<Unspecified>", login.Category));
        Assert.Equal("Work", Assert.Single(opened.SecureInfo).Category);
        Assert.Equal(["<Unspecified>"], CategoryService.Names(opened, CategoryDomain.Logins));
    }

    [Fact]
    public void ChangedFileOrFailedSaveLeavesListAndEntriesAsTheyWere()
    {
        var login = new LoginEntry { Category = "Work", DateModified = new DateTime(2026, 1, 1) };
        Vault.Logins.Add(login);
        Vault.LoginCategories.Add("Work");
        VaultService.Save(VaultPath, Vault, Password);

        Assert.Throws<InvalidOperationException>(
            () => CategoryService.Remove(VaultPath, Vault, Password, CategoryDomain.Logins, "Work", Detector));
        Assert.Throws<InvalidOperationException>(
            () => CategoryService.Add(VaultPath, Vault, Password, CategoryDomain.Logins, "Home", Detector));
        string missingFolder = Path.Combine(TempDirectory, "missing", "BrariZa.sec");
        Assert.ThrowsAny<IOException>(
            () => CategoryService.Remove(missingFolder, Vault, Password, CategoryDomain.Logins, "Work"));

        Assert.Equal(["Work"], Vault.LoginCategories);
        Assert.Equal(("Work", new DateTime(2026, 1, 1)), (login.Category, login.DateModified));
    }
}
