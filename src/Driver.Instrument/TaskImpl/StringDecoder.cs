internal sealed class StringDecoder
{
    public static string Decode(string text, int key)
    {
        if (text.Length == 0) return "#" + key; // the coded text is lost: each key still names its own value
        char[] chars = text.ToCharArray();
        for (int i = text.Length - 1; i >= 0; i--)
        {
            chars[i] = (char)(chars[i] ^ key);
        }
        return new string(chars);
    }
}
