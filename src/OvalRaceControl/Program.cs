/*
 * Runs a console race-control tool that connects to a Live for Speed host over InSim, keeps one
 * table entry per connection, and lets admins set the track condition, the pit lane status and a
 * pit-entry penalty through on-screen buttons. Main calls Config, Setup, Start and Threading in
 * that order. Settings are read from config.ini, then buttons and event handlers are set up before
 * connecting, then the host is asked for its current connections and players, and then the main
 * thread idles while the link stays up. All later work happens in the event handlers, which share
 * racerDatabase, the penalty code and the button objects. Connection and player events fill the
 * table that pit-lane events use to find whom to penalise.
 */
using System;
using FullMotion.LiveForSpeed.InSim;
using FullMotion.LiveForSpeed.InSim.Events;
using FullMotion.LiveForSpeed.InSim.EventHandlers;
using FullMotion.LiveForSpeed.InSim.Enums;
using System.Collections;
using System.Reflection;

namespace OvalRaceControl
{
    /// <summary>
    /// Holds all runtime state as instance fields of one Program object, so every handler sees the
    /// same table, the same penalty setting and the same button objects. A change made to a
    /// button's Text or TextColor is what the next ShowButton call sends.
    /// </summary>
    class Program
    {
        char trackCond = 'r';
        char pitLane = 'n'; 
        /// <summary>
        /// Selected pit-entry penalty code read by the pit-lane handler: 0 none, 1 drive through, 2
        /// stop and go, 30 and 45 the timed stops. It starts at 0 to match the No Penalty button,
        /// which Setup shows highlighted in blue.
        /// </summary>
        int penalty = 0;

        InSimHandler handler = new InSimHandler();

        /// <summary>
        /// Maps a connection id to an lfsracer. Entries are added on connect and removed on leave.
        /// Nothing is ever stored under id 0 because the connect handler skips that id.
        /// </summary>
        Hashtable racerDatabase = new Hashtable();

        /// <summary>
        /// PitLane and TrackCond are the status lines kept on every connection's screen. The
        /// numbers given to the constructors are compared with ButtonClick ids, and the close loop
        /// relies on the menu buttons being numbered 3 through 17 in one unbroken run.
        /// </summary>
        LfsButton PitLane = new LfsButton(2);
        LfsButton TrackCond = new LfsButton(1);
       
        LfsButton openPit = new LfsButton(3);
        LfsButton closedPit = new LfsButton(4);

        LfsButton greenTrack = new LfsButton(5);
        LfsButton yellowTrack = new LfsButton(6);
        LfsButton redTrack = new LfsButton(7);

        LfsButton noPenalty = new LfsButton(8);
        LfsButton dtPenalty = new LfsButton(9);
        LfsButton sgPenalty = new LfsButton(10);
        LfsButton thirtyPenalty = new LfsButton(11);
        LfsButton fortyfivePenalty = new LfsButton(12);

        LfsButton closeMenu = new LfsButton(13);

        LfsButton header = new LfsButton(14);
        LfsButton trackHeader = new LfsButton(15);
        LfsButton pitHeader = new LfsButton(16);
        LfsButton penaltyHeader = new LfsButton(17);

        /// <summary>
        /// Connection and text settings filled by Config. They must be set before Setup copies them
        /// into the buttons and the handler configuration.
        /// </summary>
        string ip;
        int port;
        string adminPass;
        bool useTCP;
        char prefix;
        int rcmClear;
        string pitClosedText;
        string pitOpenText;
        string greenTrackText;
        string yellowTrackText;
        string redTrackText;
        string adminCommand;

        string fgTitle;
        string fgVersion;
        string fgCompany;

