namespace SensitivityTest.ViewModel
{
    /// <summary>
    /// An attenuation step in dB in a selection list.
    /// </summary>
    public class AttenuationStepItem
    {
        public decimal Step { get; }

        public AttenuationStepItem(decimal value)
        {
            Step = value;
        }

        public override string ToString()
        {
            return string.Format("{0} dB", Step);
        }
    }
}
