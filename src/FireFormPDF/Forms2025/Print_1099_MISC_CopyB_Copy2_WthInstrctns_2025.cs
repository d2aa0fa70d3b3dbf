/*
 * Turns a list of mixed objects into filled 1099-MISC pages, either as an in-memory PDF or sent to
 * a printer. Both public entry points filter the input down to I_1099_MISC items and convert each
 * item to a list of FieldData. They lay those lists out into pages with FillFormsData and feed
 * each page to a Generate built over the embedded PDF template. PrintToPDF saves through a
 * temporary file and returns the bytes, while Print saves to files and hands them to Render. Each
 * page here has two slots, and field names containing '#' get the slot number appended so each
 * slot fills its own copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FireFormInterfaces;
using FireFormInterfaces.Forms2025;

namespace FireFormPDF.Forms2025
{
    /// <summary>
    /// The attributes tag the class with the form type, the year and a PDF name; the template
    /// itself is loaded from the embedded resource named by RESOURCE_NAME.
    /// </summary>
    [FormType("1099-MISC"), FormYear(2025), Print("1099-MISC-CopyB-Copy2-WthInstrctns-2025.pdf")]
    public class Print_1099_MISC_CopyB_Copy2_WthInstrctns_2025 : IPrint, IPhysicalPrint
    {
        /// <summary>
        /// Manifest resource name of the embedded PDF template, looked up in the executing
        /// assembly.
        /// </summary>
        public const string RESOURCE_NAME = "ce85f5f2-a217-4de1-adf0-e7f9bbfd5b2c";
        /// <summary>
        /// Number of form slots on one template page; FillFormsData uses it as the slot count in
        /// both layouts.
        /// </summary>
        public const int FORMS_PER_PAGE = 2;

        /// <summary>
        /// Keeps only the items whose runtime type implements I_1099_MISC, in input order; other
        /// objects are dropped without error, and an empty result is left for the callers to
        /// reject.
        /// </summary>
        public List<I_1099_MISC> ExtractOperableItems(List<object> objects)
        {
            var itemType = typeof(I_1099_MISC);
            var formsToProcess = objects.Where(q =>
                    itemType.IsAssignableFrom(q.GetType())
                ).Select(q => (I_1099_MISC)q)
                .ToList();
            return formsToProcess;
        }

        /// <summary>
        /// Builds the filled PDF and returns it as a stream; throws when no input item implements
        /// I_1099_MISC.
        /// </summary>
        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            // 1. Extract the printable objects from the input list
            List<I_1099_MISC> printable = ExtractOperableItems(forms);

            // 2. Verify the list isn't empty
            if (printable.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> data = new();

            // 3. Convert the objects to a generic list of data
            foreach (var current in printable)
            {
                var current1099 = current as FireFormData.Forms2025._1099_MISC;
                var editableData = current1099.ToFieldData();
                data.Add(editableData);
            }

            // 4. Fill the forms data
            var filledData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient, parameters.DefaultData);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var pdfStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            // 5. Generates the form
            var generator = new Generate(pdfStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Front);

            // 6. Add the data to the generator
            foreach (var fields in filledData)
            {
                generator.ApplyDataToPage(fields);
            }

            // The generator writes to a path, so a temporary file carries the output; its bytes
            // are read back and the file is removed before the stream is returned.
            var tempPath = Path.GetTempFileName();

            generator.Save(tempPath);

            var bytes = File.ReadAllBytes(tempPath);

            // Position starts at 0 so the caller can read the PDF from its first byte.
            var result = new MemoryStream(bytes)
            {
                Position = 0
            };

            File.Delete(tempPath);

            return result;
        }

        /// <summary>
        /// Runs the same preparation as PrintToPDF, but the output goes to a printer through Render
        /// instead of being returned.
        /// </summary>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            // 1. Extract the printable objects from the input list
            List<I_1099_MISC> printable = ExtractOperableItems(forms);

            // 2. Verify the list isn't empty
            if (printable.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> data = new();

            // 3. Convert the objects to a generic list of data
            foreach (var current in printable)
            {
                var current1099 = current as FireFormData.Forms2025._1099_MISC;
                var editableData = current1099.ToFieldData();
                data.Add(editableData);
            }

            // 4. Fill the forms data
            var filledData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient, parameters.DefaultData);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var pdfStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            // 5. Generates the form
            var generator = new Generate(pdfStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Front);

            // 6. Add the data to the generator
            foreach (var fields in filledData)
            {
                generator.ApplyDataToPage(fields);
            }

            var tempPaths = generator.SaveToFiles();

            // Render receives the saved file paths together with the two offsets taken from
            // parameters.
            var renderer = new Render(tempPaths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);

            renderer.PrintPdf();
        }

        /// <summary>
        /// Lays each form's fields out into pages and returns one field list per page; these
        /// callers never pass an empty data list, because they throw first.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data,
            int numberOfFormsPerPage,
            bool sameRecipientPerPage,
            List<FieldData> defaultData)
        {
            var result = new List<List<FieldData>>();

            // 1. Determines the arrangement type
            if (sameRecipientPerPage)
            {
                // 2. Put the same recipient information in all forms of the page
                //    All the recipients are in the same page
                foreach (var current in data)
                {
                    var currentForm = new List<FieldData>();

                    // With two slots, a field named Payer# becomes Payer#1 and then Payer#2 on the
                    // same page, while fields without '#' are added unchanged once per slot.
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var field in current)
                        {
                            // Renaming works on the clone so the source field keeps its bare name
                            // for the next slot; renaming it in place would give Payer#12 on the
                            // second pass.
                            var newField = field.Clone();

                            if (newField.Name.Contains("#"))
                            {
                                newField.Name += i.ToString();
                            }

                            currentForm.Add(newField);
                        }

                        // The whole default list is appended once per slot, so with two slots
                        // every default field appears twice on the page.
                        if (defaultData.Count > 0)
                        {
                            currentForm.AddRange(defaultData);
                        }
                    }

                    result.Add(currentForm);
                }
            }

            // 3. Put different recipient information in each form
            //    up to N recipients per page
            else
            {
                // formNo is the 1-based slot that the next form goes into, and currentForm gathers
                // the fields of the page being built.
                var formNo = 1;
                var currentForm = new List<FieldData>();

                foreach (var current in data)
                {
                    foreach (var field in current)
                    {
                        var newField = field.Clone();

                        if (newField.Name.Contains("#"))
                        {
                            newField.Name += formNo.ToString();
                        }

                        currentForm.Add(newField);
                    }
                    if (defaultData.Count > 0)
                    {
                        // Only defaults whose name ends in the current slot number are added, so
                        // slot 1 picks up names ending in 1 and slot 2 names ending in 2.
                        var applicable = defaultData.Where(q =>
                            q.Name.EndsWith(formNo.ToString())).ToList();

                        currentForm.AddRange(applicable);
                    }


                    // With three forms and two slots, the first form goes to slot 1 and the second
                    // to slot 2, which closes the page; formNo drops to 0 and the increment below
                    // brings it back to 1, so the third form opens a second page in slot 1.
                    if (formNo >= numberOfFormsPerPage)
                    {
                        result.Add(currentForm);

                        formNo = 0;
                        currentForm = new List<FieldData>();
                    }

                    formNo++;
                }

                // Flushes a partly filled last page, such as the third form above; when the form
                // count divides evenly by the slot count, the list is empty and nothing is added.
                if (currentForm.Count > 0)
                {
                    result.Add(currentForm);
                }
            }

            return result;
        }
    }
}
