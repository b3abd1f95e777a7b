namespace NorlaTro.PACustomControls.DSList
{
	/// <summary>
	/// The radios that share one power source (one physical card).
	/// </summary>
	public class ComboCard
	{
		public byte CardPowerSource;
	}
}
