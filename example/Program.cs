using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using FireFormData.Forms2025;
using FireFormInterfaces;

namespace FireFormExample
{
	/// <summary>
	/// Does with the plug-in what the FireForm program does: finds its classes by their attributes and runs their jobs.
	/// </summary>
	public static class Program
	{
		public const string FORM_TYPE = "1099-MISC";
		public const short FORM_YEAR = 2025;
		public const string USAGE = "Usage: pdf <print name> <forms.json> <parameters.json> <out.pdf> | print <print name> <forms.json> <parameters.json>";

		private static readonly JsonSerializerOptions JsonOptions = new() { Converters = { new JsonStringEnumConverter() }, WriteIndented = true };

		public static int Main(string[] args)
		{
			try
			{
				Run(args);
				return 0;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.Message);
				return 1;
			}
		}

		private static void Run(string[] args)
		{
			switch (args.FirstOrDefault())
			{
				case "pdf" when args.Length == 5:
					using (Stream pdf = ((IPrint)FindPrint(args[1])).PrintToPDF(ReadForms(args[2]), ReadParameters(args[3])))
					using (FileStream output = File.Create(args[4]))
					{
						pdf.CopyTo(output);
					}
					break;
				case "print" when args.Length == 4:
					((IPhysicalPrint)FindPrint(args[1])).Print(ReadForms(args[2]), ReadParameters(args[3]));
					break;
				default:
					throw new Exception(USAGE);
			}
		}

		/// <summary>
		/// The plug-in's classes for this form and year.
		/// </summary>
		private static IEnumerable<Type> FormClasses()
		{
			return typeof(_1099_MISC).Assembly.GetTypes().Where(type =>
				type.GetCustomAttribute<FormTypeAttribute>()?.FormType == FORM_TYPE
				&& type.GetCustomAttribute<FormYearAttribute>()?.Year == FORM_YEAR);
		}

		private static object FindPrint(string name)
		{
			Type type = FormClasses().FirstOrDefault(type => type.GetCustomAttribute<PrintAttribute>()?.Name == name)
				?? throw new Exception($"No print class is named {name}");
			return Activator.CreateInstance(type)!;
		}

		private static List<object> ReadForms(string path)
		{
			return JsonSerializer.Deserialize<List<_1099_MISC>>(File.ReadAllText(path), JsonOptions)!.Cast<object>().ToList();
		}

		private static PrintParameters ReadParameters(string path)
		{
			return JsonSerializer.Deserialize<PrintParameters>(File.ReadAllText(path), JsonOptions)!;
		}
	}
}
