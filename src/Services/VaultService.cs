/*
 * Opens, creates and saves the vault file under the master password through VaultFileStore.
 */
using BrariZa.Models;
using BrariZa.Storage;

namespace BrariZa.Services;

public static class VaultService
{
    public static Vault Open(string path, string password) => VaultFileStore.Load(path, password);

    public static Vault CreateNew(string path, string password)
    {
        var vault = new Vault();
        Save(path, vault, password);
        return vault;
    }

    public static void Save(string path, Vault vault, string password) =>
        VaultFileStore.Save(path, vault, password);
}
