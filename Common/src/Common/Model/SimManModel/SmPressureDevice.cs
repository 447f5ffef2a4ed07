using Common.Model.LleapModel;

namespace Common.Model.SimManModel
{
    /// <summary>
    /// The pressure device on the simulator side; PressureDevice writes the balloon pressure.
    /// </summary>
    public class SmPressureDevice : SimManDevice
    {
        private PressureDevice pressureDevice;

        public SmPressureDevice(ManikinCom maniCom)
        {
            Init(maniCom);
        }

        public override void Init(ManikinCom maniCom)
        {
            pressureDevice = new PressureDevice(maniCom.GetManikin());
        }

        public void updatePressureData(double pressure)
        {
            pressureDevice.updatePressureData(pressure);
        }
    }
}
