/*
 * Keeps a running mean of the values added within [minimum, maximum], drops values outside that
 * range, and reports the default until one value has been accepted.
 */
namespace ElneTia
{
	public class AverageAccumulator
	{
		private readonly double _default;
		private readonly double _maximum;
		private readonly double _minimum;
		private double _value;
		private int _weight;

		public AverageAccumulator(double @default = 0d, double minimum = double.MinValue, double maximum = double.MaxValue)
		{
			this._default = @default;
			this._maximum = maximum;
			this._minimum = minimum;
		}

		public void Add(double value)
		{
			if (value < this._minimum || value > this._maximum)
			{
				// do not add if out of range
				return;
			}

			// Rebuilds the sum from the old mean and count, then divides by the new count: after
			// adding 2 the mean is 2, and adding 4 gives (1*2+4)/2 = 3.
			var addend = (this._weight * this._value) + value;
			this._weight++;
			this._value = addend / this._weight;
		}

		public double Value => this._weight == 0 ? this._default : this._value;
	}
}
