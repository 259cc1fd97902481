/*
 * Declares product access: enumerating every Product, and adding one with no argument or result.
 */
namespace Braroren.Selneren.Bll
{
    using System.Collections.Generic;

    public interface IContext
    {
        IEnumerable<Product> GetAllProducts();

        void AddProduct();
    }
}
