using System.Collections.Generic;
using System.Drawing;

namespace FireFormInterfaces
{
	/// <summary>
	/// How forms are laid out and printed.
	/// </summary>
	public class PrintParameters
	{
		/// <summary>
		/// Recipient repeats each form in every slot of its page; Payer puts the forms one after another.
		/// </summary>
		public enum FormKindEnum
		{
			Payer,
			Recipient
		}

		/// <summary>
		/// Front prints the first page of the template only; FrontAndBack prints all its pages.
		/// </summary>
		public enum PrintTypeEnum
		{
			Front,
			FrontAndBack
		}

		/// <summary>
		/// Recipient gives one page per form in FillFormsData. Payer packs FORMS_PER_PAGE forms
		/// onto each page.
		/// </summary>
		public FormKindEnum FormKind { get; set; }

		/// <summary>
		/// The print classes pass "is Front" to Generate as a flag.
		/// </summary>
		public PrintTypeEnum PrintType { get; set; }

		/// <summary>
		/// Handed on to Generate unchanged.
		/// </summary>
		public bool IsDraft { get; set; }

		/// <summary>
		/// Fields added to every page, such as data that is the same on every form.
		/// </summary>
		public List<FieldData> DefaultData { get; set; } = new();

		/// <summary>
		/// Shift of the printed content on pre-printed paper, in points (X right, Y down).
		/// </summary>
		public PointF PrePrintedOffset { get; set; }

		/// <summary>
		/// Stretch of the printed content on pre-printed paper, in points.
		/// </summary>
		public SizeF PrePrintedSizeOffset { get; set; }
	}
}
