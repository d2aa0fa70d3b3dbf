using System;

namespace FireFormInterfaces
{
	/// <summary>
	/// Names the form that a plug-in class handles, such as "1099-MISC".
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class FormTypeAttribute : Attribute
	{
		public FormTypeAttribute(string formType)
		{
			FormType = formType;
		}

		public string FormType { get; }
	}

	/// <summary>
	/// The tax year of the form that a plug-in class handles.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class FormYearAttribute : Attribute
	{
		public FormYearAttribute(short year)
		{
			Year = year;
		}

		public short Year { get; }
	}

	/// <summary>
	/// Names the printed output (its template) of a print class.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class PrintAttribute : Attribute
	{
		public PrintAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	/// <summary>
	/// Marks the class that stores the forms in the database.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class DataOperationsAttribute : Attribute
	{
	}
}
