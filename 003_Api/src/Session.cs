/*
 * Carries the details of one remote session as plain fields, with a parser that turns the duration
 * text into seconds and a 1-based indexer that maps column numbers to field text.
 */
using System;
using Newtonsoft.Json;

namespace Api
{
    public class Session
    {
        public enum SessionState
        {
            Active, Connected, ConnectQuery, Shadowing, Disconnected, Idle, Listening, Resetting, Down, Initializing
        }

        public int Id;
        public string User;
        public string Domain;
        public SessionState State;
        public string Name;
        public string ClientName;
        public string ClientAddress;
        public string SessionDuration;
        public string ServerName;

        /// <summary>
        /// Strings start empty rather than null, so the indexer and the duration parser see "" for
        /// unset fields, and State starts as Idle.
        /// </summary>
        public Session()
        {
            Id = 0;
            User = "";
            Domain = "";
            State = SessionState.Idle;
            Name = "";
            ClientName = "";
            ClientAddress = "";
            SessionDuration = "";
            ServerName = "";
        }

        /// <summary>
        /// Parses SessionDuration as h:m:s into seconds; for example, "01:30:15" gives 3600 + 1800
        /// + 15 = 5415. Text without exactly three colon-separated parts gives 0, and any part that
        /// doesn't parse adds nothing.
        /// </summary>
        public double GetSessionDurationAsDouble()
        {
            double d = 0;
            if (!string.IsNullOrWhiteSpace(SessionDuration))
            {

                var split = SessionDuration.Split(':');
                if (split.Length == 3)
                {
                    if (double.TryParse(split[0], out double h))
                    {
                        d += h * 60 * 60;
                    }
                    if (double.TryParse(split[1], out double m))
                    {
                        d += m * 60;
                    }
                    if (double.TryParse(split[2], out double s))
                    {
                        d += s;
                    }
                }
            }
            return d;
        }

        public class Message
        {
            public string Title;
            public string Body;
        }

        /// <summary>
        /// Kept out of JSON because it only re-exposes the fields as text.
        /// </summary>
        [JsonIgnore]
        public string this[int index]
        {
            get
            {
                return FindPropertyByIndex(index);
            }
        }

        /// <summary>
        /// Indexes 1 to 9 follow field order from Id through ServerName. Index 0, negative indexes
        /// and anything above 9 all fall back to Id.
        /// </summary>
        private string FindPropertyByIndex(int index)
        {
            switch (index)
            {
                case 1: return Id.ToString();
                case 2: return User;
                case 3: return Domain;
                case 4: return State.ToString();
                case 5: return Name;
                case 6: return ClientName;
                case 7: return ClientAddress;
                case 8: return SessionDuration;
                case 9: return ServerName;
                default: return Id.ToString();
            }
        }
    }
}
