/*
 * Gives named static accessors for user-interface text, status icons and one registry-key string.
 * Each getter forwards to a StringResources or DialogResources method on every read and stores
 * nothing. Callers depend on these names, so remapping a property to a different ResourceText or
 * ResourceImage method changes what every caller shows.
 */
namespace sessioninterfaces
{
    using System.Drawing;

    public class ResourcesEx
    {
        /// <summary>
        /// The text properties each map to one fixed StringResources.ResourceText method.
        /// </summary>
        public static string MessageBoxCaption
        {
            get
            {
                return StringResources.ResourceText13();
            }
        }

        public static string CannotOpenDialogMessage
        {
            get
            {
                return StringResources.ResourceText02();
            }
        }

        public static string CannotRunCommandMessage
        {
            get
            {
                return StringResources.ResourceText03();
            }
        }

        public static string SessionLabel
        {
            get
            {
                return StringResources.ResourceText16();
            }
        }

        public static string SuccessStatus
        {
            get
            {
                return StringResources.ResourceText24();
            }
        }

        public static string ErrorStatus
        {
            get
            {
                return StringResources.ResourceText09();
            }
        }

        public static string WarningStatus
        {
            get
            {
                return StringResources.ResourceText26();
            }
        }

        public static string DatesNotFall
        {
            get
            {
                return StringResources.ResourceText05();
            }
        }

        /// <summary>
        /// Success, Error and Warning each return whatever bitmap the matching ResourceImage method
        /// returns. Nothing is held here between reads.
        /// </summary>
        public static Bitmap Success
        {
            get
            {
                return StringResources.ResourceImage03();
            }
        }

        public static Bitmap Error
        {
            get
            {
                return StringResources.ResourceImage01();
            }
        }

        public static Bitmap Warning
        {
            get
            {
                return StringResources.ResourceImage04();
            }
        }

        /// <summary>
        /// Unlike the other properties, this value comes from DialogResources.GetDialogText, not
        /// StringResources.
        /// </summary>
        public static string EMCInstallationDateRegKey
        {
            get
            {
                return DialogResources.GetDialogText();
            }
        }
    }
}
