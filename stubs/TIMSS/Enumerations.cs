// Stand-in for the ERP API: the namespaces that its collections belong to.
namespace TIMSS.Enumerations
{
    public enum NamespaceEnum
    {
        Customer,
        ShoppingCart
    }
}
