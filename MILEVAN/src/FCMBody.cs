namespace MILEVAN
{
    /// <summary>
    /// Push message body; its property names are the JSON keys.
    /// </summary>
    public class FCMBody
    {
        public string[] registration_ids { get; set; }
        public FCMNotification notification { get; set; }
        public FCMData data { get; set; }
    }

    public class FCMData
    {
        public string key1 { get; set; }
        public string key2 { get; set; }
        public string key3 { get; set; }
        public string key4 { get; set; }
    }
}
