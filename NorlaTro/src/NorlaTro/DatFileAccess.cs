using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;

using DatFile;
using PAProgramAccess;

namespace NorlaTro
{
	/// <summary>
	/// The class encapsulating all the accesses to the dat file.
	/// </summary>
	public class DatFileAccess
	{
		#region Constructors
		public DatFileAccess()
		{
			// Takes the loader's data at construction, so data loaded later is not seen by this
			// instance.
			_powerAssistantData = DatFileLoader.DatFile;
		}
		#endregion Constructors

		#region Attributes
		/// <summary>
		/// Static, so once any instance has logged an error, later non-throwing errors from every
		/// instance are suppressed.
		/// </summary>
		private static bool errorLogged;
		private DatFile.PowerAssistantData _powerAssistantData;
		#endregion Attributes

		#region Methods
		#region Private
		/// <summary>
		/// throwException true always logs and throws; false logs only the first error per process;
		/// null always logs and never throws.
		/// </summary>
		private void LogError(bool? throwException, string formatString, params object[] args)
		{
			// A null throwException bypasses the once-only suppression because it is neither true
			// nor false.
			if (errorLogged && throwException == false)
			{
				// Logging of each dat file related error only once
				// but don't repeat the thrown exceptions because they needs to be thrown till the app stops
				return;
			}
			string message = String.Format(formatString, args);
			SyreZa.Logger.WriteError(message);
			errorLogged = true;

			if (throwException == true)
			{
				throw new IncompleteDatFileException(message);
			}
		}

		/// <summary>
		/// Returns the <code>SystemData</code> element of the DatFile if any matches the
		/// the System Id of the current system.
		/// </summary>
		/// <param name="throwException">If a matching <code>SystemData</code> is not found
		/// an <code>IncompleteDatFileException</code> will be thrown when this is set</param>
		/// <returns>The <code>SystemData</code> element that matches the system id</returns>
		private SystemData GetCurrentSystem(bool throwException)
		{
			// An empty or null id matches no system and falls through to the default without
			// logging.
			string currentSystemId = App.hardwareLayer._systemID.Get();

			if (_powerAssistantData.System == null)
			{
				LogError(throwException, "No Systems defined in dat file.");
				return null;
			}
			
			// go through each SystemData in the dat file, and see which one has the matching system id
			foreach (var systemData in _powerAssistantData.System)
			{
				// Items holds mixed content, so only the string items are the system ids
				var ids = (systemData.Items ?? new object[0]).Where(item => item is string).Select(item => item as string);
				if (ids.Contains(currentSystemId))
				{
					return systemData;
				}
			}

			// If no matching SystemData is in the data file, use default one

			// Log a message that no matching data exist, but don't throw excetpion
			// if no system id is known
			// if a system id is known, and still doesn't exist log and exception or continue according to throwException
			if (!String.IsNullOrEmpty(currentSystemId))
			{
				LogError(throwException, "Current system id (\"{0}\") not found in the dat file.", currentSystemId);
			}
			// Fallback to the first system; throws IndexOutOfRange if the System array is empty.
			return _powerAssistantData.System[0];
		}

