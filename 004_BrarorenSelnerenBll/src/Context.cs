/*
 * Serves a product list that is static and shared by every Context instance. It is seeded with
 * three products, AddProduct appends to the same list, and GetAllProducts returns the live list,
 * not a copy.
 */
namespace Braroren.Selneren.Bll
{
    using System.Collections.Generic;

    public class Context : IContext
    {
        private static readonly List<Product> _products = new List<Product> { new Product($"This is a first product"), new Product($"This is another product"), new Product($"This is another product again") };

        public IEnumerable<Product> GetAllProducts()
        {
            return _products;
        }

        public void AddProduct()
        {
            _products.Add(new Product("Newly created product"));
        }
    }
}
