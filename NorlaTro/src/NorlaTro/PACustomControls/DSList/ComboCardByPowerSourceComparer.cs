using System.Collections.Generic;

namespace NorlaTro.PACustomControls.DSList
{
	/// <summary>
	/// Comparison class optimized for this dataset, it compares the PowerSource column names, without
	/// digging in the row-values like the DataSetManager::ColumnComparer, or DataSetManager::ColumnUIComparer
	/// which is quite slow.
	/// </summary>
	public class ComboCardByPowerSourceComparer : IEqualityComparer<ComboCard>
	{
		public bool Equals(ComboCard x, ComboCard y)
		{
			return (x.CardPowerSource == y.CardPowerSource);
		}


		public int GetHashCode(ComboCard x)
		{
			// A constant hash puts every item in one bucket; lookups become linear but stay
			// consistent with Equals.
			return 0;
		}
	}
}
