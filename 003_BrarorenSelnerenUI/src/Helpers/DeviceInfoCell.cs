/*
 * A PDF table cell that starts with 10 units of left and right padding.
 */
using iTextSharp.text.pdf;

namespace Braroren.Selneren.UI.Helpers
{
    public class DeviceInfoCell : PdfPCell
    {
        public DeviceInfoCell() : base()
        {
            PaddingLeft = 10;
            PaddingRight = 10;
        }
    }
}
