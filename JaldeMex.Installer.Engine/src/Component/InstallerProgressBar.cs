/*
 * Tracks a progress bar's range and position and derives a whole-number percentage, reporting to
 * the caller whether that percentage changed.
 */
using System;

namespace JaldeMex.Installer.Engine.Component
{
    public class InstallerProgressBar
    {
        public int Progress { get; private set; }
        public int Minimum { get; private set; }
        public int Maximum { get; private set; }
        public int Value { get; private set; }
        public int Step { get => 0; }
        public void PBM_SETRANGE32(int minimum, int maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public bool PBM_SETPOS(int value)
        {
            int progressPre = Progress;
            if (value > Maximum)
            {
                value = Maximum;
            }

            Value = value;

            if (Maximum != 0)
            {
                // Integer percent of Maximum, truncated: value 37 with Maximum 200 gives 3700 /
                // 200 = 18; because larger values were clamped to Maximum above, the result tops
                // out at 100.
                Progress = (int)((uint)(value * 100) / Maximum);
            }
            else
            {
                Progress = 0;
            }
            return progressPre != Progress;
        }
    }
}
