/*
 * Runs the 1099-MISC 2025 plug-in from the command line. Run picks a mode from the first argument
 * and the argument count. FormClasses narrows the plug-in assembly's types to those tagged for
 * this form and year, and FindPrint or RunDataOperation then creates one of them, chosen by a
 * further attribute. Forms always arrive as a JSON array of _1099_MISC and are passed on as a list
 * of object. Any exception ends in Main, which prints only its message to standard error and
 * returns 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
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
		public const string USAGE = "Usage: pdf <print name> <forms.json> <parameters.json> <out.pdf> | print <print name> <forms.json> <parameters.json>"
			+ " | insert|update|delete|select <connection string> <forms.json>";
		/// <summary>
		/// The environment variable whose value keys the encryption of the TINs.
		/// </summary>
		public const string KEY_VARIABLE = "FIREFORM_KEY";

		/// <summary>
		/// The enum converter lets enum values in the JSON files be written by name, and the same
		/// options indent the select output.
		/// </summary>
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
			// With no arguments, FirstOrDefault gives null, which falls to default just as a known
			// verb with the wrong argument count does; for example "pdf a b c" throws the usage
			// text.
			switch (args.FirstOrDefault())
			{
				case "pdf" when args.Length == 5:
					// The cast throws if the class with that Print name does not implement IPrint.
					// The returned stream is disposed after copying, and File.Create overwrites an
					// existing output file.
					using (Stream pdf = ((IPrint)FindPrint(args[1])).PrintToPDF(ReadForms(args[2]), ReadParameters(args[3])))
					using (FileStream output = File.Create(args[4]))
					{
						pdf.CopyTo(output);
					}
					break;
				case "print" when args.Length == 4:
					((IPhysicalPrint)FindPrint(args[1])).Print(ReadForms(args[2]), ReadParameters(args[3]));
					break;
				case "insert" or "update" or "delete" or "select" when args.Length == 3:
					RunDataOperation(args[0], args[1], args[2]);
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
			// Activator needs a public parameterless constructor on the plug-in class.
			return Activator.CreateInstance(type)!;
		}

		/// <summary>
		/// Hands the data operations class a connection, and encryption when FIREFORM_KEY is set, and runs the operation.
		/// </summary>
		private static void RunDataOperation(string operation, string connectionString, string formsPath)
		{
			Type type = FormClasses().FirstOrDefault(type => type.GetCustomAttribute<DataOperationsAttribute>() != null)
				?? throw new Exception("No data operations class found");
			IDatabaseOperations operations = (IDatabaseOperations)Activator.CreateInstance(type)!;
			using SqlConnection connection = new(connectionString);
			// The connection is passed unopened and with no transaction, and it is disposed when
			// this method returns.
			operations.SetConnection(new HostConnection(connection, null));
			string? key = Environment.GetEnvironmentVariable(KEY_VARIABLE);
			// When FIREFORM_KEY is unset or empty, SetEncryptionMethods is never called.
			if (!string.IsNullOrEmpty(key))
			{
				operations.SetEncryptionMethods(text => Encrypt(key, text), text => Decrypt(key, text));
			}
			List<object> forms = ReadForms(formsPath);
			// Run lets only the four verbs reach this method, so the discard arm is reached only
			// by "select".
			DatabaseOperationResult result = operation switch
			{
				"insert" => operations.Insert(forms),
				"update" => operations.Update(forms),
				"delete" => operations.Delete(forms),
				_ => operations.Select(forms)
			};
			if (!result.Success)
			{
				throw new Exception($"{result.Exception?.Message}{Environment.NewLine}SQL: {result.Sql}");
			}
			// Select receives the same list that is printed here, so any values it writes into
			// those form objects appear in the output.
			Console.WriteLine(operation == "select" ? JsonSerializer.Serialize(forms, JsonOptions) : "Success");
		}

		/// <summary>
		/// AES keyed from the key's SHA-256: the random IV, then the cipher text, in base 64.
		/// </summary>
		private static string Encrypt(string key, string? text)
		{
			using Aes aes = Aes.Create();
			aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
			// The output is the 16-byte IV followed by the CBC cipher text with PKCS7 padding. A
			// 9-digit TIN pads to one 16-byte block, giving 32 bytes in all, or 44 base-64
			// characters. Null text encrypts as an empty string.
			return Convert.ToBase64String(aes.IV.Concat(aes.EncryptCbc(Encoding.UTF8.GetBytes(text ?? string.Empty), aes.IV)).ToArray());
		}

		private static string Decrypt(string key, string text)
		{
			byte[] data = Convert.FromBase64String(text);
			using Aes aes = Aes.Create();
			aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
			// aes.IV.Length is the 16-byte block size, so this splits off the IV that Encrypt put
			// in front; the key must be the same one Encrypt used.
			return Encoding.UTF8.GetString(aes.DecryptCbc(data[aes.IV.Length..], data[..aes.IV.Length]));
		}

		private static List<object> ReadForms(string path)
		{
			return JsonSerializer.Deserialize<List<_1099_MISC>>(File.ReadAllText(path), JsonOptions)!.Cast<object>().ToList();
		}

		private static PrintParameters ReadParameters(string path)
		{
			return JsonSerializer.Deserialize<PrintParameters>(File.ReadAllText(path), JsonOptions)!;
		}

		/// <summary>
		/// The connection that the program hands to the data operations.
		/// </summary>
		private sealed record HostConnection(SqlConnection Connection, SqlTransaction? Transaction) : IDatabaseConnection;
	}
}