		/// <summary>
		/// Returns the OperatingSystem element of the DatFile if any matches the
		/// current os and the current system.
		/// </summary>
		/// <param name="throwException">If a matching <code>OperatingSystem</code> is not found
		/// an <code>IncompleteDatFileException</code> will be thrown when this is set</param>
		/// <returns>The <code>OperatingSystem</code> element that matches the current system and OS</returns>
		private DatFile.OperatingSystem GetCurrentOS(bool throwException)
		{
			// The OS bitness, so a 32-bit process on a 64-bit OS reports 64.
			int processorVersion = Environment.Is64BitOperatingSystem ? 64 : 32;              // Size of the operating system (32-bit or 64-bit) used in CPU id
			string version = Environment.OSVersion.Version.Major + "." + Environment.OSVersion.Version.Minor;             // operating system id ex. 6.1
			// MajorRevision and MinorRevision are the upper and lower 16 bits of Revision; for
			// service pack 1 this gives "1.0".
			string servicePack = Environment.OSVersion.Version.MajorRevision + "." + Environment.OSVersion.Version.MinorRevision;      // id of the current SP ex. 1.0

			// With throwException set, a missing system throws here before the null check below.
			var currentSystem = GetCurrentSystem(throwException);
			if (currentSystem == null || currentSystem.Items == null)
			{
				LogError(throwException, "No OS definitions for System={0}", App.hardwareLayer._systemID.Get());
				return null;
			}

			var osDefs = currentSystem.Items.Where(item => item is DatFile.OperatingSystem).Select(item => item as DatFile.OperatingSystem);
			foreach (var currentOS in osDefs)
			{
				if (currentOS.processorVersion == processorVersion
					&& currentOS.version == version
					&& currentOS.servicePack == servicePack)
				{
					return currentOS;
				}
			}
			// If no matching OS is in the data file, use default one

			// Log a message that no matching data exist,
			// and throw an exception or continue according to throwException
			LogError(throwException, "Current OS (processorVersion={0}, version={1}, servicePack={2}) not found in the dat file.",
					processorVersion, version, servicePack);
			// Null when the system has no OperatingSystem items.
			return osDefs.FirstOrDefault();
		}

		/// <summary>
		/// Returns the OperatingSystem element of the DatFile if any matches the
		/// current os and the current system.
		/// </summary>
		/// <returns>The <code>OperatingSystem</code> element that matches the current system and OS</returns>
		public DatFile.OperatingSystem GetCurrentOS()
		{
			return GetCurrentOS(false);
		}
		#endregion Private

		#region Public
		public DatFile.PowerUsage GetPowerUsage(DatFile.PlanName powerPlan, DatFile.PowerSourceName powerSource,
												bool throwOnSystemIdNotFound, bool throwOnPowerUsageNotFound)
		{
			// get the current OS os the current system
			var currentOS = GetCurrentOS(throwOnSystemIdNotFound);
			// A missing OS or an absent PowerUsage list is reported under the power-usage flag,
			// not the system flag.
			if (currentOS == null || currentOS.PowerUsage == null)
			{
				LogError(throwOnPowerUsageNotFound, "No PowerUsages in dat file for current OS");
				return null;
			}

			// go through the power usages and find the one that matches the power plan and power source
			foreach (var pu in currentOS.PowerUsage)
			{
				if (pu.planName == powerPlan
					&& pu.powerSource == powerSource)
				{
					return pu;
				}
			}
			// If there is no matching power usage return the first one
			// Whether it will throw exception or not depends of whether throwOnPowerUsageNotFound is set or not set
			LogError(throwOnPowerUsageNotFound, "PowerUsage not found in the dat file (powerPlan={0}, powerSource={1}).",
						powerPlan, powerSource);
			// Fallback to the first usage; throws IndexOutOfRange on an empty array.
			return currentOS.PowerUsage[0];
		}

		/// <summary>
		/// Returns the power usage from the dat file according to the telemetry consumption per device and
		/// the hardcoded "always on" consumption for the devices.
		/// </summary>
		/// <param name="powerPlan">Specifies whether to retrieve the AC, DC or Economy power usages</param>
		/// <param name="powerSource">The power source for which the power usage will be retrieved</param>
		/// <returns>The power usage that matches the input criteria</returns>
		public PowerUsage GetPowerUsage(PlanName powerPlan, PowerSourceName powerSource)
		{
			return GetPowerUsage(powerPlan, powerSource, false, false);
		}

		/// <summary>
		/// This method checks CSV file and dat file for compatibility. Doesn not need any privileges.
		/// </summary>
		/// <param name="usage">It is the power usage dat file object</param>
		/// <param name="devices">From CSV file, deviceIDs of currently connected devices</param>
		/// <returns>Returns array of cards useful for Power Usage</returns>
		public Card[] GetCardsFromDevices(DatFile.PowerUsage usage, string[] devices)
		{
			//If no card from dat file, then no need to proceed, return null
			if (usage.Card == null)
			{
				// Null, not an empty array, when the usage defines no cards; callers must check
				// for both.
				return null;
			}

			// From the cards that define a power usage, get the ones that have at least
			// one radio with a deviceId that is in the active devices list
			var cards = usage.Card.Where(card => card.Radio.Any(radio => devices.Contains(radio.deviceId)));
			return cards.ToArray();
		}

