/*
 * Three public double fields for high, low and pulse values, each starting at zero.
 */
using System;

namespace NativeAdapter
{
    public class BloodPressureArgs
    {
        public Double HighValue = 0.0;
        public Double LowValue = 0.0;
        public Double PulseValue = 0.0;
    }
}
