/*
 * Defines eight two-letter upper-case culture codes as const strings, compiled into callers; they
 * are plain text, not culture names such as "en-US".
 */
namespace Braroren.Selneren.Common.ConstantsProperties
{
    /// <summary>
    /// Cultures
    /// </summary>
    public static class Culture
    {
        public const string EN = "EN";
        public const string FR = "FR";
        public const string PR = "PR";
        public const string DE = "DE";
        public const string ES = "ES";
        public const string ZH = "ZH";
        public const string PL = "PL";
        public const string IT = "IT";
    }
}
