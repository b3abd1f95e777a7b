/**
 * This class represents a single power profile 
 * This is where we store the components of the profile, such a IsWLANON, IsGPSON etc
 * 
 */
namespace NorlaTro
{
	public class PowerProfile
	{
		public string Name;
		public bool IsDefault;
		public bool CustomProfile;
		public double consumption;
		public bool IsWLANOn = true;
		public bool IsWWANOn = true;
		public bool IsWPANOn = true;
		public bool IsGPSOn = true;

		public bool IsAeroOn = true;
		public PowerSchemeEnum PowerScheme = PowerSchemeEnum.HPOptimized;
		public bool IsALSOn = true;
	}

	#region Enumerations
	public enum PowerSchemeEnum
	{
		MaxBattery,
		HPOptimized,
		MaxPerformance
	}
	#endregion Enumerations
}
