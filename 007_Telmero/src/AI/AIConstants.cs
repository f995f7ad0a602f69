/*
 * Holds two slash-separated string constants; the second is the leading segment of the first.
 */
namespace Telmero.AI
{
    public class AIConstants
    {
        public const string CharacterChoiceOf = "40001/40015/40017";
        public const string CharacterTree = "40001/";
    }
}
