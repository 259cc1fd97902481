/*
 * Holds the UI culture name as a plain string, kept in a private backing field.
 */
namespace Braroren.Selneren.Common.DTOs
{
    public class ApplicationLanguage
    {
        private string _uiCulture;

        public string UiCulture
        {
            get { return _uiCulture; }
            set { _uiCulture = value; }
        }        
    }
}
