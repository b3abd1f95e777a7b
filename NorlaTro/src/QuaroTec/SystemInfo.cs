/*
 * Detects the local machine's model, CPU, disks, graphics cards and memory sticks through WMI and
 * the registry. It matches each part against the PowerUsageData catalogue and sums the matched
 * power figures. Identify only gathers hardware facts. Match must run next to fill each part's
 * match fields and pick a base config, and GetPowerUsage then adds up whatever was matched. Each
 * part prefers an exact catalogue entry and otherwise falls back to the nearest entry by a numeric
 * distance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace QuaroTec
{
	class SystemInfo
	{
		public string _model;
		public string _powerSupply;
		public ProcessorInfo _processorInfo;
		public HardDisk[] _disks;
		public GraphicCard[] _graphicCards;
		public MemoryStick[] _memorySticks;

		public PowerUsageData.Config _match;

		public static SystemInfo Identify()
		{
			ManagementObjectSearcher wmiQuery = SearchWMI("Win32_ComputerSystem");
			var wmiObject = wmiQuery.Get().GetEnumerator();
			// Only the first Win32_ComputerSystem instance is read; a missing Model property
			// yields an empty name.
			wmiObject.MoveNext();
			string model = GetFromWmiMaybe(wmiObject.Current, "Model", "");

			string psu = "psu placeholder";

			ProcessorInfo procInfo = ProcessorInfo.Identify();
			HardDisk[] disks = HardDisk.Identify();
			GraphicCard[] gpus = GraphicCard.Identify();
			MemoryStick[] dimms = MemoryStick.Identify();

			return new SystemInfo { _model = model, _powerSupply = psu, _processorInfo = procInfo, _disks = disks, _graphicCards = gpus, _memorySticks = dimms };
		}

		public void Match(PowerUsageData data)
		{
			// The catalogue model is chosen by exact name after trimming the WMI text; First
			// throws when no name matches, before any part is matched.
			PowerUsageData.Model model = data._models.First(m => m._modelName == _model.Trim());

			foreach (var disk in _disks)
			{
				disk.Match(model);
			}

			foreach (var dimm in _memorySticks)
			{
				dimm.Match(model);
			}

			foreach (var gpu in _graphicCards)
			{
				gpu.Match(model);
			}

			// Must run before the config lookup, which uses the socket count this call may rewrite
			// and the matched processor's group.
			_processorInfo.Match(model);

			// Find returns null when no config has that socket count and group, and GetPowerUsage
			// then adds no base figure.
			_match = model._baseConfigs.Find(c => c._numProcessors == _processorInfo._numSockets && c._processorGroup == _processorInfo._match._group);
		}

		/// <summary>
		/// Starts from all zeros and adds each matched part's Usage, so unmatched parts contribute
		/// nothing. For a disk, the exact entry wins over the generic one.
		/// </summary>
		public PowerUsageData.Usage GetPowerUsage()
		{
			PowerUsageData.Usage power = new PowerUsageData.Usage();

			if (_match != null)
			{
				power = power.Add(_match._usage);
			}

			foreach (HardDisk disk in _disks)
			{
				if (disk._exactMatch != null)
				{
					power = power.Add(disk._exactMatch._usage);
				}
				else if (disk._fuzzyMatch != null)
				{
					power = power.Add(disk._fuzzyMatch._usage);
				}
			}

			foreach (MemoryStick dimm in _memorySticks)
			{
				if (dimm._match != null)
				{
					power = power.Add(dimm._match._usage);
				}
			}

			foreach (GraphicCard gpu in _graphicCards)
			{
				if (gpu._match != null)
				{
					power = power.Add(gpu._match._usage);
				}
			}

			return power;
		}

		static ManagementObjectSearcher SearchWMI(string className)
		{
			return new ManagementObjectSearcher(@"root\CIMV2", "select * From " + className);
		}

		/// <summary>
		/// Returns defaultValue when the property is absent (ManagementException) or its value is
		/// not a T, including null. The T passed must therefore equal the WMI property's type, e.g.
		/// uint for NumberOfCores.
		/// </summary>
		static T GetFromWmiMaybe<T>(ManagementBaseObject wmiObject, string property, T defaultValue)
		{
			try
			{
				object v = wmiObject[property];
				if (v is T)
				{
					return (T)v;
				}
			}
			catch (ManagementException)
			{
			}

			return defaultValue;
		}

		public class ProcessorInfo
		{
			public string _name;
			public int _speed;
			public int _numCores;
			public int _numSockets;

			public PowerUsageData.Processor _match;

			/// <summary>
			/// The name comes from the registry entry for the first logical processor. Each
			/// Win32_Processor instance counts as one socket and adds its core count, or 1 if
			/// unreadable; the speed kept is the last instance's.
			/// </summary>
			public static ProcessorInfo Identify()
			{
				ProcessorInfo info = new ProcessorInfo();

				// Retrieve processor name from registry
				using (var subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0"))
				{
					info._name = subKey.GetValue("ProcessorNameString") as string;
				}

				info._numCores = 0;
				info._numSockets = 0;

				// Retrieve clock speed and number of cores from WMI
				ManagementObjectSearcher wmiQuery = SearchWMI("Win32_Processor");
				foreach (ManagementObject wmi in wmiQuery.Get())
				{
					info._numSockets++;
					info._numCores += (int)GetFromWmiMaybe<uint>(wmi, "NumberOfCores", 1u);
					info._speed = (int)GetFromWmiMaybe<uint>(wmi, "MaxClockSpeed", 0u);
				}

				return info;
			}

			public void Match(PowerUsageData.Model model)
			{
				_match = model._processors.Find(p => p._name == _name);

				if (_match == null)
				{
					// For a single-socket CPU, the OS will report the number
					// of cores for that CPU but it reports it as the number of
					// sockets, so we let it interpret it either way.
					if (_numCores == _numSockets)
					{
						_numSockets = model._defaultNumProcessors;
					}

					// For example, 16 cores over 2 sockets gives 8 cores per CPU. Candidates with
					// that core count are kept, or every processor in the model if none has it.
					int coresPerCpu = _numCores / _numSockets;
					var matches = model._processors.Where(p => p._numCores == coresPerCpu);
					if (matches.Count() == 0)
					{
						matches = model._processors;
					}

					// The closest clock speed wins, and the strict comparison keeps the earliest
					// candidate on a tie.
					int minSpeedDiff = int.MaxValue;
					foreach (var candidate in matches)
					{
						int speedDiff = Math.Abs(candidate._speed - _speed);
						if (minSpeedDiff > speedDiff)
						{
							minSpeedDiff = speedDiff;
							_match = candidate;
						}
					}
				}
				else if (_numCores != _match._numCores)
				{
					// If the listed CPU does not have the same number of cores
					// as the CPU we detected, then the CPU is probably a
					// virtual core: count the listed chips in the detected cores.
					_numSockets = _numCores / _match._numCores; 
				}
			}
		}

		public class HardDisk
		{
			public enum Type { SCSI, SolidState, SATA }

			public string _name;
			public Type _type;
			public long _size;

			public PowerUsageData.Disk _exactMatch;
			public PowerUsageData.GenericDisk _fuzzyMatch;

			public PowerUsageData.Usage GetMatchUsage()
			{
				return _exactMatch != null ? _exactMatch._usage : _fuzzyMatch != null ? _fuzzyMatch._usage : null;
			}

			public static HardDisk[] Identify()
			{
				List<HardDisk> disks = new List<HardDisk>();

				var wmiQuery = SearchWMI("Win32_DiskDrive");
				foreach (ManagementObject wmi in wmiQuery.Get())
				{
					string name = GetFromWmiMaybe<string>(wmi, "Model", "");
					ulong size = GetFromWmiMaybe<ulong>(wmi, "Size", 0);

					// The model text decides the type; SCSI is tested first, so a name containing
					// both SCSI and SSD counts as SCSI.
					Type type = name.Contains("SCSI") ? Type.SCSI : name.Contains("SSD") ? Type.SolidState : Type.SATA;

					disks.Add(new HardDisk { _name = name, _size = (long)size, _type = type });
				}

				return disks.ToArray();
			}

			public void Match(PowerUsageData.Model model)
			{
				// An exact name hit leaves _fuzzyMatch as it was. Otherwise the generic entry of
				// the same type whose size range is nearest is taken, with the first entry winning
				// ties.
				_exactMatch = model._knownDisks.Find(d => d._name == _name);

				if (_exactMatch == null)
				{
					long minSizeDiff = long.MaxValue;
					foreach (var candidate in model._genericDisks)
					{
						if (candidate._type == _type)
						{
							long sizeDiff = rangeDistance(_size, candidate._minSize, candidate._maxSize);
							if (minSizeDiff > sizeDiff)
							{
								minSizeDiff = sizeDiff;
								_fuzzyMatch = candidate;
							}
						}
					}
				}
			}

			/// <summary>
			/// Gives the distance from value to the range, or 0 when inside. For example, size 500
			/// against 100–400 gives 100, against 600–900 gives 100 and against 100–900 gives 0. A
			/// value equal to max also gives 0.
			/// </summary>
			long rangeDistance(long value, long min, long max)
			{
				if (value < min) return min - value;
				if (value < max) return 0;
				return value - max;
			}
		}

		public class GraphicCard
		{
			public string _name;
			public string _maker;
			public long _memory;

			public PowerUsageData.GPU _match;

			public static GraphicCard[] Identify()
			{
				List<GraphicCard> cards = new List<GraphicCard>();

				var wmiQuery = SearchWMI("Win32_VideoController");

				foreach (ManagementObject wmi in wmiQuery.Get())
				{
					string name = GetFromWmiMaybe<string>(wmi, "Description", "");
					string maker = GetFromWmiMaybe<string>(wmi, "AdapterCompatibility", "");
					uint memory = GetFromWmiMaybe<uint>(wmi, "AdapterRAM", 0);

					cards.Add(new GraphicCard { _name = name, _maker = maker, _memory = memory });
				}

				return cards.ToArray();
			}


			public void Match(PowerUsageData.Model model)
			{
				// The exact match is on the catalogue's model text. Failing that, the same maker's
				// entry with the nearest memory size is taken, first on ties; the fallback never
				// picks an entry from another maker.
				_match = model._gpus.Find(d => d._model == _name);

				if (_match == null)
				{
					long minRamDiff = long.MaxValue;
					foreach (var candidate in model._gpus)
					{
						if (candidate._maker == _maker)
						{
							long ramDiff = Math.Abs(candidate._memory - _memory);
							if (minRamDiff > ramDiff)
							{
								minRamDiff = ramDiff;
								_match = candidate;
							}
						}
					}
				}
			}
		}

		public class MemoryStick
		{
			public long _size;
			public int _speed;
			public PowerUsageData.DIMM _match;

			public static MemoryStick[] Identify()
			{
				List<MemoryStick> dimms = new List<MemoryStick>();

				var wmiQuery = SearchWMI("Win32_PhysicalMemory");
				foreach (ManagementObject wmi in wmiQuery.Get())
				{
					string label = GetFromWmiMaybe<string>(wmi, "DeviceLocator", "");
					// Only slots whose locator contains DIMM are counted; other physical-memory
					// entries are ignored.
					if (label.Contains("DIMM"))
					{
						ulong size = GetFromWmiMaybe<ulong>(wmi, "Capacity", 0);
						uint speed = GetFromWmiMaybe<uint>(wmi, "Speed", 0);

						dimms.Add(new MemoryStick { _size = (long)size, _speed = (int)speed });
					}
				}

				return dimms.ToArray();
			}

			public void Match(PowerUsageData.Model model)
			{
				// Prefers catalogue rows with exactly this capacity, else the ANY rows stored as
				// size -1, and the closest speed among them wins. If neither kind exists, _match
				// stays null.
				var sizeMatches = model._dimms.Where(dimm => dimm._size == _size);
				if (sizeMatches.Count() == 0)
				{
					sizeMatches = model._dimms.Where(dimm => dimm._size == -1);
				}

				long minSpeedDiff = long.MaxValue;
				foreach (var candidate in sizeMatches)
				{
					long speedDiff = Math.Abs(candidate._speed - _speed);
					if (minSpeedDiff > speedDiff)
					{
						minSpeedDiff = speedDiff;
						_match = candidate;
					}
				}
			}
		}
	}
}
