/*
 * Holds a single time value as a plain string, with no parsing or validation.
 */
namespace CAMV2.Core
{
    public class ComputerData
    {
        private string mTime;

        public string Time
        {
            get { return mTime; }
            set { mTime = value; }
        }
    }
}
