/*
 * Converts a vault to encrypted bytes and back by pairing JSON serialization with VaultCrypto
 * under the master password.
 */
using System.Security.Cryptography;
using BrariZa.Models;
using BrariZa.Security;

namespace BrariZa.Storage;

public static class VaultCodec
{
    public static byte[] Encode(Vault vault, string password)
    {
        ArgumentNullException.ThrowIfNull(vault);
        byte[] json = VaultSerializer.SerializeToBytes(vault);
        // The plaintext JSON buffer is zeroed in the finally block whether the crypto call
        // succeeds or throws, and Decode does the same.
        try { return VaultCrypto.Encrypt(json, password); }
        finally { CryptographicOperations.ZeroMemory(json); }
    }

    public static Vault Decode(byte[] encrypted, string password)
    {
        ArgumentNullException.ThrowIfNull(encrypted);
        byte[] json = VaultCrypto.Decrypt(encrypted, password);
        try { return VaultSerializer.DeserializeFromBytes(json); }
        finally { CryptographicOperations.ZeroMemory(json); }
    }
}
