using Common.Model.LleapModel;
using LaerdalSimulatorAPI;

namespace Common.Model.SimManModel
{
    /// <summary>
    /// A tracker on the simulator side, named by its prefix: Tracker writes its readings, and the
    /// prefix's MinToolSize and MaxToolSize variables give the tool size range for the USB tracker.
    /// </summary>
    public class SmTrackerDevice : SimManDevice
    {
        private string prefix;
        private Tracker tracker;
        private IUserDefinedVariableDouble minToolSize;
        private IUserDefinedVariableDouble maxToolSize;

        public SmTrackerDevice(ManikinCom maniCom, string prefix)
        {
            this.prefix = prefix;
            Init(maniCom);
        }

        public override void Init(ManikinCom maniCom)
        {
            IManikin manikin = maniCom.GetManikin();
            tracker = new Tracker(manikin, prefix);
            minToolSize = null;
            maxToolSize = null;
            foreach (IUserDefinedVariable v in manikin.GetUserDefinedVariables())
            {
                if (v.Name == LLEAPComConstants.minToolSizeName(prefix))
                    minToolSize = v as IUserDefinedVariableDouble;

                if (v.Name == LLEAPComConstants.maxToolSizeName(prefix))
                    maxToolSize = v as IUserDefinedVariableDouble;
            }
        }

        public void updateTrackerData(double insertDepth, double roll, double diameter, bool isIn, bool isEmpty)
        {
            tracker.updateTrackerToolData(insertDepth, roll, diameter, isIn, isEmpty);
        }

        /// <summary>
        /// False when the simulator has no tool size range for this tracker.
        /// </summary>
        public bool getToolSizeRange(out double min, out double max)
        {
            min = minToolSize == null ? 0 : minToolSize.Value;
            max = maxToolSize == null ? 0 : maxToolSize.Value;
            return minToolSize != null && maxToolSize != null;
        }
    }
}
