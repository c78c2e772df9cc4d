// Stands in for the FullMotion InSim client library, which no package registry serves: the
// enums that OvalRaceControl uses, valued as InSim's packets carry them.
namespace FullMotion.LiveForSpeed.InSim.Enums
{
    /// <summary>
    /// BTN style bits for the text's place.
    /// </summary>
    public enum ButtonTextAlignment : byte
    {
        TopLeft = 64
    }

    /// <summary>
    /// BTN style bits for the background.
    /// </summary>
    public enum ButtonColor : byte
    {
        DarkOpacity = 32
    }

    /// <summary>
    /// BTN style bits 0 to 2: the text colour.
    /// </summary>
    public enum ButtonTextColor : byte
    {
        Light = 0,
        Yellow = 1,
        Black = 2,
        Blue = 6,
        Gray = 7
    }

    /// <summary>
    /// PLA Fact: what a player did in the pit lane.
    /// </summary>
    public enum Pitlane : byte
    {
        Pitlane = 1
    }

    /// <summary>
    /// MSO UserType: who wrote a message.
    /// </summary>
    public enum UserType : byte
    {
        Prefix = 2
    }
}
