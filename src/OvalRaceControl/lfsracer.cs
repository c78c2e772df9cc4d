namespace OvalRaceControl
{
    /// <summary>
    /// One connection on the host, stored in Program's racerDatabase under its connection id.
    /// </summary>
    class lfsracer
    {
        public string username;
        public byte connectionid;
        /// <summary>
        /// Set when the driver joins the race; 0 until then.
        /// </summary>
        public byte playerid;
        public string playername;
        public bool isadmin;
        public bool isremote;

        public lfsracer(string username, byte connectionid)
        {
            this.username = username;
            this.connectionid = connectionid;
        }
    }
}
