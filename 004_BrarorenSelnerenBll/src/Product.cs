/*
 * Each new Product takes the next number from a static counter, and Reference pads that number to
 * three digits, so Id 7 becomes "REF-007".
 */
namespace Braroren.Selneren.Bll
{
    public class Product
    {
        private static int _id;

        public Product(string description)
        {
            Id = ++_id;
            Reference = $"REF-{Id:D3}";
            Description = description;
        }

        public int Id { get; private set; }

        public string Reference { get; private set; }

        public string Description { get; private set; }
    }
}
