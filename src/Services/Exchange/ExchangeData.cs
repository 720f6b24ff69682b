namespace ElvoNex.Services.Exchange
{
    /// <summary>
    /// The JSON blob exchanged through the storage; Data holds the payload of the given Type as
    /// JSON text.
    /// </summary>
    public class ExchangeData
    {
        public string Id { get; set; }

        public string Type { get; set; }

        public string Version { get; set; }

        public string Data { get; set; }
    }
}
