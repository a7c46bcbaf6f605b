/*
 * A set point with its limits and step.
 */
namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECRange
    {
        public double min { get; set; }
        public double max { get; set; }
        public double value { get; set; }
        public double step { get; set; }

        public override string ToString()
        {
            return string.Format("{0} ({1}-{2} step {3})", value, min, max, step);
        }
    }
}
