using System.Collections.Generic;

namespace FireFormInterfaces
{
	/// <summary>
	/// Fills forms and sends them to the printer.
	/// </summary>
	public interface IPhysicalPrint
	{
		void Print(List<object> forms, PrintParameters parameters);
	}
}
