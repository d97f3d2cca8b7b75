using System.Diagnostics.CodeAnalysis;
using Talralor.Bluetooth.DirectTestMode;
using SensitivityTest.ViewModel;

namespace SensitivityTest.Model
{
    /// <summary>
    /// Immutable description of one test step. Every property is get-only and set once by the
    /// constructor, so an instance can be shared with progress updates without changing.
    /// </summary>
    public class TestSetup
    {
        /// <summary>
        /// Gets the direction.
        /// </summary>
        /// <value>The direction.</value>
        public Direction Direction { get; }

        /// <summary>
        /// Gets the channel.
        /// </summary>
        /// <value>The channel.</value>
        public int Channel { get; }

        /// <summary>
        /// Gets the length.
        /// </summary>
        /// <value>The length.</value>
        public int Length { get; }

        /// <summary>
        /// Gets the pattern.
        /// </summary>
        /// <value>The pattern.</value>
        public BitPattern Pattern { get; }

        /// <summary>
        /// Gets the phy.
        /// </summary>
        /// <value>The phy.</value>
        public Phy Phy { get; }

        /// <summary>
        /// Gets the attenuation.
        /// </summary>
        /// <value>The attenuation.</value>
        public decimal Attenuation { get; }

        /// <summary>
        /// Gets the duration.
        /// </summary>
        /// <value>The duration.</value>
        public int Duration { get; }

        public TestSetup(Direction direction, int channel, int length, BitPattern pattern, Phy phy, decimal attenuation, int duration)
        {
            Direction = direction;
            Channel = channel;
            Length = length;
            Pattern = pattern;
            Phy = phy;
            Attenuation = attenuation;
            Duration = duration;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        [SuppressMessage("Globalization", "CA1305:Specify IFormatProvider", Justification = "<Pending>")]
        public override string ToString()
        {
            // No format provider is passed, so Attenuation follows the current culture: 10.5
            // prints as "att=10.5 dB", or "att=10,5 dB" where comma is the decimal separator.
            // Pattern and Phy go through Utility.GetText, not their enum names.
            return string.Format("Ch={0}, len={1}, pattern={2}, PHY={3}, att={4} dB", Channel, Length, Utility.GetText(Pattern), Utility.GetText(Phy), Attenuation);
        }
    }
}
