/*
 * Applies add, edit and delete changes to secure notes in memory, then calls the supplied save.
 * When save returns false, each method undoes its change and returns false, so memory matches what
 * was last saved.
 */
using BrariZa.Models;

namespace BrariZa.Services;

public static class SecureInfoPersistence
{
    public static SecureInfoEntry Clone(SecureInfoEntry source) => new()
    {
        Id = source.Id,
        Topic = source.Topic,
        Category = source.Category,
        Note = source.Note,
        DateModified = source.DateModified
    };

    public static bool Add(Vault vault, SecureInfoEntry entry, Func<bool> save)
    {
        vault.SecureInfo.Add(entry);
        if (save()) return true;
        vault.SecureInfo.Remove(entry);
        return false;
    }

    public static bool Edit(SecureInfoEntry entry, SecureInfoEntry draft, Func<bool> save)
    {
        // The snapshot is taken before the draft is applied, so a failed save restores the earlier
        // values, including the old modification time.
        var original = Clone(entry);
        entry.Topic = draft.Topic;
        entry.Category = draft.Category;
        entry.Note = draft.Note;
        entry.DateModified = DateTime.Now;
        if (save()) return true;

        entry.Topic = original.Topic;
        entry.Category = original.Category;
        entry.Note = original.Note;
        entry.DateModified = original.DateModified;
        return false;
    }

    /// <summary>
    /// The entry already holds the grid's edits, so the caller must pass a copy taken before
    /// editing, for example one made with Clone.
    /// </summary>
    public static bool SaveGridEdit(SecureInfoEntry entry, SecureInfoEntry original, Func<bool> save)
    {
        entry.DateModified = DateTime.Now;
        if (save()) return true;
        entry.Topic = original.Topic;
        entry.Category = original.Category;
        entry.Note = original.Note;
        entry.DateModified = original.DateModified;
        return false;
    }

    public static bool Delete(Vault vault, SecureInfoEntry entry, Func<bool> save)
    {
        // The position is kept so that a failed save reinserts the entry where it was.
        var index = vault.SecureInfo.IndexOf(entry);
        vault.SecureInfo.Remove(entry);
        if (save()) return true;
        vault.SecureInfo.Insert(index, entry);
        return false;
    }
}
