/*
 * Carries a single string result that starts empty rather than null.
 */
namespace QuasaRio.Utility.CommonModels
{
    public class CompletedResult
    {
        public string Result { get; set; } = string.Empty;
    }
}
