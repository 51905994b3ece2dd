// Stand-in for the game's Mafi.Core assembly: a plain replacement so the mod runs outside the game.
using Mafi.Localization;

namespace Mafi.Core.Prototypes
{
    /// <summary>Base of every prototype: an id and a display name.</summary>
    public class Proto
    {
        public readonly struct ID
        {
            public ID(string value)
            {
                Value = value;
            }

            public string Value { get; }

            public override string ToString()
            {
                return Value;
            }
        }

        public sealed class Str
        {
            public Str(LocStr name)
            {
                Name = name;
            }

            public LocStr Name { get; }
        }

        public Proto(string id, string name)
        {
            Id = new ID(id);
            Strings = new Str(LocalizationManager.CreateAlreadyLocalizedStr(id + "__name", name));
        }

        public ID Id { get; }

        public Str Strings { get; }

        public override string ToString()
        {
            return Id.Value;
        }
    }

    /// <summary>The prototypes the player has unlocked.</summary>
    public class UnlockedProtosDb
    {
    }
}
