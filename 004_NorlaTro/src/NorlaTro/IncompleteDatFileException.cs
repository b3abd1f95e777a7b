using System;

namespace NorlaTro
{
	/// <summary>
	/// Thrown when the DAT file lacks the data needed for this system.
	/// </summary>
	public class IncompleteDatFileException : ApplicationException
	{
		public IncompleteDatFileException(string message)
			: base(message)
		{
		}
	}
}
