/*
 * Borderless PDF table cells; the image form also centres its image both ways and pads 13 points
 * above it.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Braroren.Selneren.UI.Helpers
{
    public class TestPointCell : PdfPCell
    {
      

        public TestPointCell() : base()
        {
            base.Border = 0;
        }

        public TestPointCell(Image img) : base(img)
        {
            base.Border = 0;
            base.VerticalAlignment = Element.ALIGN_CENTER;
            base.HorizontalAlignment = Element.ALIGN_CENTER;
            base.PaddingTop = 13;
        }
    }
}
