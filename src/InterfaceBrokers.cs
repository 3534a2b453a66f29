/*
 * Bundles a datetime broker and a logmonitor broker into one object that satisfies both broker
 * interfaces, so a single instance serves both interface names the connector registers.
 */
namespace Ixvera.IFace.Logmonitor
{
    public class InterfaceBrokers : IInterfaceBrokers, Ixvera.IFace.Datetime.IInterfaceBrokers
    {
        public InterfaceBrokers()
        {
            Datetime = new Ixvera.IFace.Datetime.InterfaceBroker();
            Logmonitor = new InterfaceBroker();
        }
        
        public Ixvera.IFace.Datetime.InterfaceBroker Datetime { get; }
        
        public InterfaceBroker Logmonitor { get; }
    }
}
