namespace Cards
{
    /// <summary>
    /// Image files of the card icons.
    /// </summary>
    public static class StyleKit
    {
        public static class Icons
        {
            public const string Alert = "alert.png";
            public const string Resume = "resume.png";
            public const string Completed = "completed.png";
            public const string Report = "report.png";
        }
    }
}
