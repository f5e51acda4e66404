namespace Telnenex.SailCraft.Utils
{
    /// <summary>
    /// The result of one TranslateUtils request.
    /// </summary>
    public class TranslateData
    {
        public bool IsSuccess;
        public string TranslatedText;
        public string DetectedSourceLanguage;
    }
}
