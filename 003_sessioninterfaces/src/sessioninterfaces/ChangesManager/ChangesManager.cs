using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using EllaVanLib;
using sessioninterfaces;
using sessioninterfaces.Filter;

namespace sessioninterfaces.ChangesManager
{
    /// <summary>
    /// Class provides methods of saving/reading changes to/from the external file
    /// and getting available changes list 
    /// </summary>
    public class ChangesManager
    {
        /// <summary>
        /// extension of changes file for products which use *.changes files
        /// </summary>
        public const string DefaultExtension = ".changes";

        /// <summary>
        /// changes files extension of products which use an extension 
        /// different from the default one
        /// </summary>
        public readonly string CustomExtension;
        
        /// <summary>
        /// path to the dump folder 
        /// (it is passed in the constructor, as changes files may be stored in different
        /// locations)
        /// </summary>
        private string m_pathToDump = String.Empty;

        /// <summary>
        /// identifies the product 
        /// </summary>
        private eSessionProvider m_product_code;

        /// <summary>
        /// main constructor of the Changes Manager
        /// </summary>
        /// <param name="pathtodump">path to the dump folder</param>
        /// <param name="product_code">product session provider code</param>
        /// <param name="custom_extention">changes file extention</param>
        public ChangesManager(string pathtodump, eSessionProvider product_code, string custom_extention)
        {
            m_pathToDump = pathtodump;
            m_product_code = product_code;
            CustomExtension = custom_extention;

        }
        /// <summary>
        /// seializes changes to the external *.changes file
        /// </summary>
        /// <typeparam name="T">type of serialized object</typeparam>
        /// <param name="changes">object of type T to serialize</param>
        /// <param name="dump_name">name of the dump file the changes are compared to</param>
        public void SaveChanges<T>(T changes, string dump_name)
        {
            // The file name is the dump name plus CustomExtension, not DefaultExtension. For
            // example, dump "d1" and CustomExtension ".changes" give "<dump folder>\d1.changes". A
            // null CustomExtension adds nothing to the name.
            string path_to_file = Path.Combine(m_pathToDump, dump_name + CustomExtension);
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter =
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            // FileMode.Create truncates an existing changes file for the same dump, so each save
            // replaces the previous one.
            using (FileStream f = new FileStream(path_to_file, FileMode.Create))
            {
                formatter.Serialize(f, changes);
                f.Flush();
                f.Close();
            }
        }

        /// <summary>
        /// reads changes from the external *.changes file
        /// </summary>
        /// <typeparam name="T">type of serialized object</typeparam>
        /// <param name="dump_name">name of the dump file the changes are compared to</param>
        /// <returns>typed object containing changes file data</returns>
        public T ReadChanges<T>(string dump_name)
        {
            // Every read or cast failure below is caught and leaves serialized_object null. A
            // missing, unreadable or wrong-typed file therefore gives the caller null instead of
            // an exception.
            string path_to_file = string.Empty;
            
            object serialized_object = null;
            
            try
            {
                path_to_file = Path.Combine(m_pathToDump, dump_name + CustomExtension);
                // A missing file returns default(T) before any stream is opened.
                if (!File.Exists(path_to_file))
                    return default(T);

                // The file is opened read-only. The finally block closes it even when
                // deserialization throws.
                FileStream f = new FileStream(path_to_file, FileMode.Open, FileAccess.Read);
                try
                {
                    try
                    {
                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter =
                            new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                        // A file holding a different type fails this cast and falls into the
                        // catch, so the result stays null.
                        serialized_object = (T)formatter.Deserialize(f);
                    }
                    catch
                    { 
                    }
                }
                finally
                {
                    f.Close();
                }
            }
            catch
            { 
            }
            return (T)serialized_object;
        }

        /// <summary>
        /// gets some range of Changes files from values array
        /// </summary>
        /// <param name="m_list">date times list</param>
        /// <param name="date1">starting date value</param>
        /// <param name="date2">ending date value</param>
        /// <returns>list of DateTime values between specified boundaries</returns>
        public List<DateTime> GetfromDatetoDateChanges(List<DateTime> m_list,DateTime date1,DateTime date2)
        {
            List<DateTime> res_list = new List<DateTime>();
            // Both bounds are inclusive and the input order is kept. If date1 is later than date2,
            // the result is empty. A null list throws from the foreach.
            foreach(DateTime dt in m_list)
            {
                try
                {
                    if((dt >= date1)&&(dt <= date2))
                        res_list.Add(dt);
                }
                catch(Exception)
                { 
                }
            }            
            return res_list;
        }

        /// <summary>
        /// gets a list of changes files
        /// </summary>
        /// <param name="pathToDump">path to the dump folder</param>
        /// <param name="prod_ext">product specific extension</param>
        /// <returns>historical changes list</returns>
        public List<DateTime> GetAvailableChanges(string pathToDump, string prod_ext)
        {
            List<DateTime> datelist = new List<DateTime>();
            // This searches the folder passed in, not m_pathToDump. The pattern is "*" plus the
            // product extension plus CustomExtension; for example, ".abc" and ".changes" give
            // "*.abc.changes".
            string[] files = Directory.GetFiles(pathToDump, "*" + GetChangesFileFullExt(prod_ext));
            foreach(string s in files)
            {
                try
                {
                    // Files whose names AD_Utils.ParseDateTime cannot read, whether it throws or
                    // returns DateTime.MinValue, are left out of the list.
                    DateTime dt = AD_Utils.ParseDateTime(Path.GetFileName(s),GetChangesFileFullExt(prod_ext));
                    if (dt != DateTime.MinValue) datelist.Add(dt);
                }
                catch (Exception)
                {
                }
            }
            return datelist;
        }

        /// <summary>
        /// constructs changes file extension based on the product extension and
        /// the custom changes file extension
        /// </summary>
        /// <param name="extension">product specific changes file extension</param>
        /// <returns>full changes file extension</returns>
        public string GetChangesFileFullExt(string extension)
        {
            return extension + CustomExtension;
        }

        /// <summary>
        /// constructs changes file name
        /// </summary>
        /// <param name="dt">date time acquired from the dump file name</param>
        /// <param name="extension">changes file extention</param>
        /// <returns>changes file name</returns>
        public string ConstructChangesFileName(DateTime dt,string extension)
        {
            // The extension follows an underscore and CustomExtension is not appended here.
            // Callers add it themselves if they need it.
            return AD_Utils.ConstructFileName(dt) + "_" + extension;
        }
    }
}
