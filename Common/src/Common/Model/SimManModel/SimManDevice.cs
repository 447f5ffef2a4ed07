using Common.Model.LleapModel;

namespace Common.Model.SimManModel
{
    /// <summary>
    /// A device on the simulator side, fed by the USB device with the same id. The devices are built
    /// once, so Init binds one again to the variables of the current connection after a reconnect.
    /// </summary>
    public abstract class SimManDevice
    {
        public abstract void Init(ManikinCom maniCom);
    }
}
