using System.Collections.Generic;
using System.IO;

namespace FireFormInterfaces
{
	/// <summary>
	/// Fills forms into a PDF.
	/// </summary>
	public interface IPrint
	{
		Stream PrintToPDF(List<object> forms, PrintParameters parameters);
	}
}
