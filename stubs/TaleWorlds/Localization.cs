// Stand-in for the game's TaleWorlds.Localization, not the game: a text that prints as given.
namespace TaleWorlds.Localization
{
    public class TextObject
    {
        private readonly string _value;

        public TextObject(string value)
        {
            _value = value;
        }

        public override string ToString()
        {
            return _value;
        }
    }
}
