/*
 * Round-trips secure notes through SecureInfoPersistence and RecordQuery, using the vault and save
 * callbacks from VaultFixture. One test saves adds, edits and deletes, then reads the vault back
 * from disk so it checks stored state rather than objects in memory. Another passes a save that
 * always fails and checks that each call rolls its change back. A third checks category and text
 * filtering and the order each sort code gives.
 */
using BrariZa.Models;
using BrariZa.Services;
using Xunit;

namespace BrariZa.Tests;

public sealed class SecureInfoTests : VaultFixture
{
    /// <summary>
    /// Builds a note with a fresh Id and a January 2026 DateModified on the given day, so sort
    /// order by date can be set by the day number.
    /// </summary>
    private static SecureInfoEntry Note(string topic, string category, string note, int modifiedDay) => new()
    {
        Id = Guid.NewGuid(), Topic = topic, Category = category, Note = note, DateModified = new DateTime(2026, 1, modifiedDay)
    };

    [Fact]
    public void AddedEditedAndDeletedNotesAreSavedAndReadBack()
    {
        var passport = Note("Passport", "Documents", "X123", 1);
        var wifi = Note("Wifi", "Home", "router key", 2);
        Assert.True(SecureInfoPersistence.Add(Vault, passport, Save));
        Assert.True(SecureInfoPersistence.Add(Vault, wifi, Save));

        // The replacement entry carries only the new text fields; the stored passport keeps its Id
        // and gets a newer DateModified, as checked below.
        Assert.True(SecureInfoPersistence.Edit(passport, new SecureInfoEntry { Topic = "ID", Category = "Papers", Note = "Y9" }, Save));
        // SaveGridEdit needs a copy taken before the grid changed the entry, so it has something
        // to compare against or restore from.
        var original = SecureInfoPersistence.Clone(wifi);
        wifi.Note = "new key";
        Assert.True(SecureInfoPersistence.SaveGridEdit(wifi, original, Save));

        // Reopen reads the file again, so these asserts see only what Save wrote.
        var opened = Reopen();
        var savedPassport = opened.SecureInfo.Single(entry => entry.Id == passport.Id);
        Assert.Equal(("ID", "Papers", "Y9"), (savedPassport.Topic, savedPassport.Category, savedPassport.Note));
        Assert.True(savedPassport.DateModified > new DateTime(2026, 1, 1));
        Assert.Equal("new key", opened.SecureInfo.Single(entry => entry.Id == wifi.Id).Note);

        Assert.True(SecureInfoPersistence.Delete(Vault, passport, Save));
        Assert.Equal(wifi.Id, Assert.Single(Reopen().SecureInfo).Id);
    }

    [Fact]
    public void FailedSavesLeaveNotesAsLastSaved()
    {
        var passport = Note("Passport", "Documents", "X123", 1);
        var wifi = Note("Wifi", "Home", "router key", 2);
        // Notes go straight into the list without saving, so only the in-memory rollback is tested
        // here.
        Vault.SecureInfo.AddRange([passport, wifi]);
        Assert.False(SecureInfoPersistence.Add(Vault, Note("Bike", "Home", "lock 42", 3), FailedSave));

        Assert.False(SecureInfoPersistence.Edit(passport, new SecureInfoEntry { Topic = "ID" }, FailedSave));
        Assert.Equal(("Passport", "Documents", "X123", new DateTime(2026, 1, 1)),
            (passport.Topic, passport.Category, passport.Note, passport.DateModified));

        var original = SecureInfoPersistence.Clone(wifi);
        wifi.Topic = "Changed";
        Assert.False(SecureInfoPersistence.SaveGridEdit(wifi, original, FailedSave));
        // The failed save puts back the topic from the clone.
        Assert.Equal("Wifi", wifi.Topic);

        Assert.False(SecureInfoPersistence.Delete(Vault, passport, FailedSave));
        // Neither the failed Add nor the failed Delete left a trace, and the order is unchanged.
        Assert.Equal([passport, wifi], Vault.SecureInfo);
    }

    [Fact]
    public void QueryFiltersByCategoryAndTextAndSortsByCode()
    {
        var passport = Note("Passport", "Documents", "X123", 2);
        var wifi = Note("wifi", "Home", "router key", 3);
        var bike = Note("Bike", "Garage", "lock KEY 42", 1);
        SecureInfoEntry[] notes = [passport, wifi, bike];

        // Matching ignores case: "home" finds category "Home", "key" finds "router key" and "KEY",
        // and "PASS" finds topic "Passport"; "ALL" applies no category filter.
        Assert.Equal([wifi], RecordQuery.SecureInfo(notes, "home", "", 0));
        Assert.Equal([bike, wifi], RecordQuery.SecureInfo(notes, "ALL", "key", 0));
        Assert.Equal([passport], RecordQuery.SecureInfo(notes, "ALL", "PASS", 0));
        // With these notes, code 1 gives ascending Category order (Documents, Garage, Home), and
        // codes 2 and 3 give the two orders asserted next.
        Assert.Equal([passport, bike, wifi], RecordQuery.SecureInfo(notes, "ALL", "", 1));
        Assert.Equal([wifi, passport, bike], RecordQuery.SecureInfo(notes, "ALL", "", 2));
        Assert.Equal([bike, passport, wifi], RecordQuery.SecureInfo(notes, "ALL", "", 3));
    }
}
