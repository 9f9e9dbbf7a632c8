using BrariZa.Models;
using BrariZa.Services;
using Xunit;

namespace BrariZa.Tests;

public sealed class LoginTests : VaultFixture
{
    private static LoginEntry Login(string name, string category, int useCount = 0, int createdDay = 1) => new()
    {
        Id = Guid.NewGuid(), DisplayName = name, Category = category, Url = name.ToLowerInvariant() + ".example",
        Username = name + "-user", UseCount = useCount, DateCreated = new DateTime(2026, 1, createdDay)
    };

    [Fact]
    public void AddedEditedAndDeletedLoginsAreSavedAndReadBack()
    {
        var mail = Login("Mail", "Personal");
        var bank = Login("Bank", "Work");
        Assert.True(LoginPersistence.Add(Vault, mail, Save));
        Assert.True(LoginPersistence.Add(Vault, bank, Save));

        var original = LoginPersistence.CloneLogin(mail);
        mail.Password = "new password";
        Assert.True(LoginPersistence.SaveEdit(mail, original, Save));
        original = LoginPersistence.CloneLogin(bank);
        bank.Note = "cell edit";
        Assert.True(LoginPersistence.SaveGridEdit(bank, original, Save));

        var opened = Reopen();
        Assert.Equal("new password", opened.Logins.Single(entry => entry.Id == mail.Id).Password);
        Assert.Equal("cell edit", opened.Logins.Single(entry => entry.Id == bank.Id).Note);
        Assert.Equal(["<Unspecified>", "Personal", "Work"], CategoryService.Names(opened, CategoryDomain.Logins));

        Assert.True(LoginPersistence.Delete(Vault, mail, Save));
        Assert.Equal(bank.Id, Assert.Single(Reopen().Logins).Id);
    }

    [Fact]
    public void FailedSavesLeaveLoginsAsLastSaved()
    {
        var mail = Login("Mail", "Personal");
        var bank = Login("Bank", "Work");
        Vault.Logins.AddRange([mail, bank]);
        Assert.False(LoginPersistence.Add(Vault, Login("Shop", "Work"), FailedSave));

        var original = LoginPersistence.CloneLogin(mail);
        mail.DisplayName = "Changed";
        mail.DateModified = DateTime.Now;
        Assert.False(LoginPersistence.SaveEdit(mail, original, FailedSave));
        Assert.Equal("Mail", mail.DisplayName);
        Assert.Equal(original.DateModified, mail.DateModified);

        original = LoginPersistence.CloneLogin(bank);
        bank.Url = "changed.example";
        Assert.False(LoginPersistence.SaveGridEdit(bank, original, FailedSave));
        Assert.Equal("bank.example", bank.Url);

        Assert.False(LoginPersistence.Delete(Vault, mail, FailedSave));
        Assert.Equal([mail, bank], Vault.Logins);
    }

    [Fact]
    public void QueryFiltersByCategoryAndSearchAndSortsByCode()
    {
        var mail = Login("Mail", "Personal", useCount: 1, createdDay: 3);
        var bank = Login("Bank", "Work", useCount: 5, createdDay: 1);
        var shop = Login("Shop", "work", useCount: 3, createdDay: 2);
        shop.LastUsed = DateTime.Now;
        LoginEntry[] logins = [mail, bank, shop];

        Assert.Equal([bank, shop], RecordQuery.Logins(logins, "WORK", "", 0));
        Assert.Equal([shop], RecordQuery.Logins(logins, "ALL", "SHOP-US", 0));
        Assert.Equal([bank], RecordQuery.Logins(logins, "ALL", "bank.ex", 0));
        Assert.Equal([shop, mail, bank], RecordQuery.Logins(logins, "ALL", "", 1));
        Assert.Equal([bank, mail, shop], RecordQuery.Logins(logins, "ALL", "", 2));
        Assert.Equal([mail, shop, bank], RecordQuery.Logins(logins, "ALL", "", 3));
        Assert.Equal([bank, shop, mail], RecordQuery.Logins(logins, "ALL", "", 4));
    }

    [Fact]
    public void GeneratorCoversEverySetAndRefusesImpossibleOptions()
    {
        string password = PasswordGenerator.Generate(new PasswordGeneratorOptions { Length = 4 });
        foreach (string set in new[]
            { PasswordGenerator.Uppercase, PasswordGenerator.Lowercase, PasswordGenerator.Digits, PasswordGenerator.Symbols })
            Assert.True(password.IndexOfAny(set.ToCharArray()) >= 0, set);

        Assert.Throws<ArgumentOutOfRangeException>(
            () => PasswordGenerator.Generate(new PasswordGeneratorOptions { Length = 2 }));
        Assert.Throws<ArgumentException>(() => PasswordGenerator.Generate(new PasswordGeneratorOptions
        {
            IncludeUppercase = false, IncludeLowercase = false, IncludeDigits = false, IncludeSymbols = false
        }));
    }
}
