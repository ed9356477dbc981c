/*
 * Persists sessions as one XML file each in a folder, tracking pending changes in a shadow
 * dictionary that maps each session to Added or Removed. The constructor subscribes to the base
 * collection's events, so changes made directly on SessionCollection are tracked the same way as
 * changes made through this class. Save replays the shadow onto disk, writing Added sessions and
 * deleting files of Removed ones. Load rebuilds both the collection and the shadow from the
 * folder's files.
 */
namespace sessioninterfaces.Sessions
{
    using EllaVanLib;
    using sessioninterfaces.Session;
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class SessionManager<TClass> : SessionManagerBase<TClass, SessionCollection<TClass>> where TClass: ISession
    {
        protected const string SESSION_EXTENSION = ".xml";
        private string folderPath;
        /// <summary>
        /// Keyed by the session objects themselves, so TClass's equality and hash code decide which
        /// entries collide. Save does not clear it, so each Save repeats every recorded write and
        /// delete.
        /// </summary>
        protected Dictionary<TClass, SessionState> shadow = new Dictionary<TClass, SessionState>();

        public SessionManager(string path)
        {
            this.folderPath = path;
            // Both handlers amount to setting shadow[element] to the new state; the later event
            // wins. For example, Add then Remove of one session leaves it Removed.
            base.SessionCollection.AddEvent += delegate (object sender, CollectionChangedEventArgs<TClass> e) {
                if (!this.shadow.ContainsKey(e.Element))
                {
                    this.shadow.Add(e.Element, SessionState.Added);
                }
                else
                {
                    this.shadow[e.Element] = SessionState.Added;
                }
            };
            base.SessionCollection.RemoveEvent += delegate (object sender, CollectionChangedEventArgs<TClass> e) {
                if (!this.shadow.ContainsKey(e.Element))
                {
                    this.shadow.Add(e.Element, SessionState.Removed);
                }
                else
                {
                    this.shadow[e.Element] = SessionState.Removed;
                }
            };
        }

        public SessionCollection<TClass> Filter(SessionFilter<TClass> filter)
        {
            return filter.Filter(base.SessionCollection);
        }

        /// <summary>
        /// The shadow is set here and again by the AddEvent handler, with the same value.
        /// </summary>
        public void Add(TClass session)
        {
            this.shadow[session] = SessionState.Added;
            base.SessionCollection.Add(session);
        }

        public bool Contains(TClass session)
        {
            return base.SessionCollection.Contains(session);
        }

        /// <summary>
        /// The Contains check does not prevent tracking. The collection's Remove raises RemoveEvent
        /// regardless, so the handler still marks an unknown session Removed, and Save will then
        /// delete any file under its name.
        /// </summary>
        public void Remove(TClass session)
        {
            if (base.SessionCollection.Contains(session))
            {
                this.shadow[session] = SessionState.Removed;
            }
            base.SessionCollection.Remove(session);
        }

        public void RemoveAt(int index)
        {
            // The session is read by index first so its shadow entry can be set before it leaves
            // the list.
            this.shadow[base.SessionCollection[index]] = SessionState.Removed;
            base.SessionCollection.RemoveAt(index);
        }

        /// <summary>
        /// Each session is marked before the collection clears. The collection's Clear then raises
        /// RemoveEvent for each, setting the same state again.
        /// </summary>
        public void Clear()
        {
            foreach (TClass current in base.SessionCollection)
            {
                this.shadow[current] = SessionState.Removed;
            }
            base.SessionCollection.Clear();
        }

        /// <summary>
        /// For an Added session, any existing file with its name is overwritten. For a Removed one,
        /// the file is deleted only if present. If the folder does not exist, File.WriteAllText
        /// throws.
        /// </summary>
        public override void Save()
        {
            foreach (KeyValuePair<TClass, SessionState> pair in this.shadow)
            {
                string path = Path.Combine(this.folderPath, this.GetSessionFileName(pair.Key));
                if (pair.Value == SessionState.Removed)
                {
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
                if (pair.Value == SessionState.Added)
                {
                    string contents = XmlUtility.Obj2XmlStr<TClass>(pair.Key);
                    File.WriteAllText(path, contents);
                }
            }
        }

        /// <summary>
        /// The name is ConstructFileName(DateTimeGenerated) + "_" + Provider + ".xml", which Load's
        /// "*_*.xml" pattern matches. Two sessions with the same timestamp text and provider map to
        /// one file, and the last one written in the shadow's enumeration wins.
        /// </summary>
        private string GetSessionFileName(TClass session)
        {
            return string.Format("{0}_{1}.xml", AD_Utils.ConstructFileName(session.DateTimeGenerated), session.Provider.ToString());
        }

        public override void Load()
        {
            // Clearing the collection first raises RemoveEvent for each old session, which marks
            // it Removed; shadow.Clear then discards those marks. Each file added afterwards
            // raises AddEvent and is marked Added, so a Save straight after Load rewrites every
            // loaded file.
            base.SessionCollection.Clear();
            this.shadow.Clear();
            foreach (string file in Directory.GetFiles(this.folderPath, "*_*.xml"))
            {
                try
                {
                    string xml = File.ReadAllText(file);
                    TClass item = XmlUtility.XmlStr2Obj<TClass>(xml);
                    base.SessionCollection.Add(item);
                }
                catch
                {
                }
            }
        }
    }
}
