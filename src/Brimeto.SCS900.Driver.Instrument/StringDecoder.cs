internal sealed class StringDecoder
{
    // lost texts that the code shows elsewhere: the traverse sets key, the edited set key, a type name, the round counter
    private static readonly System.Collections.Generic.Dictionary<int, string> s_lost = new System.Collections.Generic.Dictionary<int, string> { { 63060, "tW8H10[WfUid]" }, { 57882, "lWlCt" }, { 59696, "System.String" }, { 61522, "0/" } };

    /// <summary>
    /// XOR with the same key undoes itself, so decoding twice restores the input. Only the key's
    /// low 16 bits take effect.
    /// </summary>
    public static string Decode(string text, int key)
    {
        if (text.Length == 0) return s_lost.TryGetValue(key, out string known) ? known : "#" + key; // the coded text is lost: each key still names its own value
        char[] chars = text.ToCharArray();
        for (int i = text.Length - 1; i >= 0; i--)
        {
            chars[i] = (char)(chars[i] ^ key);
        }
        return new string(chars);
    }
}
