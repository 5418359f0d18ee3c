namespace Common.Dtos
{
    /// <summary>
    /// Holds two free-text scope fields and nothing else; no checks are made on either value.
    /// </summary>
    public class WebsiteInformationDto
    {
        /// <summary>
        ///     Can be used to set some additional information about scope like Gazetta in periodicum
        /// </summary>
        public string AdditionalAttribute1 { get; set; }

        /// <summary>
        ///     Can be used to set some additional information about scope like Kapsel/Verschluss/Bierdeckel
        /// </summary>
        public string AdditionalAttribute2 { get; set; }
    }
}
