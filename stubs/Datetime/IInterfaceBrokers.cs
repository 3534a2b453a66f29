// Stand-in for the broker interface of the Ixvera.IFace.Datetime module.
namespace Ixvera.IFace.Datetime
{
    public interface IInterfaceBrokers
    {
        InterfaceBroker Datetime
        {
            get;
        }
    }
}
