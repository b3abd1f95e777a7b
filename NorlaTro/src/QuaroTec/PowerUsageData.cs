/*
 * Loads per-model power figures from CSV files in one folder into an in-memory catalogue. Load
 * reads the model list first. It then reads each component file, attaching every row to the model
 * whose id equals the row's first field. Component rows end with up to three numbers that become a
 * Usage (idle, standby, hibernate). LoadCSV passes each trimmed, comma-split line to a handler and
 * drops any line whose parsing or handling throws, so header rows, short rows and rows naming an
 * unknown model id are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaroTec
{
	class PowerUsageData
	{
		/// <summary>
		/// Empty until Load replaces it with the parsed models; SystemInfo.Match searches this
		/// array by model name.
		/// </summary>
		public PowerUsageData.Model[] _models = new Model[0];

		public class Model
		{
			public string _modelName;
			public string _modelId;
			public int _defaultNumProcessors;

			/// <summary>
			/// Rows are name, id and default processor count; a row whose third field is not an
			/// integer throws inside the handler and is dropped by LoadCSV.
			/// </summary>
			public static Model[] Load(string filename)
			{
				List<Model> models = new List<Model>();

				PowerUsageData.LoadCSV(filename, record =>
				{
					models.Add(new Model { _modelName = record[0], _modelId = record[1], _defaultNumProcessors = int.Parse(record[2]) });
				});

				return models.ToArray();
			}

			public List<PowerUsageData.GPU> _gpus = new List<GPU>();
			public List<PowerUsageData.DIMM> _dimms = new List<DIMM>();
			public List<PowerUsageData.Disk> _knownDisks = new List<Disk>();
			public List<PowerUsageData.GenericDisk> _genericDisks = new List<GenericDisk>();
			public List<PowerUsageData.Processor> _processors = new List<Processor>();
			public List<PowerUsageData.Config> _baseConfigs = new List<Config>();
		}

		public class GPU
		{
			public string _maker;
			public string _model;
			public long _memory;
			public Usage _usage = new Usage();

			public static void Load(Model[] models, string filename)
			{
				LoadCSV(filename, record =>
				{
					// First throws when no model has this id; LoadCSV catches that, so only this
					// GPU row is lost and the load continues.
					var model = models.First(m => m._modelId == record[0]);
					var gpu = new GPU { _maker = record[1], _model = record[2], _memory = long.Parse(record[3]), _usage = new Usage(record.Skip(4)) };
					model._gpus.Add(gpu);
				});
			}
		}

		public class DIMM
		{
			public long _size;
			public int _speed;
			public Usage _usage = new Usage();

			public static void Load(Model[] models, string filename)
			{
				LoadCSV(filename, record =>
				{
					var model = models.First(m => m._modelId == record[0]);
					// The literal ANY becomes size -1, which MemoryStick.Match falls back to when
					// no row has the stick's exact capacity.
					var dimm = new DIMM { _size = record[1] == "ANY" ? -1 : long.Parse(record[1]), _speed = int.Parse(record[2]), _usage = new Usage(record.Skip(3)) };
					model._dimms.Add(dimm);
				});
			}
		}

		public class Disk
		{
			public string _name;
			public long _size;
			public Usage _usage = new Usage();

			public static void Load(Model[] models, string filename)
			{
				LoadCSV(filename, record =>
				{
					var model = models.First(m => m._modelId == record[0]);
					var disk = new Disk { _name = record[1], _size = long.Parse(record[2]), _usage = new Usage(record.Skip(3)) };
					model._knownDisks.Add(disk);
				});
			}
		}

		public class GenericDisk
		{
			public SystemInfo.HardDisk.Type _type = SystemInfo.HardDisk.Type.SATA;
			public long _minSize;
			/// <summary>
			/// With these defaults an unset range would cover every size, but the loader always
			/// overwrites both bounds from the row.
			/// </summary>
			public long _maxSize = long.MaxValue;
			public Usage _usage = new Usage();

			public static void Load(Model[] models, string filename)
			{
				LoadCSV(filename, record =>
				{
					var model = models.First(m => m._modelId == record[0]);
					var gendisk = new GenericDisk { _minSize = long.Parse(record[1]), _maxSize = long.Parse(record[2]), _type = ParseDiskType(record[3]), _usage = new Usage(record.Skip(4)) };
					model._genericDisks.Add(gendisk);
				});
			}

			/// <summary>
			/// SAS counts as SCSI and SSD as solid state; any other text, including an empty field,
			/// counts as SATA.
			/// </summary>
			static SystemInfo.HardDisk.Type ParseDiskType(string s)
			{
				if (s == "SAS") return SystemInfo.HardDisk.Type.SCSI;
				if (s == "SSD") return SystemInfo.HardDisk.Type.SolidState;
				return SystemInfo.HardDisk.Type.SATA;
			}
		}

		public class Config
		{
			public string _psu;
			public string _processorGroup;
			public int _numProcessors = 1;
			public Usage _usage = new Usage();

			public static void Load(Model[] models, string filename)
			{
				LoadCSV(filename, record =>
				{
					var model = models.First(m => m._modelId == record[0]);
					// In the file the group comes before the PSU, which is the reverse of the
					// field declarations.
					var conf = new Config { _processorGroup = record[1], _psu = record[2], _numProcessors = int.Parse(record[3]), _usage = new Usage(record.Skip(4)) };
					model._baseConfigs.Add(conf);
				});
			}
		}


		public class Processor
		{
			public string _name;
			public string _group;
			public int _numCores = 1;
			public int _speed;

			public static void Load(Model[] models, string filename)
			{
				LoadCSV(filename, record =>
				{
					var model = models.First(m => m._modelId == record[0]);
					var proc = new Processor { _name = record[1], _group = record[2], _numCores = int.Parse(record[3]), _speed = int.Parse(record[4]) };
					model._processors.Add(proc);
				});
			}
		}


		public class Usage
		{
			public readonly double _idle;
			public readonly double _standby;
			public readonly double _hibernate;

			public Usage() { }

			public Usage(double idle, double standby, double hibernate)
			{
				_idle = idle;
				_standby = standby;
				_hibernate = hibernate;
			}

			/// <summary>
			/// Reads the first three strings in order, and missing trailing values leave the field
			/// at 0. For example, fields 12.5 and 3 give idle 12.5, standby 3 and hibernate 0. A
			/// non-numeric value throws, which drops the whole CSV row.
			/// </summary>
			public Usage(IEnumerable<string> strings)
			{
				var enumerator = strings.GetEnumerator();
				if (enumerator.MoveNext()) _idle = double.Parse(enumerator.Current);
				if (enumerator.MoveNext()) _standby = double.Parse(enumerator.Current);
				if (enumerator.MoveNext()) _hibernate = double.Parse(enumerator.Current);
			}

			public Usage Add(Usage other)
			{
				return new Usage(_idle + other._idle, _standby + other._standby, _hibernate + other._hibernate);
			}
		}

		/// <summary>
		/// Models must load first because every later loader looks up rows in data._models by id;
		/// path is joined to fixed file names with a forward slash.
		/// </summary>
		public static PowerUsageData Load(string path)
		{
			PowerUsageData data = new PowerUsageData();

			data._models = PowerUsageData.Model.Load(path + "/models.csv");
			PowerUsageData.GPU.Load(data._models, path + "/gpus.csv");
			PowerUsageData.DIMM.Load(data._models, path + "/dimms.csv");
			PowerUsageData.Disk.Load(data._models, path + "/disks.csv");
			PowerUsageData.GenericDisk.Load(data._models, path + "/gendisks.csv");
			PowerUsageData.Processor.Load(data._models, path + "/cpus.csv");
			PowerUsageData.Config.Load(data._models, path + "/configs.csv");

			return data;
		}

		/// <summary>
		/// Splits on every comma with no quoting, so a field that contains a comma shifts the later
		/// columns. Each field is trimmed before the handler sees it.
		/// </summary>
		public static void LoadCSV(string filename, Action<string[]> recordHandler)
		{
			using (var reader = new System.IO.StreamReader(filename))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					try
					{
						var record = line.Split(',');
						record = record.Select(field => field.Trim()).ToArray();
						recordHandler(record);
					}
					catch (Exception)
					{
						// Don't consider malformed lines
					}
				}
			}
		}
	}
}
