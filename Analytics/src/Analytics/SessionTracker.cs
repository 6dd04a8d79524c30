namespace Analytics
{
    internal partial class SessionTracker
    {

        public const string ProviderName = "Flurry";
        /// <summary>
        /// Singleton class constructor
        /// </summary>
        private SessionTracker()
        {
            // The storage directory is created once here, so every later save, list and remove can
            // assume it exists.
            IsolatedStorageHelper.EnsureDirectory(
                StringTable.Get(3680));
        }

        /// <summary>
        /// Gets the singleton instance of this class
        /// </summary>
        private static readonly SessionTracker instance =
            new SessionTracker();

        /// <summary>
        /// An explicit type constructor makes the instance above (and so the storage directory)
        /// exist before any static method runs, not only once Instance is read.
        /// </summary>
        static SessionTracker()
        {
        }

        public static SessionTracker Instance
        {
            get
            {
                return instance;
            }
        }


        /// <summary>
        /// Writes a trace message to the log
        /// </summary>
        public void Trace()
        {
            Logger.Log(
                StringTable.Get(3589));
        }

        /// <summary>
        /// Loads all the sessions kept in storage
        /// </summary>
        public static System.Collections.Generic.List<Session>
            GetSessions()
        {
            return IsolatedStorageHelper.LoadAllObjects<
                        Session>(
                StringTable.Get(3680),
                Session.SessionPrefix);
        }

        /// <summary>
        /// Loads the last listed session kept in storage
        /// </summary>
        /// <returns>The last stored session, or null when none is stored</returns>
        public static Session
            GetLatestSession()
        {
            string[] files =
                IsolatedStorageHelper.ListFiles(
                StringTable.Get(3680),
                Session.SessionPrefix);

            // With no stored files this returns null instead of indexing an empty array.
            if (files.Length > 0)
            {
                Logger.Log(
                    StringTable.Get(3693) +
                    files[files.Length - 1]);
                // The last entry in the listing is taken as the latest, so this depends on the
                // order in which the helper lists files.
                return IsolatedStorageHelper.LoadObject<
                    Session>(
                        StringTable.Get(3680),
                        files[files.Length - 1]);
            }

            return null;
        }

        /// <summary>
        /// Sets the end time of the session, saves it in storage and removes
        /// the oldest stored sessions beyond the allowed maximum.
        /// </summary>
        /// <param name="session"></param>
        public static void EndSession(Session session)
        {
            // The end time is stamped before saving so the stored copy carries it.
            session.EndTime =
                System.DateTime.Now;
            IsolatedStorageHelper.SaveObject(
                StringTable.Get(3680),
                session.SessionId,
                session);
            // Pruning runs after the save, so the session just ended is counted toward the
            // maximum.
            PruneSessions();
        }

        /// <summary>
        /// Removes the stored session file with the given name
        /// </summary>
        /// <param name="name"></param>
        public static void RemoveSession(string name)
        {
            Logger.Log(
                StringTable.Get(3708) + name);
            IsolatedStorageHelper.RemoveFile(
                StringTable.Get(3680),
                name);
        }

        /// <summary>
        /// Reads every stored session file, deserializes each one
        /// and returns a list of them
        /// </summary>
        /// <returns></returns>
        public static System.Collections.Generic.List<Session>
            LoadSessions()
        {
            var sessions =
                    new System.Collections.Generic.List<Session>();
            string[] files =
                IsolatedStorageHelper.ListFiles(
                    StringTable.Get(3680),
                    Session.SessionPrefix);

            // An empty listing yields an empty list, never null.
            foreach (var file in files)
            {
                byte[] bytes =
                    IsolatedStorageHelper.ReadBytes(
                        StringTable.Get(3680),
                        file);
                sessions.Add(
                    IsolatedStorageHelper.FromBytes<
                        Session>(bytes));
            }
            return sessions;
        }


        #region private methods
        /// <summary>
        /// Removes the first listed session files from the storage
        /// while more than the allowed maximum are stored.
        /// </summary>
        private static void PruneSessions()
        {
            // Locking on the type serializes pruning across all callers, since these methods are
            // static and may be reached from several threads.
            lock (typeof(SessionTracker))
            {
                string[] files =
                IsolatedStorageHelper.ListFiles(
                    StringTable.Get(3680),
                    Session.SessionPrefix);
                // At or below the maximum nothing is removed.
                if (files.Length > SessionSettings.MaxSessionsStored)
                {
                    // Removes the surplus from the front of the listing; with 12 files and a
                    // maximum of 10, the first 2 listed are deleted.
                    for (int i = 0, enumItemsCount = files.Length - SessionSettings.MaxSessionsStored; i < enumItemsCount; i++)
                    {
                        Logger.Log(
                            StringTable.Get(3743) + files[i]);
                        IsolatedStorageHelper.RemoveFile(
                            StringTable.Get(3680),
                            files[i]);
                    }
                }
            }
        }

        #endregion
    }
}