		public static double GetIdlePowerUsage(DatFile.Card card, string[] enabledDevices)
		{
			// Device ids of this card's radios that are also enabled, e.g. radios {A,B,C} with
			// enabled {B,X} gives {B}.
			var cardDeviceIds = card.Radio.Select(radio => radio.deviceId);
			var targetIds = cardDeviceIds.Intersect(enabledDevices);

			// The match is on deviceNumber, while the enabled list holds deviceId; the set of
			// radio numbers must equal one CardPowerUsage's Radio set.
			var target = card.Radio.Where(radio => targetIds.Contains(radio.deviceId)).Select(radio => radio.deviceNumber);
			CardPowerUsage power = card.CardPowerUsage.FirstOrDefault(i => DatFileLoader.SameElements(i.Radio, target));
			// Raised whenever a combination is missing; EnsureDevicesExist is meant to guarantee
			// coverage beforehand.
			if (power == null)
				throw new Exception("Could not match a CardPowerUsage");
			return power.idle;
		}

		/// <summary>
		/// Returns the total idle consumption for a power usage
		/// </summary>
		/// <param name="pu"> Power Usage </param>
		/// <param name="enabledDevices">The DeviceIds for the devices, that will have connectivity when the system never goes to sleep</param>
		/// <param name="isAeroOn">Whether Aero is on or off</param>
		/// <returns>The idle consumption power that matches the input criteria</returns>
		public double SumIdleForPowerUsage(PowerUsage pu, string[] enabledDevices, bool isAeroOn)
		{
			// A null usage adds nothing, so the total is 0 rather than an exception.
			if (pu == null)
				return 0;
			double sum = pu.idleConsumption;

			if (pu.Card != null)
			{
				// all the cards that have radios set to ON in this power usage
				var cards = pu.Card.Where(card => card.Radio.Any(radio => enabledDevices.Contains(radio.deviceId)));

				// go through each card that matches, and add up the idle consumption for the defined radios
				foreach (var card in cards)
				{
					// List of the devices in this card, which are enabled
					IEnumerable<string> deviceIds = card.Radio.Select(radio => radio.deviceId).Intersect(enabledDevices);
					// Each card contributes one combination figure, not the sum of per-radio
					// figures.
					sum += GetIdlePowerUsage(card, deviceIds.ToArray());
				}
			}
			// Aero idle is added only when the node exists and Aero is on; a missing node silently
			// adds 0.
			if (pu.AeroVisuals != null)
				if (isAeroOn)
					sum += pu.AeroVisuals.idle;
			return sum;
		}

		/// <summary>
		/// check if you can find a System element and a plan element for the powerusage
		/// </summary>
		/// <param name="throwOnSystemIdNotFound">Whether to throw or not to throw an exception if the System is not found in
		/// the dat file</param>
		/// <returns>If throwOnSystemIdNotFound is set then it will throw an exception,
		/// otherwise it will return a bool if the the System and plan tags were present in the DAT file.</returns>
		public static bool IsValid(bool throwOnSystemIdNotFound)
		{
			try
			{
				// No loaded data is reported as invalid without logging.
				if (DatFileLoader.DatFile == null)
					return false;

				var dfa = new DatFileAccess();
				dfa.EnsurePowerUsagesExist(throwOnSystemIdNotFound);

				return true;
			}
			catch (IncompleteDatFileException ex)
			{
				SyreZa.Logger.WriteException(ex);
				return false;
			}
		}

