// Stands in for the FullMotion InSim client library, which no package registry serves: a button
// that InSimHandler.ShowButton sends as BTN, and the colour codes of message text.
using FullMotion.LiveForSpeed.InSim.Enums;

namespace FullMotion.LiveForSpeed.InSim
{
    /// <summary>
    /// A button on a connection's screen; its id is the BTN ClickID that BTC and BFN name.
    /// </summary>
    public class LfsButton
    {
        public LfsButton(byte id)
        {
            Id = id;
        }

        public byte Id { get; }
        public string Text { get; set; }
        public byte Left { get; set; }
        public byte Top { get; set; }
        public byte Width { get; set; }
        public byte Height { get; set; }
        public ButtonTextAlignment TextAlignment { get; set; }
        public ButtonColor Color { get; set; }
        public ButtonTextColor TextColor { get; set; }
        public bool Clickable { get; set; }
    }

    /// <summary>
    /// Colour codes put in front of message text.
    /// </summary>
    public static class TextColor
    {
        public const string Red = "^1";
        public const string Green = "^2";
        public const string Yellow = "^3";
    }
}
