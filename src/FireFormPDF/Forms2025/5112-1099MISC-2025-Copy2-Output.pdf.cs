using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FireForm;
using FireFormCode;
using FireFormCode.Exceptions;
using FireFormInterfaces;
using FireFormInterfaces.Forms2025;

namespace FireFormPDF.Forms2025 {
	/// <summary>
	/// Fills the embedded template named by RESOURCE_NAME with 1099-MISC forms, FORMS_PER_PAGE to a
	/// page. It either prints the result or returns it as a PDF stream.
	/// </summary>
	[FormType("1099-MISC")]
	[FormYear(2025)]
	[Print("5112-1099MISC-2025-Copy2-Output.pdf")]
	public class Print_5112_1099MISC_2025_Copy2_Output : IPrint, IPhysicalPrint {
		/// <summary>
		/// Must match the manifest name of the embedded template. An unknown name makes
		/// GetManifestResourceStream return null.
		/// </summary>
		public const string RESOURCE_NAME = "61cf6108-64ff-4ea7-995f-8fc0eeb38621";

		/// <summary>
		/// One form per page. Payer mode closes a page after every form, and every '#' field gets
		/// the suffix 1.
		/// </summary>
		public const int FORMS_PER_PAGE = 1;

		public List<I_1099_MISC> ExtractOperableItems(List<object> objects) {
			Type itemType = typeof(I_1099_MISC); // The type of I_1099_MISC
			// Keeps only items that implement I_1099_MISC, in their original order. Other objects
			// are dropped without notice, and a null entry throws on GetType.
			var operableItems = objects.Where(q => itemType.IsAssignableFrom(q.GetType())).Select(q => (I_1099_MISC)q).ToList();
			return operableItems;
		}

		public Stream PrintToPDF(List<object> forms, PrintParameters parameters) {
			List<I_1099_MISC> operableItems = ExtractOperableItems(forms);
			// Also thrown when the list holds only objects of other form types.
			if (operableItems.Count == 0) throw new Exception("No printable forms found");
			
			List<List<FieldData>> data = new();
			foreach (var form in operableItems) {
				var form1099 = form as FireFormData.Forms2025._1099_MISC;
				List<FieldData> line = form1099.ToFieldData();
				data.Add(line);
			}
			
			// Fill repeated elements in one page
			List<List<FieldData>> modifiedData = FillFormsData(data, Print_5112_1099MISC_2025_Copy2_Output.FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient, parameters.DefaultData);
			
			// Ref: Generate.cs
			var assembly = Assembly.GetExecutingAssembly();
			var fpdfStream = assembly.GetManifestResourceStream(Print_5112_1099MISC_2025_Copy2_Output.RESOURCE_NAME);
			
			Generate processor = new(fpdfStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Front);
			foreach (var formLine in modifiedData) {
				processor.ApplyDataToPage(formLine);
			}
			
			// The PDF is copied into memory so the temp file can be deleted before the stream is
			// returned.
			string tmpFilename = Path.GetTempFileName();
			processor.Save(tmpFilename);
			MemoryStream stream = new(File.ReadAllBytes(tmpFilename));
			stream.Position = 0;
			File.Delete(tmpFilename);
			
			return stream;
		}

		public void Print(List<object> forms, PrintParameters parameters) {
			List<I_1099_MISC> operableItems = ExtractOperableItems(forms);
			if (operableItems.Count == 0) throw new Exception("No printable forms found");
			
			List<List<FieldData>> data = new();
			foreach (var form in operableItems) {
				var form1099 = form as FireFormData.Forms2025._1099_MISC;
				List<FieldData> line = form1099.ToFieldData();
				data.Add(line);
			}
			
			// Fill repeated elements in one page
			List<List<FieldData>> modifiedData = FillFormsData(data, Print_5112_1099MISC_2025_Copy2_Output.FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient, parameters.DefaultData);
			
			// Ref: Generate.cs
			var assembly = Assembly.GetExecutingAssembly();
			var fpdfStream = assembly.GetManifestResourceStream(Print_5112_1099MISC_2025_Copy2_Output.RESOURCE_NAME);
			
			Generate processor = new(fpdfStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Front);
			foreach (var formLine in modifiedData) {
				processor.ApplyDataToPage(formLine);
			}

			// Render deletes each of these files once it has been printed or has failed.
			List<string> printables = processor.SaveToFiles();
			
			Render renderer = new(printables, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			renderer.PrintPdf();
		}
		
		/// <summary>
		/// The FPDF may contain multiple page with repeated element in single page. This method will duplicate and renaming data to properly fill the repetition
		/// </summary>
		/// <param name="sameRecipientPerPage">Indicate whenever the user want the same form repeated per page or otherwise a different page</param>
		/// <param name="defaultData">Is to map additional data that is constant appended at the end of the data for a given form</param>
		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData) {
			// Append 1..numberOfFormsPerPage to names containing '#'
			// Inject defaultData (non repeated element such as budget year, state supplier id etc.)
			List<List<FieldData>> output = new(); // For return

			// Recipient mode gives one page per form, repeated in every slot. With 2 slots, a
			// field "Box#" with value 5 becomes "Box#1" and "Box#2", both 5. defaultData follows
			// each slot unchanged.
			if (sameRecipientPerPage) {
				foreach (var singleDataLine in data){
					// Per each data, replicate corresponding FieldData based on numberOfFormsPerPage.

					var accumulatedData = new List<FieldData>();
					// numberOfFormsPerPage from 1 to numberOfFormsPerPage
					for (int formNo = 1; formNo <= numberOfFormsPerPage; formNo++) {
						foreach (FieldData singleData in singleDataLine) {
							// Each slot needs its own copy. Renaming singleData itself would stack
							// the suffixes into "Box#12".
							var shallowClone = singleData.Clone();
							// Only names containing '#' are numbered. Other fields keep their
							// names and repeat once per slot.
							if (shallowClone.Name.Contains("#")) {
								shallowClone.Name = shallowClone.Name + (formNo);
							}

							accumulatedData.Add(shallowClone);
						}

						if (defaultData.Count>0) {
							accumulatedData.AddRange(defaultData);
						}
					}
					output.Add(accumulatedData);
				}
			}
			else {
				// Per each 'numberOfFormsPerPage' form, put on a page.
				// Then append defaultData on the end of each page.
				int formNo = 1;
				// Payer mode fills slots in order. With 1 slot and 3 forms, each form gets its own
				// page and its '#' fields all end in 1.
				var accumulatedData = new List<FieldData>();
				foreach (var singleDataLine in data){
					
					foreach (FieldData singleData in singleDataLine) {
						var shallowClone = singleData.Clone();
						if (shallowClone.Name.Contains("#")) {
							shallowClone.Name = shallowClone.Name + (formNo);
						}
						accumulatedData.Add(shallowClone);
					}
					
					if (defaultData.Count>0) {
						// Only add default data on the end per each form
						var sanitizedData = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
						accumulatedData.AddRange(sanitizedData);
					}
					
					// When formNo reach the number of form per page, add to output and clear accumulatedData to add to the next page
					if (formNo>=numberOfFormsPerPage) {
						output.Add(accumulatedData);
						formNo = 0; // Will be 1 later, do not +1 because there's no guarantee the numeration start with 1.
						accumulatedData = new List<FieldData>();
					}
					
					formNo++;
				}

				// Add the remainder form to another page
				if (accumulatedData.Count > 0) {
					output.Add(accumulatedData);
				}
			}
			
			return output;
		}
	}
}
