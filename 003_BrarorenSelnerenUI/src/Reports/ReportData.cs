/*
 * Base for report models; HtmlReport fills the string properties of Translations from the text
 * provider by property name.
 */
namespace Braroren.Selneren.UI.Reports
{
    public abstract class ReportData<T>
    {
        public T Translations { get; set; }
    }
}