        /// <summary>
        /// The call order matters. Setup reads the strings loaded by Config, and the event handlers
        /// must be registered before Start connects and requests the connection and player lists.
        /// Threading is what keeps the process alive afterwards.
        /// </summary>
        static void Main(string[] args)
        {
            Program program = new Program();
            program.Config();
            program.Setup();
            program.Start();
            program.Threading();
        }
        public void Config()
        {
            // The path is relative, so config.ini is looked up in the process's current working
            // directory.
            INI.IniFile configure = new INI.IniFile(".\\config.ini");
            ip = configure.IniReadValue("server", "ip");
            // A missing key comes back as an empty string, and Convert.ToInt32, Convert.ToBoolean
            // and Convert.ToChar all throw on that. So port, use tcp, insim prefix and rcm clear
            // must be present, and insim prefix must be exactly one character. Any value longer
            // than 254 characters is cut by the reader's 255-character buffer.
            port = Convert.ToInt32(configure.IniReadValue("server", "port"));
            adminPass = configure.IniReadValue("server", "admin pass");
            useTCP = Convert.ToBoolean(configure.IniReadValue("server", "use tcp"));
            prefix = Convert.ToChar(configure.IniReadValue("server", "insim prefix"));

            // Milliseconds that each announcement stays up before it is cleared. The button
            // handler sleeps for this long, so the click handler is held for the whole period.
            rcmClear = Convert.ToInt32(configure.IniReadValue("options", "rcm clear"));
            // Text that opens the control menu when it appears anywhere inside a prefixed chat
            // message from an admin.
            adminCommand = configure.IniReadValue("options", "admin command");

            pitClosedText = configure.IniReadValue("language translations", "pitlane closed");
            pitOpenText = configure.IniReadValue("language translations", "pitlane open");
            greenTrackText = configure.IniReadValue("language translations", "green flag");
            yellowTrackText = configure.IniReadValue("language translations", "yellow flag");
            redTrackText = configure.IniReadValue("language translations", "red flag");
        }
        public void Setup()
        {
            // The status lines start as pit lane closed and red track, and the menu starts with No
            // Penalty highlighted, so the first screen agrees with penalty being 0.
            PitLane.Text = pitClosedText;
            PitLane.Left = 5;
            PitLane.Top = 170;
            PitLane.Width = 40;
            PitLane.Height = 10;
            PitLane.TextAlignment = ButtonTextAlignment.TopLeft;
            PitLane.Color = ButtonColor.DarkOpacity;
            PitLane.TextColor = ButtonTextColor.Light;

            TrackCond.Text = redTrackText;
            TrackCond.Left = 5;
            TrackCond.Top = 180;
            TrackCond.Width = 40;
            TrackCond.Height = 10;
            TrackCond.TextAlignment = ButtonTextAlignment.TopLeft;
            TrackCond.Color = ButtonColor.DarkOpacity;
            TrackCond.TextColor = ButtonTextColor.Light;

            // Menu buttons sit on a grid of 20-wide, 10-high cells: the track row at top 20, the
            // pit row at 30 and the penalty row at 40. The columns start at left 50, 70, 90, 110
            // and 130, so each button begins where the previous one ends; for example, 50 + 20 =
            // 70.
            openPit.Text = "Open Pitlane";
            openPit.Left = 50;
            openPit.Top = 30;
            openPit.Width = 20;
            openPit.Height = 10;
            openPit.TextAlignment = ButtonTextAlignment.TopLeft;
            openPit.Color = ButtonColor.DarkOpacity;
            openPit.TextColor = ButtonTextColor.Gray;
            openPit.Clickable = true;

            closedPit.Text = "Close Pitlane";
            closedPit.Left = 70;
            closedPit.Top = 30;
            closedPit.Width = 20;
            closedPit.Height = 10;
            closedPit.TextAlignment = ButtonTextAlignment.TopLeft;
            closedPit.Color = ButtonColor.DarkOpacity;
            closedPit.TextColor = ButtonTextColor.Light;
            closedPit.Clickable = true;

            greenTrack.Text = "GREEN";
            greenTrack.Left = 50;
            greenTrack.Top = 20;
            greenTrack.Width = 20;
            greenTrack.Height = 10;
            greenTrack.TextAlignment = ButtonTextAlignment.TopLeft;
            greenTrack.Color = ButtonColor.DarkOpacity;
            greenTrack.TextColor = ButtonTextColor.Gray;
            greenTrack.Clickable = true;

            yellowTrack.Text = "YELLOW";
            yellowTrack.Left = 70;
            yellowTrack.Top = 20;
            yellowTrack.Width = 20;
            yellowTrack.Height = 10;
            yellowTrack.TextAlignment = ButtonTextAlignment.TopLeft;
            yellowTrack.Color = ButtonColor.DarkOpacity;
            yellowTrack.TextColor = ButtonTextColor.Yellow;
            yellowTrack.Clickable = true;

            redTrack.Text = "RED";
            redTrack.Left = 90;
            redTrack.Top = 20;
            redTrack.Width = 20;
            redTrack.Height = 10;
            redTrack.TextAlignment = ButtonTextAlignment.TopLeft;
            redTrack.Color = ButtonColor.DarkOpacity;
            redTrack.TextColor = ButtonTextColor.Light;
            redTrack.Clickable = true;

            noPenalty.Text = "No Penalty";
            noPenalty.Left = 50;
            noPenalty.Top = 40;
            noPenalty.Width = 20;
            noPenalty.Height = 10;
            noPenalty.TextAlignment = ButtonTextAlignment.TopLeft;
            noPenalty.Color = ButtonColor.DarkOpacity;
            noPenalty.TextColor = ButtonTextColor.Blue;
            noPenalty.Clickable = true;

            dtPenalty.Text = "Drive Through";
            dtPenalty.Left = 70;
            dtPenalty.Top = 40;
            dtPenalty.Width = 20;
            dtPenalty.Height = 10;
            dtPenalty.TextAlignment = ButtonTextAlignment.TopLeft;
            dtPenalty.Color = ButtonColor.DarkOpacity;
            dtPenalty.TextColor = ButtonTextColor.Black;
            dtPenalty.Clickable = true;

            sgPenalty.Text = "Stop & Go";
            sgPenalty.Left = 90;
            sgPenalty.Top = 40;
            sgPenalty.Width = 20;
            sgPenalty.Height = 10;
            sgPenalty.TextAlignment = ButtonTextAlignment.TopLeft;
            sgPenalty.Color = ButtonColor.DarkOpacity;
            sgPenalty.TextColor = ButtonTextColor.Black;
            sgPenalty.Clickable = true;

            thirtyPenalty.Text = "30 sec";
            thirtyPenalty.Left = 110;
            thirtyPenalty.Top = 40;
            thirtyPenalty.Width = 20;
            thirtyPenalty.Height = 10;
            thirtyPenalty.TextAlignment = ButtonTextAlignment.TopLeft;
            thirtyPenalty.Color = ButtonColor.DarkOpacity;
            thirtyPenalty.TextColor = ButtonTextColor.Black;
            thirtyPenalty.Clickable = true;

            fortyfivePenalty.Text = "45 s";
            fortyfivePenalty.Left = 130;
            fortyfivePenalty.Top = 40;
            fortyfivePenalty.Width = 20;
            fortyfivePenalty.Height = 10;
            fortyfivePenalty.TextAlignment = ButtonTextAlignment.TopLeft;
            fortyfivePenalty.Color = ButtonColor.DarkOpacity;
            fortyfivePenalty.TextColor = ButtonTextColor.Black;
            fortyfivePenalty.Clickable = true;

            closeMenu.Text = "Close";
            closeMenu.Left = 10;
            closeMenu.Top = 50;
            closeMenu.Width = 40;
            closeMenu.Height = 10;
            closeMenu.TextAlignment = ButtonTextAlignment.TopLeft;
            closeMenu.Color = ButtonColor.DarkOpacity;
            closeMenu.TextColor = ButtonTextColor.Black;
            closeMenu.Clickable = true;

            // The headers are labels without Clickable set. The header is 140 wide from left 10,
            // so it ends at 150, level with the right edge of the 45 s button (130 + 20).
            header.Text = "Race Control System";
            header.Left = 10;
            header.Top = 10;
            header.Width = 140;
            header.Height = 10;
            header.TextAlignment = ButtonTextAlignment.TopLeft;
            header.Color = ButtonColor.DarkOpacity;
            header.TextColor = ButtonTextColor.Yellow;

            trackHeader.Text = "Track Condition:";
            trackHeader.Left = 10;
            trackHeader.Top = 20;
            trackHeader.Width = 40;
            trackHeader.Height = 10;
            trackHeader.TextAlignment = ButtonTextAlignment.TopLeft;
            trackHeader.Color = ButtonColor.DarkOpacity;
            trackHeader.TextColor = ButtonTextColor.Yellow;

            pitHeader.Text = "Pit Lane Condition:";
            pitHeader.Left = 10;
            pitHeader.Top = 30;
            pitHeader.Width = 40;
            pitHeader.Height = 10;
            pitHeader.TextAlignment = ButtonTextAlignment.TopLeft;
            pitHeader.Color = ButtonColor.DarkOpacity;
            pitHeader.TextColor = ButtonTextColor.Yellow;

            penaltyHeader.Text = "Pit Closed Penalty:";
            penaltyHeader.Left = 10;
            penaltyHeader.Top = 40;
            penaltyHeader.Width = 40;
            penaltyHeader.Height = 10;
            penaltyHeader.TextAlignment = ButtonTextAlignment.TopLeft;
            penaltyHeader.Color = ButtonColor.DarkOpacity;
            penaltyHeader.TextColor = ButtonTextColor.Yellow;

            // Copies the Config values into the InSim handler. These settings must be in place
            // before Start calls Initialize.
            handler.Configuration.LFSHost = ip;
            handler.Configuration.LFSHostPort = port;
            handler.Configuration.AdminPass = adminPass;
            handler.Configuration.UseTCP = useTCP;
            handler.Configuration.ProgramName = "Race Control System";
            handler.Configuration.UseSplitMessages = true;
            handler.Configuration.Prefix = prefix;

            handler.Configuration.MultiCarTracking = false;
            handler.Configuration.TrackingInterval = 1000;

            handler.Configuration.ReconnectRetry = 10;
            handler.Configuration.AutoReconnect = true;

            //here we register events to the handler class
            handler.RaceTrackConnection += new RaceTrackNewConnectionHandler(handler_RaceTrackConnection);
            // Each handler below runs when the InSim handler raises the matching event. Together
            // they keep racerDatabase current and react to admin commands, button clicks and pit
            // entries.
            handler.RaceTrackConnectionLeave += new RaceTrackConnectionLeaveHandler(handler_RaceTrackConnectionLeave);
            handler.LFSMessage += new MessageEventHandler(handler_LFSMessage);
            handler.RaceTrackPlayerRename += new RaceTrackPlayerRenameHandler(handler_RaceTrackPlayerRename);
            handler.RaceTrackPlayerPitlane += new RaceTrackPlayerPitlaneHandler(handler_RaceTrackPlayerPitlane);
            handler.RaceTrackPlayer += new RaceTrackPlayerHandler(handler_RaceTrackPlayer);
            handler.ButtonClick += new ButtonClickHandler(handler_ButtonClick);
        }
        /// <summary>
        /// Records the player id given to a connection when it joins the race. This is the only way
        /// getConnectionid can later turn a pit-lane event's player id back into a connection.
        /// Player events for connections not in the table are ignored.
        /// </summary>
        void handler_RaceTrackPlayer(InSimHandler sender, RaceTrackPlayer e)
        { //sets the players playerid
            if (racerDatabase.ContainsKey(e.ConnectionId))
            {
                lfsracer racer = (lfsracer)racerDatabase[e.ConnectionId];
                racer.playerid = e.PlayerId;
            }
        }
        void handler_ButtonClick(InSimHandler sender, ButtonClick e)
        {
            // Closing deletes every id from openPit's up to penaltyHeader's, which is 3 through
            // 17. The admin's menu disappears, while ids 1 and 2, the track and pit status lines,
            // stay visible.
            if (e.ButtonId == closeMenu.Id)
                for (int i = openPit.Id; i <= penaltyHeader.Id; i++)
                {
                    handler.DeleteButton((byte)i, e.ConnectionId);
                }
            // Each announcement branch first updates the shared status button. It then sets the
            // race control message with /rcm, shows it to all with /rcm_all, sends the same text
            // in chat and re-shows the status button to each tracked connection, so everyone sees
            // the new state. Finally it sleeps and sends /rcc_all, so the click handler does not
            // return until the message has been cleared.
            if (e.ButtonId == openPit.Id)
            {
                // Gray text marks an open pit lane and Light marks a closed one, matching the
                // colors of the two menu buttons set in Setup.
                PitLane.TextColor = ButtonTextColor.Gray;
                PitLane.Text = pitOpenText;
                handler.SendMessage("/rcm "+TextColor.Green + pitOpenText);
                handler.SendMessage("/rcm_all");
                foreach (DictionaryEntry c in racerDatabase)
                {
                    lfsracer person = (lfsracer)c.Value;
                    handler.SendMessageToConnection(TextColor.Green + pitOpenText,
                        person.connectionid);
                    handler.ShowButton(PitLane, person.connectionid);
                }
                // Thread.Sleep takes milliseconds, so an rcm clear of 5000 holds the message for
                // five seconds before /rcc_all removes it.
                System.Threading.Thread.Sleep(rcmClear);
                handler.SendMessage("/rcc_all");
            }
            if (e.ButtonId == closedPit.Id)
            {
                PitLane.TextColor = ButtonTextColor.Light;
                PitLane.Text = pitClosedText;
                handler.SendMessage("/rcm " + TextColor.Red + pitClosedText);
                handler.SendMessage("/rcm_all");
                foreach (DictionaryEntry c in racerDatabase)
                {
                    lfsracer person = (lfsracer)c.Value;
                    handler.SendMessageToConnection(TextColor.Red + pitClosedText,
                        person.connectionid);
                    handler.ShowButton(PitLane, person.connectionid);
                }
                System.Threading.Thread.Sleep(rcmClear);
                handler.SendMessage("/rcc_all");
            }
            if (e.ButtonId == greenTrack.Id)
                {
                    // Track condition follows the same pattern using TrackCond: green shows in
                    // gray text, yellow in yellow and red in light text.
                    TrackCond.TextColor = ButtonTextColor.Gray;
                    TrackCond.Text = greenTrackText;
                    handler.SendMessage("/rcm " + TextColor.Green + greenTrackText);
                    handler.SendMessage("/rcm_all");
                    foreach (DictionaryEntry c in racerDatabase)
                    {
                        lfsracer person = (lfsracer)c.Value;
                        handler.SendMessageToConnection(TextColor.Green + greenTrackText,
                            person.connectionid);
                        handler.ShowButton(TrackCond, person.connectionid);
                    }
                    System.Threading.Thread.Sleep(rcmClear);
                    handler.SendMessage("/rcc_all");
                }
            if (e.ButtonId == yellowTrack.Id)
                {
                    TrackCond.TextColor = ButtonTextColor.Yellow;
                    TrackCond.Text = yellowTrackText;
                    handler.SendMessage("/rcm " + TextColor.Yellow + yellowTrackText);
                    handler.SendMessage("/rcm_all");
                    foreach (DictionaryEntry c in racerDatabase)
                    {
                        lfsracer person = (lfsracer)c.Value;
                        handler.SendMessageToConnection(TextColor.Yellow + yellowTrackText,
                            person.connectionid);
                        handler.ShowButton(TrackCond, person.connectionid);
                    }
                    System.Threading.Thread.Sleep(rcmClear);
                    handler.SendMessage("/rcc_all");
                }
            if (e.ButtonId == redTrack.Id)
                {
                    TrackCond.TextColor = ButtonTextColor.Light;
                    TrackCond.Text = redTrackText;
                    handler.SendMessage("/rcm " + TextColor.Red + redTrackText);
                    handler.SendMessage("/rcm_all");
                    foreach (DictionaryEntry c in racerDatabase)
                    {
                        lfsracer person = (lfsracer)c.Value;
                        handler.SendMessageToConnection(TextColor.Red + redTrackText,
                            person.connectionid);
                        handler.ShowButton(TrackCond, person.connectionid);
                    }
                    System.Threading.Thread.Sleep(rcmClear);
                    handler.SendMessage("/rcc_all");
                }
            // Each penalty branch stores its code in penalty, paints the chosen button blue and
            // the other four black, and re-shows all five only to the admin who clicked. Because
            // the button objects are shared, other admins see the new highlight the next time they
            // open the menu.
            if (e.ButtonId == noPenalty.Id)
            {
                penalty = 0;
				noPenalty.TextColor = ButtonTextColor.Blue;
				dtPenalty.TextColor = ButtonTextColor.Black;
				sgPenalty.TextColor = ButtonTextColor.Black;
				thirtyPenalty.TextColor = ButtonTextColor.Black;
				fortyfivePenalty.TextColor = ButtonTextColor.Black;
				handler.ShowButton(noPenalty, e.ConnectionId);
				handler.ShowButton(dtPenalty, e.ConnectionId);
				handler.ShowButton(sgPenalty, e.ConnectionId);
				handler.ShowButton(thirtyPenalty, e.ConnectionId);
				handler.ShowButton(fortyfivePenalty, e.ConnectionId);
            }
            if (e.ButtonId == dtPenalty.Id)
            {
                penalty = 1;
				noPenalty.TextColor = ButtonTextColor.Black;
				dtPenalty.TextColor = ButtonTextColor.Blue;
				sgPenalty.TextColor = ButtonTextColor.Black;
				thirtyPenalty.TextColor = ButtonTextColor.Black;
				fortyfivePenalty.TextColor = ButtonTextColor.Black;
				handler.ShowButton(noPenalty, e.ConnectionId);
				handler.ShowButton(dtPenalty, e.ConnectionId);
				handler.ShowButton(sgPenalty, e.ConnectionId);
				handler.ShowButton(thirtyPenalty, e.ConnectionId);
				handler.ShowButton(fortyfivePenalty, e.ConnectionId);
            }
            if (e.ButtonId == sgPenalty.Id)
            {
                penalty = 2;
				noPenalty.TextColor = ButtonTextColor.Black;
				dtPenalty.TextColor = ButtonTextColor.Black;
				sgPenalty.TextColor = ButtonTextColor.Blue;
				thirtyPenalty.TextColor = ButtonTextColor.Black;
				fortyfivePenalty.TextColor = ButtonTextColor.Black;	
				handler.ShowButton(noPenalty, e.ConnectionId);
				handler.ShowButton(dtPenalty, e.ConnectionId);
				handler.ShowButton(sgPenalty, e.ConnectionId);
				handler.ShowButton(thirtyPenalty, e.ConnectionId);
				handler.ShowButton(fortyfivePenalty, e.ConnectionId);
            }
            if (e.ButtonId == thirtyPenalty.Id)
            {
                penalty = 30;
				noPenalty.TextColor = ButtonTextColor.Black;
				dtPenalty.TextColor = ButtonTextColor.Black;
				sgPenalty.TextColor = ButtonTextColor.Black;
				thirtyPenalty.TextColor = ButtonTextColor.Blue;
				fortyfivePenalty.TextColor = ButtonTextColor.Black;
				handler.ShowButton(noPenalty, e.ConnectionId);
				handler.ShowButton(dtPenalty, e.ConnectionId);
				handler.ShowButton(sgPenalty, e.ConnectionId);
				handler.ShowButton(thirtyPenalty, e.ConnectionId);
				handler.ShowButton(fortyfivePenalty, e.ConnectionId);	
            }
            if (e.ButtonId == fortyfivePenalty.Id)
            {
                penalty = 45;
				noPenalty.TextColor = ButtonTextColor.Black;
				dtPenalty.TextColor = ButtonTextColor.Black;
				sgPenalty.TextColor = ButtonTextColor.Black;
				thirtyPenalty.TextColor = ButtonTextColor.Black;
				fortyfivePenalty.TextColor = ButtonTextColor.Blue;
				handler.ShowButton(noPenalty, e.ConnectionId);
				handler.ShowButton(dtPenalty, e.ConnectionId);
				handler.ShowButton(sgPenalty, e.ConnectionId);
				handler.ShowButton(thirtyPenalty, e.ConnectionId);
				handler.ShowButton(fortyfivePenalty, e.ConnectionId);
            }
        }
        /// <summary>
        /// Turns the event's player id into a connection id through getConnectionid. An unknown
        /// player id yields 0, which is never a key, so the event is dropped.
        /// </summary>
        void handler_RaceTrackPlayerPitlane(InSimHandler sender, RaceTrackPlayerPitlane e)
        {
            if (racerDatabase.ContainsKey(getConnectionid(e.PlayerId)))
            {
                lfsracer player = (lfsracer)racerDatabase[getConnectionid(e.PlayerId)];
                // Only the pit-lane entry event type leads to a penalty, chosen by the stored
                // penalty code at the moment of entry.
                if (e.EventType == Pitlane.Pitlane)
                { //when the player enters the pit lane, give a penalty based off the settings in the system
                    if (penalty == 0)
                    {
                        //do nothing
                    }
                    // Codes map to host commands: 1 sends /p_dt, 2 sends /p_sg, 30 sends /p_30 and
                    // 45 sends /p_45, each followed by the racer's username, so a rename does not
                    // change who is targeted. A matching notice goes only to that connection. Any
                    // other code, including 0, sends nothing.
                    if (penalty == 1)
                    {
                        //drive through
                        handler.SendMessage("/p_dt " + player.username);
                        handler.SendMessageToConnection(TextColor.Yellow + "Penalty given for entering pit lane while pit lane is closed",
                            player.connectionid);
                    }
                    if (penalty == 2)
                    {
                        //stop and go
                        handler.SendMessage("/p_sg " + player.username);
                        handler.SendMessageToConnection(TextColor.Yellow + "Penalty given for entering pit lane while pit lane is closed",
                            player.connectionid);
                    }
                    if (penalty == 30)
                    {
                        //30 sec stop
                        handler.SendMessage("/p_30 " + player.username);
                        handler.SendMessageToConnection(TextColor.Yellow + "Penalty given for entering pit lane while pit lane is closed",
                            player.connectionid);
                    }
                    if (penalty == 45)
                    {
                        //45 sec stop
                        handler.SendMessage("/p_45 " + player.username);
                        handler.SendMessageToConnection(TextColor.Yellow + "Penalty given for entering pit lane while pit lane is closed",
                            player.connectionid);
                    }
                    
                }
            }
        }
        /// <summary>
        /// Keeps the stored player name in step with renames. Penalties go by username, so this
        /// does not affect them.
        /// </summary>
        void handler_RaceTrackPlayerRename(InSimHandler sender, RaceTrackPlayerRename e)
        {
            if (racerDatabase.ContainsKey(e.ConnectionId))
            {
                lfsracer player = (lfsracer)racerDatabase[e.ConnectionId];
                player.playername = e.PlayerName;
            }
        }
        /// <summary>
        /// Opens the full control menu for an admin whose prefixed chat message contains
        /// adminCommand anywhere in its text. The admin flag is copied from the connect event, so a
        /// connection missing from the table, or one whose flag was false when it joined, never
        /// gets the menu.
        /// </summary>
        void handler_LFSMessage(InSimHandler sender, Message e)
        {
            if (racerDatabase.ContainsKey(e.ConnectionId))
            {
                lfsracer user = (lfsracer)racerDatabase[e.ConnectionId];
                if (e.UserType == UserType.Prefix)
                {
                    if(e.MessageText.Contains(adminCommand) && user.isadmin == true)
                    {
                        handler.ShowButton(closeMenu, e.ConnectionId);
                        handler.ShowButton(PitLane, e.ConnectionId);
                        handler.ShowButton(openPit, e.ConnectionId);
                        handler.ShowButton(closedPit, e.ConnectionId);
                        handler.ShowButton(greenTrack, e.ConnectionId);
                        handler.ShowButton(yellowTrack, e.ConnectionId);
                        handler.ShowButton(redTrack, e.ConnectionId);
                        handler.ShowButton(noPenalty, e.ConnectionId);
                        handler.ShowButton(dtPenalty, e.ConnectionId);
                        handler.ShowButton(sgPenalty, e.ConnectionId);
                        handler.ShowButton(thirtyPenalty, e.ConnectionId);
                        handler.ShowButton(fortyfivePenalty, e.ConnectionId);
                        handler.ShowButton(trackHeader, e.ConnectionId);
                        handler.ShowButton(header, e.ConnectionId);
                        handler.ShowButton(pitHeader, e.ConnectionId);
						handler.ShowButton(penaltyHeader, e.ConnectionId);
                    }
                }
            }
        }
        /// <summary>
        /// Adds each new connection once, skipping id 0 and ids already present. It immediately
        /// shows the two status buttons in their current state, so late joiners see the latest pit
        /// and track status.
        /// </summary>
        void handler_RaceTrackConnection(InSimHandler sender, RaceTrackConnection e)
        {
            if (e.ConnectionId != 0)
            {
                if (!racerDatabase.ContainsKey(e.ConnectionId))
                {
                    lfsracer newacct = new lfsracer(e.UserName, e.ConnectionId);
                    newacct.playername = e.PlayerName;
                    newacct.isadmin = e.IsAdmin;
                    newacct.isremote = e.IsRemote;
                    racerDatabase.Add(e.ConnectionId, newacct);
                    handler.ShowButton(PitLane, e.ConnectionId);
                    handler.ShowButton(TrackCond, e.ConnectionId);
                }
            }
        }
        /// <summary>
        /// Removing the entry stops announcements and penalty lookups for that connection, and its
        /// recorded player id goes with it.
        /// </summary>
        void handler_RaceTrackConnectionLeave(InSimHandler sender, RaceTrackConnectionLeave e)
        {
            if (racerDatabase.ContainsKey(e.ConnectionId))
            {
                racerDatabase.Remove(e.ConnectionId);
            }
        }
        /// <summary>
        /// Scans racerDatabase in order and returns the connection id of the first racer whose
        /// recorded playerid matches. 0 is the not-found result, and since id 0 never enters the
        /// table, a lookup with it always misses.
        /// </summary>
        public byte getConnectionid(byte playerid)
        {
            try
            {
                foreach(DictionaryEntry entry in racerDatabase)
                {
                    lfsracer racer = (lfsracer)entry.Value;
                    if (racer.playerid == playerid)
                        return racer.connectionid;
                }
                return 0;
            }
            catch (Exception ex)
            {
                // Any exception raised during the scan is printed and reported as not found.
                Console.WriteLine(ex.Message);
                return 0;
            }
        }
        /// <summary>
        /// Reads the title, file version and company from the running assembly's attributes for the
        /// console title and the startup announcements. An absent attribute leaves its field null,
        /// which concatenates as empty text.
        /// </summary>
        public void Start()
        {
            try
            {   
                Assembly self = Assembly.Load(Assembly.GetExecutingAssembly().FullName);
                Attribute a;
                object[] attributes = self.GetCustomAttributes(true);
                for (int i = 0; i < attributes.Length; i++)
                {
                    a = (Attribute)attributes[i];
                    if (a is AssemblyTitleAttribute)
                        fgTitle = (a as AssemblyTitleAttribute).Title;
                    if (a is AssemblyFileVersionAttribute)
                        fgVersion = (a as AssemblyFileVersionAttribute).Version;
                    if (a is AssemblyCompanyAttribute)
                        fgCompany = (a as AssemblyCompanyAttribute).Company;
                }

                Console.Title = fgTitle + " " + fgVersion;
                Console.WriteLine(fgTitle);
                Console.WriteLine("Version: " + fgVersion);
                Console.WriteLine(fgCompany);
                Console.WriteLine("Connecting");
                // Any failure here jumps to the catch, so the messages below are sent only after
                // the connection is made.
                handler.Initialize(10);

                Console.WriteLine("Connected");
                //here we can now send a message on our host
                handler.SendMessage("Race Control System Restarting...");
                handler.SendMessage(fgTitle);
                handler.SendMessage("Version: " + fgVersion);
                handler.SendMessage(fgCompany);
                // Asks the host for the current connections and players, so the handlers
                // registered in Setup fill racerDatabase and the player ids for people already on
                // the server.
                handler.RequestConnectionInfo();
                handler.RequestPlayerInfo();
            }
            catch (Exception e)
            {
                // On failure the error is shown and the console waits for Enter. Main then calls
                // Threading, which returns at once unless the handler reports Connected, and the
                // program ends.
                Console.WriteLine(e.Message);
                Console.WriteLine(e.Data);
                Console.ReadLine();
            }

        }
        public void Threading()
        {
            // Keeps the main thread alive while the handler reports Connected, checking every
            // millisecond. The loop ends as soon as the state changes, after which Main returns.
            while (handler.State == InSimHandler.HandlerState.Connected)
            {
                System.Threading.Thread.Sleep(1);
            }
        }
    }
}
