using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace FireFormPDF
{
	/// <summary>
	/// Prints PDF files on the default printer, their content shifted and stretched to fit pre-printed paper.
	/// Each file is deleted once it has been printed or has failed.
	/// </summary>
	public class Render
	{
		/// <summary>
		/// Run by name from the PATH, with the PDF path as its only argument, so lp prints to the
		/// default destination.
		/// </summary>
		public const string PRINT_COMMAND = "lp";

		private readonly List<string> _files;
		private readonly PointF _offset;
		private readonly SizeF _sizeOffset;

		/// <param name="offset">shift of the content in points, X right and Y down</param>
		/// <param name="sizeOffset">points added to the width and height of the content</param>
		public Render(List<string> files, PointF offset, SizeF sizeOffset)
		{
			_files = files;
			_offset = offset;
			_sizeOffset = sizeOffset;
		}

		public void PrintPdf()
		{
			foreach (string file in _files)
			{
				// The finally block deletes both this file and the input, even when reading or
				// printing throws.
				string printable = Path.GetTempFileName();
				try
				{
					using (PdfDocument result = new())
					using (XPdfForm form = XPdfForm.FromFile(file))
					{
						for (int pageNumber = 1; pageNumber <= form.PageCount; pageNumber++)
						{
							form.PageNumber = pageNumber;
							PdfPage page = result.AddPage();
							page.Width = form.PointWidth;
							page.Height = form.PointHeight;
							using XGraphics graphics = XGraphics.FromPdfPage(page);
							// For example, offset (3, -2) and size offset (1, 1) on a 612x792 page
							// draws the content at (3, -2) sized 613x793. The page itself stays
							// 612x792.
							graphics.DrawImage(form, _offset.X, _offset.Y, form.PointWidth + _sizeOffset.Width, form.PointHeight + _sizeOffset.Height);
						}
						result.Save(printable);
					}
					SendToPrinter(printable);
				}
				finally
				{
					File.Delete(printable);
					File.Delete(file);
				}
			}
		}

		private static void SendToPrinter(string file)
		{
			ProcessStartInfo startInfo = new(PRINT_COMMAND)
			{
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			startInfo.ArgumentList.Add(file);
			using Process process = Process.Start(startInfo) ?? throw new Exception("The print command could not be started");
			process.StandardOutput.ReadToEnd();
			// stderr is kept for the exception message, and only a non-zero exit code counts as
			// failure.
			string error = process.StandardError.ReadToEnd();
			process.WaitForExit();
			if (process.ExitCode != 0)
			{
				throw new Exception($"Printing {file} failed: {error.Trim()}");
			}
		}
	}
}
