/*
 * Enumerates API versions and the deployment stages a client may target.
 */
namespace BELREDOR.Net.Http
{
    public enum APILevel
    {
        V1,
        V2
    }

    public enum APIState
    {
        Local,
        Development,
        Test,
        ABTest,
        Product
    }
}
