namespace sessioninterfaces
{
    /// <summary>
    /// Texts of the exceptions and trace messages raised by the filters and the directory copier.
    /// </summary>
    internal static class LanguageStorage
    {
        /// <summary>
        /// ReflectiveFilter cannot create its results collection.
        /// </summary>
        public static string The_collection_type_must_have_a_default_constructor
        {
            get
            {
                return "The collection type must have a public default constructor.";
            }
        }

        public static string The_collection_given_is_null
        {
            get
            {
                return "The collection given is null.";
            }
        }

        /// <summary>
        /// {0} is the exception text.
        /// </summary>
        public static string You_do_not_have_access_to_one_of_the_directories
        {
            get
            {
                return "You do not have access to one of the directories: {0}";
            }
        }

        /// <summary>
        /// {0} is the directory, {1} the exception text.
        /// </summary>
        public static string Cannot_Delete_Dest_Directory
        {
            get
            {
                return "Cannot delete the directory {0}: {1}";
            }
        }
    }
}
