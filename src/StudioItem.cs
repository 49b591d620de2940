/*
 * One discovered studio; the studio picker shows its ToString text and parses it back.
 */
namespace CastDeck.VMixBridge
{
    internal sealed class StudioItem
    {
        public string Id;
        public string Name;

        public override string ToString()
        {
            return Name + "  (" + Id + ")";
        }
    }
}
