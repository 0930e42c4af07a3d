namespace GenericCommon
{
    /// <summary>
    /// Enumerations shared with the driver; their values pass to and from it as short.
    /// </summary>
    public class G_Enums
    {
        /// <summary>
        /// The programming interface a driver talks through, as the driver numbers it.
        /// </summary>
        public enum interface_type : short
        {
        }
    }
}
