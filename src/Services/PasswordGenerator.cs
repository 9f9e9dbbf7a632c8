/*
 * Builds random passwords from the selected character sets using a cryptographic random source. It
 * places one character from each selected set first, fills the rest from the combined pool, and
 * then shuffles the whole array.
 */
using System.Security.Cryptography;

namespace BrariZa.Services;

public sealed class PasswordGeneratorOptions
{
    public const int DefaultLength = 16;

    public int Length { get; init; } = DefaultLength;
    public bool IncludeUppercase { get; init; } = true;
    public bool IncludeLowercase { get; init; } = true;
    public bool IncludeDigits { get; init; } = true;
    public bool IncludeSymbols { get; init; } = true;
}

public static class PasswordGenerator
{
    public const string Uppercase = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
    public const string Lowercase = "abcdefghijklmnopqrstuvwxyz";
    public const string Digits = "0123456789";
    public const string Symbols = "!@#$%^&*()-_=+[]{}:,.?";

    public static string Generate(PasswordGeneratorOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);

        var sets = new List<string>();
        if (options.IncludeUppercase) sets.Add(Uppercase);
        if (options.IncludeLowercase) sets.Add(Lowercase);
        if (options.IncludeDigits) sets.Add(Digits);
        if (options.IncludeSymbols) sets.Add(Symbols);

        if (sets.Count == 0)
            throw new ArgumentException("Select at least one character set.", nameof(options));
        // With all four sets selected, lengths 4 to 128 are accepted, because a shorter password
        // could not hold one character from each set.
        if (options.Length < sets.Count || options.Length > 128)
            throw new ArgumentOutOfRangeException(nameof(options), "Choose a length between the number of selected sets and 128.");

        // With all sets selected the pool has 84 characters, so each fill character is a digit
        // with probability 10 in 84.
        var allCharacters = string.Concat(sets);
        var result = new char[options.Length];

        // Guarantee that every selected set is represented before filling the remainder.
        for (var index = 0; index < sets.Count; ++index)
            result[index] = Select(sets[index]);

        for (var index = sets.Count; index < result.Length; ++index)
            result[index] = Select(allCharacters);

        // This is a Fisher-Yates shuffle. GetInt32(index + 1) yields 0 through index, so the
        // guaranteed characters no longer sit in the first positions.
        for (var index = result.Length - 1; index > 0; --index)
        {
            var swapIndex = RandomNumberGenerator.GetInt32(index + 1);
            (result[index], result[swapIndex]) = (result[swapIndex], result[index]);
        }

        return new string(result);
    }

    private static char Select(string characters) =>
        characters[RandomNumberGenerator.GetInt32(characters.Length)];
}
