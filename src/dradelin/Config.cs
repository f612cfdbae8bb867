namespace dradelin
{
    /**
	 *	Global configuration constants for the xlDev package.
	 * */
    public class Config
    {
        public const string defaultName = "xlDev";
        /// <summary>
        /// Ends in a slash so menu paths can append a submenu name directly.
        /// </summary>
        public const string defaultComponentMenuRoot = "xlDev/";
    }
}
