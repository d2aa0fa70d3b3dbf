using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FireFormInterfaces;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;

namespace FireFormPDF
{
	/// <summary>
	/// Fills copies of a PDF template: each ApplyDataToPage call adds one filled copy.
	/// </summary>
	public class Generate
	{
		public const string FONT_FAMILY = "DejaVu Sans";
		public const double FONT_SIZE = 8;
		public const string DRAFT_TEXT = "DRAFT";

		private readonly byte[] _template;
		private readonly bool _isDraft;
		private readonly bool _front;
		/// <summary>
		/// The filled copies, one PDF per ApplyDataToPage call.
		/// </summary>
		private readonly List<byte[]> _copies = new();

		public Generate(Stream? template, bool isDraft, bool front)
		{
			if (template == null)
			{
				throw new Exception("The PDF template was not found");
			}
			using MemoryStream buffer = new();
			template.CopyTo(buffer);
			_template = buffer.ToArray();
			_isDraft = isDraft;
			_front = front;
		}

		/// <summary>
		/// Adds a copy of the template (its first page only when front) with the values drawn into its fields.
		/// Of two entries with one name the later wins; fields without data stay blank.
		/// </summary>
		public void ApplyDataToPage(List<FieldData> fields)
		{
			Dictionary<string, string> values = new();
			foreach (FieldData field in fields)
			{
				values[field.Name] = field.Value;
			}

			using PdfDocument document = PdfReader.Open(new MemoryStream(_template), PdfDocumentOpenMode.Modify);
			while (_front && document.PageCount > 1)
			{
				document.Pages.RemoveAt(document.PageCount - 1);
			}
			document.Internals.Catalog.Elements.Remove("/AcroForm");

			XFont font = new(FONT_FAMILY, FONT_SIZE);
			foreach (PdfPage page in document.Pages)
			{
				List<(string Name, PdfRectangle Rect)> widgets = new();
				PdfArray? annotations = page.Elements.GetArray("/Annots");
				for (int i = annotations?.Elements.Count - 1 ?? -1; i >= 0; i--)
				{
					PdfDictionary? widget = annotations!.Elements.GetDictionary(i);
					if (widget?.Elements.GetName("/Subtype") == "/Widget")
					{
						widgets.Add((widget.Elements.GetString("/T"), widget.Elements.GetRectangle("/Rect")));
						annotations.Elements.RemoveAt(i);
					}
				}

				using XGraphics graphics = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append);
				double height = page.Height.Point;
				foreach ((string name, PdfRectangle rect) in widgets)
				{
					if (values.TryGetValue(name, out string? value) && !string.IsNullOrEmpty(value))
					{
						XRect box = new(rect.X1 + 2, height - rect.Y2, rect.Width - 2, rect.Height);
						graphics.DrawString(value, font, XBrushes.Black, box, XStringFormats.CenterLeft);
					}
				}

				if (_isDraft)
				{
					graphics.DrawString(DRAFT_TEXT, new XFont(FONT_FAMILY, 96, XFontStyle.Bold), new XSolidBrush(XColor.FromArgb(90, 160, 160, 160)), new XRect(0, 0, page.Width.Point, height), XStringFormats.Center);
				}
			}

			using MemoryStream output = new();
			document.Save(output, false);
			_copies.Add(output.ToArray());
		}

		/// <summary>
		/// Writes all the copies so far as one PDF.
		/// </summary>
		public void Save(string path)
		{
			using PdfDocument result = new();
			foreach (byte[] copy in _copies)
			{
				using PdfDocument document = PdfReader.Open(new MemoryStream(copy), PdfDocumentOpenMode.Import);
				foreach (PdfPage page in document.Pages)
				{
					result.AddPage(page);
				}
			}
			result.Save(path);
		}

		/// <summary>
		/// Writes each copy to a temporary PDF of its own; returns the paths in order.
		/// </summary>
		public List<string> SaveToFiles()
		{
			return _copies.Select(copy =>
			{
				string path = Path.GetTempFileName();
				File.WriteAllBytes(path, copy);
				return path;
			}).ToList();
		}
	}
}
