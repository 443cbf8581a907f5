/*
 * Upper-cases only a string's first character, so "level" becomes "Level"; null or empty comes
 * back unchanged.
 */
namespace Dordevel
{
    public static class LocalizeText
    {
        public static string FirstLetterToUpper(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            return char.ToUpper(text[0]) + text.Substring(1);
        }
    }
}
