/*
 * Converts a Vault to and from compact JSON, as text or as UTF-8 bytes, and matches property names
 * case-insensitively on read.
 */
using System.IO;
using System.Text.Json;
using BrariZa.Models;

namespace BrariZa.Storage;

public static class VaultSerializer
{
    /// <summary>
    /// One shared options instance, so serializer metadata is built once and reused on every call.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = false,
        PropertyNameCaseInsensitive = true
    };

    public static string Serialize(Vault vault)
    {
        ArgumentNullException.ThrowIfNull(vault);
        return JsonSerializer.Serialize(vault, Options);
    }

    public static Vault Deserialize(string json)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(json);
        // A JSON literal null deserializes to null and is turned into an InvalidDataException, so
        // callers never receive a null vault.
        return JsonSerializer.Deserialize<Vault>(json, Options)
            ?? throw new InvalidDataException("The vault data could not be deserialized.");
    }

    public static byte[] SerializeToBytes(Vault vault)
    {
        ArgumentNullException.ThrowIfNull(vault);
        return JsonSerializer.SerializeToUtf8Bytes(vault, Options);
    }

    public static Vault DeserializeFromBytes(ReadOnlySpan<byte> data) =>
        JsonSerializer.Deserialize<Vault>(data, Options)
        ?? throw new InvalidDataException("The vault data could not be deserialized.");
}
