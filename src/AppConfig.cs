namespace H
{
    public class AppConfig
    {
        /// <summary>
        /// Set when a board lays itself out.
        /// </summary>
        public static bool BoardLaidOut;
    }
}
