/*
 * Applies login changes to the vault in memory, then calls the supplied save callback. When the
 * callback returns false, the change is reversed so memory matches the last successful save. Each
 * method returns the callback's result.
 */
using BrariZa.Models;

namespace BrariZa.Services;

public static class LoginPersistence
{
    public static bool Add(Vault vault, LoginEntry login, Func<bool> save)
    {
        vault.Logins.Add(login);
        if (save()) return true;
        vault.Logins.Remove(login);
        return false;
    }

    public static bool SaveEdit(LoginEntry login, LoginEntry original, Func<bool> save)
    {
        if (save()) return true;
        RestoreLogin(login, original);
        return false;
    }

    /// <summary>
    /// Records a user-initiated in-place edit before attempting to persist it.
    /// The caller owns the clone used to roll back a failed grid transaction.
    /// </summary>
    public static bool SaveGridEdit(LoginEntry login, LoginEntry original, Func<bool> save)
    {
        // The timestamp is set before saving so it is persisted, and SaveEdit's rollback restores
        // the old one if saving fails.
        login.DateModified = DateTime.Now;
        return SaveEdit(login, original, save);
    }

    public static bool Delete(Vault vault, LoginEntry login, Func<bool> save)
    {
        // The original position is kept so a failed save reinserts the login where it was.
        int index = vault.Logins.IndexOf(login);
        vault.Logins.Remove(login);
        if (save()) return true;
        vault.Logins.Insert(index, login);
        return false;
    }

    public static bool RecordUse(LoginEntry login, Func<bool> save)
    {
        // Previous values are captured first, so a first launch with UseCount 0 records 1 and
        // reverts to 0 if saving fails.
        DateTime? previous = login.LastUsed;
        int count = login.UseCount;
        login.LastUsed = DateTime.Now;
        login.UseCount++;
        if (save()) return true;
        login.LastUsed = previous; login.UseCount = count;
        return false;
    }

    /// <summary>
    /// Copies every field, including Id, into a new object that serves as a rollback snapshot.
    /// </summary>
    public static LoginEntry CloneLogin(LoginEntry source) => new()
    {
        Id = source.Id, DisplayName = source.DisplayName, Category = source.Category, Url = source.Url,
        Username = source.Username, Password = source.Password, PreferredBrowser = source.PreferredBrowser,
        Note = source.Note, DateCreated = source.DateCreated, DateModified = source.DateModified,
        LastUsed = source.LastUsed, UseCount = source.UseCount
    };

    /// <summary>
    /// Id and DateCreated are not copied back, so the target keeps its own.
    /// </summary>
    private static void RestoreLogin(LoginEntry target, LoginEntry source)
    {
        target.DisplayName = source.DisplayName; target.Category = source.Category; target.Url = source.Url;
        target.Username = source.Username; target.Password = source.Password;
        target.PreferredBrowser = source.PreferredBrowser; target.Note = source.Note;
        target.DateModified = source.DateModified; target.LastUsed = source.LastUsed;
        target.UseCount = source.UseCount;
    }
}
