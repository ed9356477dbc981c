/*
 * Keeps a process-wide static Hashtable of icons keyed by arbitrary objects, shared by every
 * caller.
 */
namespace sessioninterfaces
{
    using System.Collections;

    public class ImagesLibrary
    {
        public static Hashtable icons = new Hashtable();

        /// <summary>
        /// Hashtable.Add throws if the key is already present, so check ContainsKey before adding.
        /// </summary>
        public static void Add(object key, object value)
        {
            icons.Add(key, value);
        }

        public static bool ContainsKey(object key)
        {
            return icons.ContainsKey(key);
        }

        /// <summary>
        /// Returns null for an unknown key instead of throwing.
        /// </summary>
        public static object GetValue(object key)
        {
            if (!icons.ContainsKey(key))
            {
                return null;
            }
            return icons[key];
        }
    }
}
