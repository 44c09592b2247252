using System.Text;

namespace Zalvotia.Ics.Cpm;

/// <summary>
/// Generates the codes and unique numbers that services and handlers stamp on new rows.
/// </summary>
public static class UniqueData
{
    /// <summary>
    /// prefix (may be null) + the current time as yyyyMMddHHmmss + n random digits.
    /// </summary>
    public static string Gener(string prefix, int n)
    {
        return prefix + DateTime.Now.ToString("yyyyMMddHHmmss") + GetRandomString(n, true, false, false, false, "");
    }

    /// <summary>
    /// Random text of the given length, drawn from the chosen character sets plus custom.
    /// </summary>
    public static string GetRandomString(int length, bool useNum, bool useLow, bool useUpp, bool useSpe, string custom)
    {
        var chars = new StringBuilder(custom);
        if (useNum) chars.Append("0123456789");
        if (useLow) chars.Append("abcdefghijklmnopqrstuvwxyz");
        if (useUpp) chars.Append("ABCDEFGHIJKLMNOPQRSTUVWXYZ");
        if (useSpe) chars.Append("!\"#$%&'()*+,-./:;<=>?@[\\]^_`{|}~");
        var result = new StringBuilder(length);
        for (var i = 0; i < length; i++)
        {
            result.Append(chars[Random.Shared.Next(chars.Length)]);
        }
        return result.ToString();
    }
}
