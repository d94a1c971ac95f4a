/*
 * Static class with only an empty static constructor and no members.
 */
namespace ShowMeTheXAML
{
    public static class XamlDictionary
    {
        static XamlDictionary() {
        }
    }
}
