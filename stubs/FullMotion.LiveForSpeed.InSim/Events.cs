// Stands in for the FullMotion InSim client library, which no package registry serves: the
// events that InSimHandler raises from the host's packets, and their delegate types.
using FullMotion.LiveForSpeed.InSim.Enums;
using FullMotion.LiveForSpeed.InSim.Events;

namespace FullMotion.LiveForSpeed.InSim.Events
{
    /// <summary>
    /// NCN: a connection joined the host, or was listed on request.
    /// </summary>
    public class RaceTrackConnection
    {
        public byte ConnectionId { get; internal set; }
        public string UserName { get; internal set; }
        public string PlayerName { get; internal set; }
        public bool IsAdmin { get; internal set; }
        public bool IsRemote { get; internal set; }
    }

    /// <summary>
    /// CNL: a connection left.
    /// </summary>
    public class RaceTrackConnectionLeave
    {
        public byte ConnectionId { get; internal set; }
    }

    /// <summary>
    /// NPL: a connection's driver joined the race as a player.
    /// </summary>
    public class RaceTrackPlayer
    {
        public byte ConnectionId { get; internal set; }
        public byte PlayerId { get; internal set; }
    }

    /// <summary>
    /// CPR: a connection took another nickname.
    /// </summary>
    public class RaceTrackPlayerRename
    {
        public byte ConnectionId { get; internal set; }
        public string PlayerName { get; internal set; }
    }

    /// <summary>
    /// PLA: a player entered or left the pit lane.
    /// </summary>
    public class RaceTrackPlayerPitlane
    {
        public byte PlayerId { get; internal set; }
        public Pitlane EventType { get; internal set; }
    }

    /// <summary>
    /// MSO: a message on the host.
    /// </summary>
    public class Message
    {
        public byte ConnectionId { get; internal set; }
        public UserType UserType { get; internal set; }
        public string MessageText { get; internal set; }
    }

    /// <summary>
    /// BTC: a connection clicked a clickable button.
    /// </summary>
    public class ButtonClick
    {
        public byte ConnectionId { get; internal set; }
        public byte ButtonId { get; internal set; }
    }
}

namespace FullMotion.LiveForSpeed.InSim.EventHandlers
{
    public delegate void RaceTrackNewConnectionHandler(InSimHandler sender, RaceTrackConnection e);
    public delegate void RaceTrackConnectionLeaveHandler(InSimHandler sender, RaceTrackConnectionLeave e);
    public delegate void RaceTrackPlayerHandler(InSimHandler sender, RaceTrackPlayer e);
    public delegate void RaceTrackPlayerRenameHandler(InSimHandler sender, RaceTrackPlayerRename e);
    public delegate void RaceTrackPlayerPitlaneHandler(InSimHandler sender, RaceTrackPlayerPitlane e);
    public delegate void MessageEventHandler(InSimHandler sender, Message e);
    public delegate void ButtonClickHandler(InSimHandler sender, ButtonClick e);
}