		/// <summary>
		/// Ensures that the power usages of every plan and power source exist and are complete
		/// </summary>
		private void EnsurePowerUsagesExist(bool throwOnSystemIdNotFound)
		{
			// check economy, AC and DC plan retrieval on both power sources

			EnsureDevicesExist(GetPowerUsage(DatFile.PlanName.Economy, DatFile.PowerSourceName.AC, throwOnSystemIdNotFound, true));
			EnsureDevicesExist(GetPowerUsage(DatFile.PlanName.Economy, DatFile.PowerSourceName.DC, throwOnSystemIdNotFound, true));
			EnsureDevicesExist(GetPowerUsage(DatFile.PlanName.AC, DatFile.PowerSourceName.AC, throwOnSystemIdNotFound, true));
			EnsureDevicesExist(GetPowerUsage(DatFile.PlanName.AC, DatFile.PowerSourceName.DC, throwOnSystemIdNotFound, true));
			EnsureDevicesExist(GetPowerUsage(DatFile.PlanName.DC, DatFile.PowerSourceName.AC, throwOnSystemIdNotFound, true));
			EnsureDevicesExist(GetPowerUsage(DatFile.PlanName.DC, DatFile.PowerSourceName.DC, throwOnSystemIdNotFound, true));
		}

		private void EnsureDevicesExist(PowerUsage pu)
		{
			// Make 3 cheks:
			// 1. Call get method with those 3 param and if there is version of Exception display error 
			// 2. Check all hardware devies, they have deviece id which matches devices from dat file
			// 3. Check that one card compare all devices - exist all combination of devices (radios)

			if (!pu.idleConsumptionSpecified)
				LogError(true, "Idle consumption missing from the power usage node (planName={0} powerSource={1}).", pu.planName, pu.powerSource);

			// Major version 5 skips the Aero requirement; every other version needs an AeroVisuals
			// node.
			if (System.Environment.OSVersion.Version.Major != 5 && pu.AeroVisuals == null)
				LogError(true, "Aero consumption missing from the power usage node (planName={0} powerSource={1}).", pu.planName, pu.powerSource);
				
			// LogError(true) throws here, so the null Card is never dereferenced below.
			if (pu.Card == null)
				LogError(true, "No devices specified for (planName={0} powerSource={1}).", pu.planName, pu.powerSource);

			// Physical radios are grouped by PowerSource; each group is treated as one card, and
			// 255 is excluded.
			var hlCards = App.hardwareLayer.RadioList                // from per device harware class
				.Where(radioHardware => radioHardware.IsLogicalDevice == false )
				.Where(radioHardware => radioHardware.PowerSource != 255)
				.GroupBy(radioHardware => radioHardware.PowerSource, radioHardware => radioHardware.DeviceId); 
			// And for every PowerSource radio has, that id is Key
			foreach (var hlCard in hlCards)
			{
				// Find card in power usage that has this power source, and this device id
				Card puCard = null;
				try
				{
					// The card is found through the group's first device only; the loop below
					// confirms the rest of the group is on the same card.
					puCard = pu.Card.First(puCard_ => puCard_.Radio.Any(puRadio => puRadio.deviceId == hlCard.First()));
				}
				catch (InvalidOperationException)	// This crazy LINQ statement might not find the device
				{
					App.hardwareLayer.SetErrorFlag(HardwareAccess.ErrorFlag.Device_Missing_From_DAT);
					LogError(true, "Device not found in the dat file (planName={0} powerSource={1} deviceId={2}).",
								pu.planName, pu.powerSource, hlCard.First());
					// Never reached, because LogError(true) throws first.
					continue;
				}

				// Ensure that all devices are in the power usage too.
				foreach (var hlId in hlCard)
				{
					if (!puCard.Radio.Any(puRadio => puRadio.deviceId == hlId))
					{
						App.hardwareLayer.SetErrorFlag(HardwareAccess.ErrorFlag.Device_Missing_From_DAT);
						LogError(true, "Device not found in the dat file (planName={0} powerSource={1} deviceId={2}).",
									pu.planName, pu.powerSource, hlId);
					}
				}

				// Checked once per hardware card, so dat cards with no installed hardware are
				// never validated.
				CheckCardPowerUsageCompleteness(pu, puCard);
			}
		}

