// Stand-in for the broker of the Ixvera.IFace.Datetime module. DateTime is a plain value with no
// proxies or stubs, so this broker has nothing to make.
namespace Ixvera.IFace.Datetime
{
    public class InterfaceBroker
    {
    }
}
