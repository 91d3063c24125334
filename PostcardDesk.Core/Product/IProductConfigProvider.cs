/*
 * Supplies the ProductConfig through a single synchronous Get call.
 */
namespace PostcardDesk.Core.Product;

public interface IProductConfigProvider
{
    ProductConfig Get();
}