		private void CheckCardPowerUsageCompleteness(PowerUsage pu, Card puCard)
		{
			switch (puCard.type)
			{
				case "Single":
					CheckSingleCardPowerUsageCompleteness(pu, puCard);
					break;
				case "Poly":
					CheckPolyCardPowerUsageCompleteness(pu, puCard);
					break;
				case "Mono":
					CheckMonoCardPowerUsageCompleteness(pu, puCard);
					break;
				case "Modal":
					CheckModalCardPowerUsageCompleteness(pu, puCard);
					break;
				default:
					// null never throws, so an unknown type is only logged and that card's
					// combinations stay unchecked.
					LogError(null, "Unknown card type (\"{0}\") found in the dat file.", puCard.type);
					break;
			}
		}

		private void CheckSingleCardPowerUsageCompleteness(PowerUsage pu, Card puCard)
		{
			if (puCard.Radio.Length > 1)
			{
				LogError(true, "The dat file contains a card of type single with more than one radios (planName={0} powerSource={1} puCard.Radio[0].deviceId={2})",
						pu.planName, pu.powerSource, puCard.Radio[0].deviceId);
			}

			// Throws IndexOutOfRange if the card has no radios.
			CheckCardPowerUsageExistance(pu, puCard, puCard.Radio[0].deviceNumber);
		}

		private void CheckPolyCardPowerUsageCompleteness(PowerUsage pu, Card puCard)
		{
			// row length, how many items are in this row
			// what we need to produce are all combinations of this row.
			// the best way is to have an i from 1 to 2^length, and iterate the bits of i and
			// create a list that contains all devices of that index of 1.
			int rowLength = puCard.Radio.Length;

			// Walks every non-empty subset; for 3 radios, i runs 7..1, giving 7 combinations. The
			// int shift limits this to under 31 radios.
			for (int i = (1 << rowLength) - 1; i > 0; i--)
			{
				List<string> onDevices = new List<string>();
				for (int j = 0; j < rowLength; j++)
				{
					// Parses as (1 << j) & i, since shift binds tighter than &.
					if ((1 << j & i) != 0)
					{
						onDevices.Add(puCard.Radio[j].deviceNumber);
					}
				}
				CheckCardPowerUsageExistance(pu, puCard, onDevices.ToArray());
			}
		}

		private void CheckMonoCardPowerUsageCompleteness(PowerUsage pu, Card puCard)
		{
			// this is yum, we need to check if all the radios have a power usage defined where they are on.
			foreach (Radio radio in puCard.Radio)
			{
				// Only single-radio-on states are required; combinations of several radios are
				// not.
				CheckCardPowerUsageExistance(pu, puCard, radio.deviceNumber);
			}
		}

		private void CheckModalCardPowerUsageCompleteness(PowerUsage pu, Card puCard)
		{
			// just check if we have a cardpowerusage for all devices on
			var deviceIds = puCard.Radio.Select(radio => radio.deviceNumber);
			CheckCardPowerUsageExistance(pu, puCard, deviceIds.ToArray());
		}

		private void CheckCardPowerUsageExistance(PowerUsage pu, Card puCard, params string[] onIds)
		{
			// See if any CardPowerUsage defines the consumption 
			bool devicesMatch = false;
			if (puCard.CardPowerUsage != null)
				devicesMatch = puCard.CardPowerUsage.Any(cardPowerUsage => DatFileLoader.SameElements(cardPowerUsage.Radio, onIds));

			if (!devicesMatch)
			{
				// The message names only the card's first radio, not the missing combination.
				LogError(true, "A card in the dat file does not contain all the combinations for power usages (planName={0} powerSource={1} puCard.Radio[0].deviceId={2}).",
							pu.planName, pu.powerSource, puCard.Radio[0].deviceId);
			}
		}
		#endregion Public
		#endregion Methods
	}

	/// <summary>
	/// Thrown by LogError(true); IsValid turns it into false.
	/// </summary>
	public class IncompleteDatFileException : Exception
	{
		public IncompleteDatFileException(string message) : base(message){}
	}
}
