// Stand-in for the operating-state flags of Simpati's kernel wrapper
// (ObriRa.ES.Wrapper.SimKernel99_409A). The bits stay clear of those the driver itself sets in the
// operating state (2 running, 4 and 8 cleared by ConfirmErrors).
namespace ObriRa.ES.Wrapper.SimKernel99_409A
{
    public class SimCommV1
    {
        public enum SimOCStatusMessage : ushort
        {
            eControllerInitialized = 0x0100,
            eControllerOffline = 0x0200
        }
    }
}
