namespace CapPerformer.Other
{
    public class Enums
    {
        /// <summary>
        /// Możliwe poziomy ważności wiadomości tekstowej.
        /// </summary>
        public enum StatusLevels
        {
            /// <summary>
            /// Declaration order fixes the values: Normal is 0, Info is 4.
            /// </summary>
            Normal,
            OK,
            Warning,
            Error,
            Info
        }
    }
}
