using System.Security.Cryptography;
using BrariZa.Models;
using BrariZa.Services;
using BrariZa.Storage;
using Xunit;

namespace BrariZa.Tests;

public sealed class FileMenuTests : VaultFixture
{
    private string WriteCsv(string text)
    {
        string path = Path.Combine(TempDirectory, "import.csv");
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void ImportAddsGoodRowsWithTheirCategoriesAndReportsSkippedRows()
    {
        var preview = RoboFormImportService.PreviewFile(WriteCsv(
            "Name,Url,Login,Pwd,Note,Folder\nShop,shop.example,carol,pw1,\"a, note\",Shopping\n" +
            "News,news.example,dave,pw2,,Reading\n,,eve,pw3,orphan,Misc\n,forum.example,frank,pw4,,shopping\n"));
        Assert.Equal([4], preview.SkippedRows);

        Assert.Equal(3, RoboFormImportService.Commit(Vault, preview, Save));

        var opened = Reopen();
        Assert.Equal(["Shop", "News", "forum.example"], opened.Logins.Select(login => login.DisplayName));
        Assert.Equal("a, note", opened.Logins[0].Note);
        Assert.Equal(["Shopping", "Reading"], opened.LoginCategories);
        Assert.Equal("Shopping", opened.Logins[2].Category);
    }

    [Fact]
    public void ImportRollsBackAFailedSaveAndRefusesFilesWithoutNameOrUrl()
    {
        Vault.LoginCategories.Add("Work");
        var preview = RoboFormImportService.Preview("Name,Folder\nShop,Shopping\n");

        Assert.Equal(0, RoboFormImportService.Commit(Vault, preview, FailedSave));
        Assert.Empty(Vault.Logins);
        Assert.Equal(["Work"], Vault.LoginCategories);
        Assert.Throws<InvalidDataException>(() => RoboFormImportService.PreviewFile(WriteCsv("Login,Pwd\nx,y\n")));
    }

    [Fact]
    public void ExportsWriteAHeaderAndARowPerEntry()
    {
        Vault.Logins.Add(new LoginEntry { DisplayName = "Mail", Url = "mail.example", Password = "p\"w", UseCount = 2 });
        Vault.SecureInfo.Add(new SecureInfoEntry { Topic = "Wifi", Category = "Home", Note = "key, 42" });
        string logins = Path.Combine(TempDirectory, "logins.csv");
        string secure = Path.Combine(TempDirectory, "secure.csv");

        CsvExportService.Export(logins, CsvExportType.Logins, Vault);
        CsvExportService.Export(secure, CsvExportType.SecureInformation, Vault);

        string[] loginLines = File.ReadAllLines(logins);
        Assert.Equal(2, loginLines.Length);
        Assert.StartsWith("Display Name,Category,URL,Username/Email,Password,", loginLines[0]);
        Assert.StartsWith("Mail,,mail.example,,\"p\"\"w\",", loginLines[1]);
        Assert.EndsWith(",,2", loginLines[1]);
        Assert.Equal("Topic,Category,Note,Date Modified", File.ReadAllLines(secure)[0]);
        Assert.StartsWith("Wifi,Home,\"key, 42\",", File.ReadAllLines(secure)[1]);
    }

    [Fact]
    public void BackupsTakeTheNextNumberAndOpenLikeTheVault()
    {
        Assert.Equal(VaultPath + ".bak.1", VaultBackupStore.Create(VaultPath));
        Assert.Equal(VaultPath + ".bak.2", VaultBackupStore.Create(VaultPath));
        Assert.NotNull(VaultService.Open(VaultPath + ".bak.2", Password));
    }

    [Fact]
    public void PasswordChangeLeavesAnOldPasswordBackupAndSavesUnderTheNewOne()
    {
        Assert.Throws<ArgumentException>(() => MasterPasswordService.Change(VaultPath, Vault, Password, "short", Detector));
        Assert.Throws<CryptographicException>(() => MasterPasswordService.Change(VaultPath, Vault, "wrong1", "newpass1", Detector));

        Vault.Logins.Add(new LoginEntry { DisplayName = "Mail" });
        MasterPasswordService.Change(VaultPath, Vault, Password, "newpass1", Detector);

        Assert.Single(VaultService.Open(VaultPath, "newpass1").Logins);
        Assert.Throws<CryptographicException>(() => Reopen());
        Assert.Empty(VaultService.Open(VaultPath + ".bak.1", Password).Logins);
        Detector.EnsureUnchanged();
    }
}
