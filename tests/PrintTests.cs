/*
 * Tests the 2025 1099-MISC print classes by rendering forms to PDF and reading the words back with
 * PdfPig, checking which page and which half of a Letter page each form lands on. Helpers build a
 * minimal form, turn a PDF stream into word arrays per page, and test whether a word sits above
 * the slot line. One test runs the spooling Print path with LP_SPOOL, TMPDIR and a stubs directory
 * on PATH, then compares positions with a plain PDF render.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;
using FireFormData.Forms2025;
using FireFormInterfaces;
using FireFormPDF.Forms2025;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using Xunit;

namespace FireForm.Tests
{
	public class PrintTests
	{
		/// <summary>
		/// The line between the two slots of a Letter page: slot 1 lies above it.
		/// </summary>
		public const double SLOT_LINE = 396;

		/// <summary>
		/// The recipient name is derived from the payer, so "Alpha" gives "Recipient-Alpha" and
		/// tests can count recipient words by prefix.
		/// </summary>
		private static _1099_MISC Form(string payer) => new() { Id = 1, PAYERS_name_1_ = payer, RECIPIENTS_name_1_ = "Recipient-" + payer };

		private static List<Word[]> Pages(Stream pdf)
		{
			using PdfDocument document = PdfDocument.Open(pdf);
			// Words are copied into arrays while the document is still open, before the using
			// declaration disposes it.
			return document.GetPages().Select(page => page.GetWords().ToArray()).ToList();
		}

		private static List<Word[]> PrintToPdf(IPrint print, PrintParameters parameters, params object[] forms)
		{
			return Pages(print.PrintToPDF(forms.ToList(), parameters));
		}

		/// <summary>
		/// Single throws when the text is absent or occurs more than once, so each lookup also
		/// asserts the word is unique on the page.
		/// </summary>
		private static Word Find(Word[] page, string text) => page.Single(word => word.Text == text);

		/// <summary>
		/// PDF y grows upward from the page bottom, so a bottom above 396 (half of the 792 pt
		/// Letter height) places the word in the upper slot.
		/// </summary>
		private static bool InSlot1(Word[] page, string text) => Find(page, text).BoundingBox.Bottom > SLOT_LINE;

		[Fact]
		public void PrintToPdfFillsTheFormsIntoTheSlotsOfEachPage()
		{
			_1099_MISC first = Form("Alpha");
			first.Rents_ = 1234.5m;
			first.CORRECTED_ = true;

			// Three forms in two slots per page give two pages: Alpha on top and Beta below on
			// page 1, then Gamma on top of page 2.
			List<Word[]> pages = PrintToPdf(new Print_5110_1099MISC_2025_CopyA_Output(), new(), first, Form("Beta"), Form("Gamma"));

			Assert.Equal(2, pages.Count);
			Assert.True(InSlot1(pages[0], "Alpha"));
			Assert.False(InSlot1(pages[0], "Beta"));
			Assert.True(InSlot1(pages[1], "Gamma"));
			// Rents of 1234.5 must print with two decimals, and CORRECTED = true prints as an X.
			Assert.Contains(pages[0], word => word.Text == "1234.50");
			Assert.Contains(pages[0], word => word.Text == "X");
		}

		[Fact]
		public void PrintSpoolsEachCopyWithTheContentShiftedByTheOffset()
		{
			string spool = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			string stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs"));
			Environment.SetEnvironmentVariable("LP_SPOOL", spool);
			// The colon separator assumes a Unix-style PATH.
			Environment.SetEnvironmentVariable("PATH", stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
			PrintParameters parameters = new() { PrePrintedOffset = new PointF(36, 72) };
			Print_5110_1099MISC_2025_CopyA_Output print = new();
			string temp = Directory.CreateDirectory(spool + "-temp").FullName;
			Environment.SetEnvironmentVariable("TMPDIR", temp);

			print.Print(new() { Form("Alpha"), Form("Beta"), Form("Gamma") }, parameters);

			// TMPDIR points at a fresh directory, so an empty one shows Print removed its
			// temporary files.
			Assert.Empty(Directory.GetFiles(temp));
			string[] spooled = Directory.GetFiles(spool).OrderBy(file => file).ToArray();
			// One spool file per page: three forms make two files, sorted by name.
			Assert.Equal(2, spooled.Length);
			Word placed = Find(PrintToPdf(print, new(), Form("Alpha"))[0], "Alpha");
			Word printed = Find(Pages(File.OpenRead(spooled[0]))[0], "Alpha");
			// An offset of (36, 72) moves text 36 points right and, since Bottom falls, 72 points
			// down; compared to one decimal place.
			Assert.Equal(placed.BoundingBox.Left + 36, printed.BoundingBox.Left, 1);
			Assert.Equal(placed.BoundingBox.Bottom - 72, printed.BoundingBox.Bottom, 1);
			Assert.Contains(Pages(File.OpenRead(spooled[1]))[0], word => word.Text == "Gamma");
		}

		[Fact]
		public void SameRecipientRepeatsEachFormOnItsPageWhileDifferentRecipientsShareOne()
		{
			List<FieldData> defaults = new() { new() { Name = "Account_number_#1", Value = "Default-1" }, new() { Name = "Account_number_#2", Value = "Default-2" } };

			List<Word[]> same = PrintToPdf(new Print_5111_1099MISC_2025_Output(), new() { FormKind = PrintParameters.FormKindEnum.Recipient, DefaultData = defaults }, Form("Alpha"), Form("Beta"));
			List<Word[]> different = PrintToPdf(new Print_5111_1099MISC_2025_Output(), new() { FormKind = PrintParameters.FormKindEnum.Payer, DefaultData = defaults }, Form("Alpha"), Form("Beta"));

			// With Recipient, each page repeats one form in both slots, so page 2 shows Beta twice
			// and both defaults.
			Assert.Equal(2, same.Count);
			Assert.Equal(2, same[1].Count(word => word.Text == "Beta"));
			Assert.Contains(same[1], word => word.Text == "Default-1");
			Assert.Contains(same[1], word => word.Text == "Default-2");
			// With Payer, both forms share one page, and Default-1 lands in the upper slot while
			// Default-2 lands in the lower one.
			Assert.Single(different);
			Assert.True(InSlot1(different[0], "Alpha"));
			Assert.False(InSlot1(different[0], "Beta"));
			Assert.True(InSlot1(different[0], "Default-1"));
			Assert.False(InSlot1(different[0], "Default-2"));
		}

		[Fact]
		public void OnlyFormsLeftOverFromFullPagesGetAPageOfTheirOwn()
		{
			Print_5112_1099MISC_2025_Copy2_1_Output print = new();

			List<Word[]> full = PrintToPdf(print, new(), Form("Alpha"), Form("Beta"));
			List<Word[]> remainder = PrintToPdf(print, new(), Form("Alpha"), Form("Beta"), Form("Gamma"));

			Assert.Single(full);
			Assert.Equal(2, remainder.Count);
			// The third form alone fills page 2, so exactly one recipient name appears there.
			Assert.Single(remainder[1], word => word.Text.StartsWith("Recipient-"));
		}

		[Fact]
		public void NoPrintableFormsIsAnError()
		{
			Print_1099_MISC_CopyB_Copy2_WthInstrctns_2025 print = new();
			List<object> forms = new() { "not a form" };

			// A string is not a form, and both PrintToPDF and Print reject the list with the same
			// message.
			Assert.Equal("No printable forms found", Assert.Throws<Exception>(() => print.PrintToPDF(forms, new())).Message);
			Assert.Equal("No printable forms found", Assert.Throws<Exception>(() => print.Print(forms, new())).Message);
		}

		[Fact]
		public void FrontOnlyLeavesOutTheBackOfTheTemplate()
		{
			Print_1099_MISC_CopyB_Copy2_WthInstrctns_2025 print = new();

			List<Word[]> front = PrintToPdf(print, new() { PrintType = PrintParameters.PrintTypeEnum.Front }, Form("Alpha"));
			List<Word[]> both = PrintToPdf(print, new() { PrintType = PrintParameters.PrintTypeEnum.FrontAndBack }, Form("Alpha"));

			Assert.Single(front);
			Assert.Equal(2, both.Count);
			// FrontAndBack appends the template's back page, which carries the Instructions text.
			Assert.Contains(both[1], word => word.Text == "Instructions");
		}

		[Fact]
		public void DraftMarksEveryPage()
		{
			Print_5112_1099MISC_2025_Copy2_Output print = new();

			List<Word[]> draft = PrintToPdf(print, new() { IsDraft = true }, Form("Alpha"), Form("Beta"));
			List<Word[]> final = PrintToPdf(print, new(), Form("Alpha"));

			Assert.All(draft, page => Assert.Contains(page, word => word.Text == "DRAFT"));
			Assert.DoesNotContain(final[0], word => word.Text == "DRAFT");
		}
	}
}
