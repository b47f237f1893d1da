namespace ALVORIA.KDTeleWrapper
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// True for a null reference, such as an event with no subscribers or a missing handler.
        /// </summary>
        public static bool IsNull(this object value)
        {
            return value == null;
        }
    }
}
